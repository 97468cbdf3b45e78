using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Категории системных уведомлений
    /// </summary>
    public enum NotificationCategory
    {
        /// <summary>
        /// Категория по умолчанию для оповещений
        /// </summary>
        [Description("Общие новости")]
        None = 0,

        /// <summary>
        /// Обновление учётной записи пользователя
        /// </summary>
        [Description("Обновление учётной записи пользователя")]
        ProfileUpdate,

        /// <summary>
        /// Изменение каталогов электронной библиотеки
        /// </summary>
        [Description("Изменение структуры электронной библиотеки")]
        SectionUpdate,

        /// <summary>
        /// Изменение состава электронной библиотеки
        /// </summary>
        [Description("Изменение состава электронной библиотеки")]
        DocumentUpdate,

        /// <summary>
        /// Изменение файлов документов электронной библиотеки
        /// </summary>
        [Description("Изменение файлов документа в электронной библиотеки")]
        DocumentFileUpdate,

        /// <summary>
        /// Изменение набора тестовых заданий
        /// </summary>
        [Description("Изменение набора тестовых заданий")]
        QuestionUpdate,

        /// <summary>
        /// Изменение набора заданий типа "Последовательность"
        /// </summary>
        [Description("Изменение набора заданий типа «Последовательность»")]
        SequenceTaskUpdate,

        /// <summary>
        /// Изменение набора заданий типа "Тренировка"
        /// </summary>
        [Description("Изменение набора заданий типа «Тренировка»")]
        TrainingTaskUpdate,

        /// <summary>
        /// Изменение набора заданий типа "Расчёт"
        /// </summary>
        [Description("Изменение набора заданий типа «Расчёт»")]
        CalculationTaskUpdate,

        /// <summary>
        /// Изменение набора учебных модулей
        /// </summary>
        [Description("Изменение набора учебных модулей")]
        TrainingModuleUpdate,

        /// <summary>
        /// Изменение набора учебных курсов
        /// </summary>
        [Description("Изменение набора учебных курсов")]
        TrainingCourseUpdate,

        /// <summary>
        /// Изменение набора регламентов контроля знаний
        /// </summary>
        [Description("Изменение набора регламентов контроля ")]
        ControlRegulationUpdate,

        /// <summary>
        /// Формирование программ аттестации
        /// </summary>
        [Description("Формирование программ аттестации")]
        TrainingProgramUpdate
    }
}
