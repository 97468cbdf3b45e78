using System;
using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Статистика оценок по модулю обучения.
    /// </summary>
    public sealed class GradeStatistic : BaseEntity
    {
        /// <summary>
        /// Идентификатор пользователя.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Пользователь.
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Идентификатор модуля обучения.
        /// </summary>
        public Guid ModuleId { get; set; }

        /// <summary>
        /// Модуль обучения.
        /// </summary>
        public Module Module { get; set; }

        /// <summary>
        /// Оценка.
        /// </summary>
        public double Rating { get; set; }

        /// <summary>
        /// Номер попытки получения оценки за данный модуль обучения.
        /// </summary>
        public int NumberAttempts { get; set; }

        /// <summary>
        /// Дата и время обновления оценки.
        /// </summary>
        public DateTime DateOfChange { get; set; }

        /// <summary>
        /// Инициализирует объект <see cref="GradeStatistic"/>.
        /// </summary>
        public GradeStatistic() => DateOfChange = DateTime.UtcNow;

        /// <summary>
        /// Инициализирует объект <see cref="GradeStatistic"/>.
        /// </summary>
        /// <param name="userId">Идентификатор пользователя.</param>
        /// <param name="moduleId">Идентификатор модуля обучения.</param>
        /// <param name="rating">Оценка.</param>
        public GradeStatistic(
            Guid userId,
            Guid moduleId,
            double rating) : this()
        {
            // This chains to the parameterless constructor, so DateOfChange is already set to the
            // current UTC time.
            UserId = userId;
            ModuleId = moduleId;
            Rating = rating;
            // The first recorded rating counts as attempt number 1.
            NumberAttempts = 1;
        }

        /// <summary>
        /// Обновить данные статистики по оценкам.
        /// </summary>
        /// <param name="rating">Оценка.</param>
        /// <param name="saveMaximumRating">Запомнить максимальную оценку?</param>
        public void Update(double rating, bool saveMaximumRating)
        {
            // Every call counts as one attempt, even when the rating is not replaced.
            NumberAttempts++;

            // With saveMaximumRating set, a lower or equal rating is ignored. For example, a
            // stored 80 stays when 70 arrives, and becomes 90 when 90 arrives. Without the flag,
            // the latest rating always replaces the stored one.
            if (!saveMaximumRating || Rating < rating)
                Rating = rating;

            // The time is refreshed on every attempt, not only when the rating changes.
            DateOfChange = DateTime.UtcNow;
        }
    }
}
