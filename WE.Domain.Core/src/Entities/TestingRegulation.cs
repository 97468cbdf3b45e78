using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Регламент тестирования
    /// </summary>
    public sealed class TestingRegulation : DataAreaEntity, IInternal
    {
        /// <summary>
        /// Признак Внутренний
        /// </summary>
        public bool Internal { get; set; }

        /// <summary>
        /// Тип оценки
        /// </summary>
        public EvaluationSystem EvaluationType { get; set; }

        /// <summary>
        /// Тип контроля
        /// </summary>
        public AssessmentType AssessmentType { get; set; }

        /// <summary>
        /// Время тестирования
        /// </summary>
        public int TestTime { get; set; }

        /// <summary>
        /// Срок следующей проверки
        /// </summary>
        public int NextTesting { get; set; }

        /// <summary>
        /// Комиссионное тестирование
        /// </summary>
        public string Commission { get; set; }

        /// <summary>
        /// Показ подсказки
        /// </summary>
        public bool ShowHint { get; set; }

        /// <summary>
        /// Оценка "Отлично"
        /// </summary>
        public double? Excellent { get; set; }

        /// <summary>
        /// Оценка "Хорошо"
        /// </summary>
        public double? Good { get; set; }

        /// <summary>
        /// Оценка "Удовлетворительно"
        /// </summary>
        public double? Satisfactorily { get; set; }

        /// <summary>
        /// Признак. Учитывать вес вопроса - BoostFactor, Ваш вес(в % от общей задачи) - Weight
        /// </summary>
        public bool BoostFactor { get; set; }

        /// <summary>
        /// Признак. Не полный ответ средняя оценка - NotFullAnswer, уровень знаний - Weight
        /// </summary>
        public bool NotFullAnswer { get; set; }

        /// <summary>
        /// Признак. Закончить задачу при не удовл. результате - FinishIfUnsatisfactory, макс. набранных баллов (Значение Excellent) - Weight
        /// </summary>
        public bool FinishIfUnsatisfactory { get; set; }
        
        /// <summary>
        /// Переустанавливать максимальное количество попыток (сделанных при текущей загрузке ПЗ) при нажатии кнопок «проверить» и «еще вопрос»
        /// </summary>
        public bool SetMaxPoint { get; set; }

        /// <summary>
        /// Скрыть оставшееся на выполнение задачи врем
        /// </summary>
        public bool HideRemainingTime { get; set; }

        /// <summary>
        /// Признак. Блокировать выполнение задач проверки при успешном окончании работы по ранее выданному протоколу проверки знаний
        /// </summary>
        public bool TechBlockProtocol { get; set; }

        /// <summary>
        /// Тип записи ответов на вопросы РСП
        /// </summary>
        public RspControlType RspType { get; set; }

        /// <summary>
        /// Тип записи тестирования
        /// </summary>
        public ControlRecordingType ExamRecording { get; set; }

        public ICollection<Program> Programs { get; set; } = new List<Program>(); 

        public TestingRegulation()
        {
        }

        public TestingRegulation(int? num, string name, bool @internal, EvaluationSystem evaluationType, AssessmentType assessmentType,
            int testTime, int nextTesting, string commission, bool showHint, double? excellent, double? good, double? satisfactorily,
            bool boostFactor, bool notFullAnswer, bool finishIfUnsatisfactory, bool setMaxPoint, bool hideRemainingTime, RspControlType rspType,
            ControlRecordingType examRecording, Guid? filialId, string userHasChanged)
            : base (num, name, filialId, userHasChanged)
        {
            Internal = @internal;
            EvaluationType = evaluationType;
            AssessmentType = assessmentType;
            TestTime = testTime;
            NextTesting = nextTesting;
            Commission = commission;
            ShowHint = showHint;
            // Each grade threshold may be null. For example, Excellent 90, Good null and
            // Satisfactorily 60 is accepted as is.
            Excellent = excellent;
            Good = good;
            Satisfactorily = satisfactorily;
            // Only the flags are stored here; this entity keeps no weight value of its own.
            BoostFactor = boostFactor;
            NotFullAnswer = notFullAnswer;
            FinishIfUnsatisfactory = finishIfUnsatisfactory;
            SetMaxPoint = setMaxPoint;
            HideRemainingTime = hideRemainingTime;
            RspType = rspType;
            ExamRecording = examRecording;
        }

        /// <summary>
        /// Num, Name, filialId and userHasChanged go to the base Update, which runs after the local
        /// fields are set.
        /// </summary>
        public void Update(int? num, string name, bool @internal, EvaluationSystem evaluationType, AssessmentType assessmentType, int testTime,
            int nextTesting, string commission, bool showHint, double? excellent, double? good, double? satisfactorily,
            bool boostFactor, bool notFullAnswer, bool finishIfUnsatisfactory, bool setMaxPoint, bool hideRemainingTime, RspControlType rspType,
            ControlRecordingType examRecording, Guid? filialId, string userHasChanged)
        {
            Internal = @internal;
            EvaluationType = evaluationType;
            AssessmentType = assessmentType;
            TestTime = testTime;
            NextTesting = nextTesting;
            Commission = commission;
            ShowHint = showHint;
            Excellent = excellent;
            Good = good;
            Satisfactorily = satisfactorily;
            BoostFactor = boostFactor;
            NotFullAnswer = notFullAnswer;
            FinishIfUnsatisfactory = finishIfUnsatisfactory;
            SetMaxPoint = setMaxPoint;
            HideRemainingTime = hideRemainingTime;
            RspType = rspType;
            ExamRecording = examRecording;

            Update(num, name, filialId, userHasChanged);
        }
    }
}
