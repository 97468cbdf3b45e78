using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Шаблон системного оповещения.
    /// </summary>
    public sealed class AlertTemplate : ChangedByEntity
    {
        /// <summary>
        /// Событие, вызывающее рассылку системных оповещений.
        /// </summary>
        public NotificationEvent Event { get; set; }

        /// <summary>
        /// Категория системного оповещения.
        /// </summary>
        public NotificationCategory Category { get; set; }

        /// <summary>
        /// Получатели.
        /// </summary>
        public Roles Roles { get; set; }

        /// <summary>
        /// Системный шаблон оповещения.
        /// </summary>
        public string DefaultTemplate { get; set; }

        /// <summary>
        /// Пользовательский шаблон оповещения.
        /// </summary>
        public string UserTemplate { get; set; }

        /// <summary>
        /// Пользовательские подписки на системные оповещения.
        /// </summary>
        public ICollection<UserSubscription> UserSubscriptions { get; set; }
            = new List<UserSubscription>();

        /// <summary>
        /// Инициализирует объект класса <see cref="AlertTemplate"/>.
        /// </summary>
        public AlertTemplate()
        {
        }

        /// <summary>
        /// Обновить свойства шаблона.
        /// </summary>
        /// <param name="userTemplate">Пользовательский шаблон оповещения.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void Update(
            string userTemplate,
            string userHasChanged)
        {
            // The user template is replaced, but DefaultTemplate is never touched. Passing null
            // clears the user template and keeps the default.
            UserTemplate = userTemplate;

            // This calls the base audit update so the change is stamped with the user who made it.
            Update(userHasChanged);
        }
    }
}
