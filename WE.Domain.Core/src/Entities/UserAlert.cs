using System;

using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Класс, содержащий информацию о системных уведомлениях для пользователя
    /// </summary>
    public sealed class UserAlert
        : ChangedByEntity
        , IDataArea
    {
        /// <summary>
        /// Обытие в системе, вызередшее уведомление 
        /// </summary>
        public NotificationEvent Event { get; set; }

        /// <summary>
        /// Категория подписки на уведомления
        /// </summary>
        public NotificationCategory Category { get; set; }

        /// <summary>
        /// Текст уведомления
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Отметка об ознакомлении с уведомлением
        /// </summary>
        public bool Viewed { get; set; }

        /// <summary>
        /// Уникальный идентификатор записи о пользователе
        /// </summary>
        public Guid? UserId { get; set; }

        /// <summary>
        /// Получатель уведомления
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Уникальный идентификатор записи о филиале
        /// </summary>
        public Guid? FilialId { get; set; }

        /// <summary>
        /// Филиал
        /// </summary>
        public Filial Filial { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса уведомлений
        /// </summary>
        public UserAlert()
        {

        }

        /// <summary>
        /// Создаёт экземпляр класса уведомления
        /// </summary>
        /// <param name="category">категория подписки на уведомления </param>
        /// <param name="event"> Событие в системе, вызвавшее уведомление</param>
        /// <param name="message">Текст уведомления</param>
        /// <param name="userId">Уникальный идентификатор записи о пользователе</param>
        /// <param name="filialId">Уникальный идентификатор записи о филиале</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public UserAlert(NotificationCategory category, NotificationEvent @event, string message, Guid? userId, Guid? filialId, string userHasChanged) : base(userHasChanged)
        {
            // The parameters come in the order category, event, but the assignments use the
            // opposite order. Passing the two enums by position can mix them up only if their
            // types match, and here they do not.
            Event = @event;
            Category = category;
            // Viewed is not set, so a new alert always starts as unviewed (false).
            Message = message;
            UserId = userId;
            FilialId = filialId;
        }
    }
}
