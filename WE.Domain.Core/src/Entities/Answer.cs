using System;
using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Ответ на вопрос на проработку.
    /// </summary>
    public sealed class Answer : ReferenceEntity
    {
        /// <summary>
        /// Соответствия.
        /// </summary>
        public string Conformity { get; set; }

        /// <summary>
        /// Правильность.
        /// </summary>
        public bool Correct { get; set; }

        /// <summary>
        /// Числовое значение ответа.
        /// </summary>
        public double? Numeric { get; set; }

        /// <summary>
        /// Точность.
        /// </summary>
        public double? Prec { get; set; }

        /// <summary>
        /// Идентификатор вопроса на проработку.
        /// </summary>
        public Guid QuestionId { get; set; }

        /// <summary>
        /// Вопрос на проработку.
        /// </summary>
        public Question Question { get; set; }

        /// <summary>
        /// Инициализирует объект <see cref="Answer"/>.
        /// </summary>
        public Answer()
        {
        }

        /// <summary>
        /// Инициализирует объект <see cref="Answer"/>.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="conformity">Соответствия.</param>
        /// <param name="correct">Правильность.</param>
        /// <param name="numeric">Числовое значение ответа.</param>
        /// <param name="prec">Точность.</param>
        /// <param name="questionId">Идентификатор вопроса на проработку.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public Answer(
            int? num,
            string name,
            string conformity,
            bool correct,
            double? numeric,
            double? prec,
            Guid questionId,
            string userHasChanged) : base(num, name, userHasChanged)
        {
            // The constructor without an id leaves Id to the base entity.
            QuestionId = questionId;
            Conformity = conformity;
            Correct = correct;
            Numeric = numeric;
            // Numeric and Prec are nullable, so an answer can have no numeric value. This model
            // does not apply Prec to compare answers.
            Prec = prec;
        }

        /// <summary>
        /// Инициализирует объект <see cref="Answer"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="conformity">Соответствия.</param>
        /// <param name="correct">Правильность.</param>
        /// <param name="numeric">Числовое значение ответа.</param>
        /// <param name="prec">Точность.</param>
        /// <param name="questionId">Идентификатор вопроса на проработку.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public Answer(
            Guid id,
            int? num,
            string name,
            string conformity,
            bool correct,
            double? numeric,
            double? prec,
            Guid questionId,
            string userHasChanged) : this(num, name, conformity, correct, numeric, prec, questionId, userHasChanged)
        {
            // Id is assigned after the chained constructor has run. This overrides any Id the base
            // may have set, which lets an answer be rebuilt with a known key.
            Id = id;
        }

        /// <summary>
        /// Обновить свойства ответа.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="conformity">Соответствия.</param>
        /// <param name="correct">Правильность.</param>
        /// <param name="numeric">Числовое значение ответа.</param>
        /// <param name="prec">Точность.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void Update(
            int? num,
            string name,
            string conformity,
            bool correct,
            double? numeric,
            double? prec,
            string userHasChanged)
        {
            // QuestionId is not a parameter here, so an update never moves an answer to another
            // question.
            Conformity = conformity;
            Correct = correct;
            Numeric = numeric;
            Prec = prec;

            // Num and Name are handed to the base update, which also records the user who made the
            // change.
            Update(num, name, userHasChanged);
        }
    }
}
