using System;

using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Сущность "Подписка пользователя на определённые уведомления"
    /// </summary>
    public sealed class UserSubscription : BaseEntity
    {
        /// <summary>
        /// Уникальный идентификатор пользователя
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        ///  пользователь
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Уникальный идентификатор шаблона уведомления
        /// </summary>
        public Guid AlertTemplateId { get; set; }
             
        /// <summary>
        /// Шаблон уведомления
        /// </summary>
        public AlertTemplate AlertTemplate { get; set; }

        /// <summary>
        /// Дата изменения времени подписки
        /// </summary>
        public DateTime DateOfChange { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса подписки
        /// </summary>
        public UserSubscription()
        {
            // The timestamp is in UTC. Both constructors set it, because the one with parameters
            // chains to this one. Nothing else in the class refreshes it.
            DateOfChange = DateTime.UtcNow;
        }

        /// <summary>
        /// Создаёт экземпляр класса подписки
        /// </summary>
        public UserSubscription(Guid userId, Guid alertTemplateId) : this()
        {
            // Both ids are non-nullable Guids. Guid.Empty is accepted here without a check.
            UserId = userId;
            AlertTemplateId = alertTemplateId;
        }
    }
}
