using System;
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса данных безопасности для пользователя.
    /// </summary>
    public sealed class QmUserSecurity : QmUserName
    {
        /// <summary>
        /// Роли.
        /// </summary>
        public readonly Roles Roles;

        /// <summary>
        /// Пароль.
        /// </summary>
        public readonly byte[] Password;

        /// <summary>
        /// Билет.
        /// </summary>
        public readonly byte[] Ticket;

        /// <summary>
        /// Инициализирует объект класса <see cref="QmUserSecurity"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="fio">Расшифровка.</param>
        /// <param name="login">Логин.</param>
        /// <param name="password">Пароль.</param>
        /// <param name="roles">Роли.</param>
        /// <param name="ticket">Билет.</param>
        public QmUserSecurity(
            Guid id,
            string fio,
            string login,
            byte[] password,
            Roles roles,
            byte[] ticket) : base(id, fio, login)
        {
            // Password and Ticket share their arrays with the caller, so a later write to either
            // array is seen here.
            Password = password;
            Ticket = ticket;
            // Roles is stored as the Roles value it was given. Any combining of roles is decided
            // by that enum, not by this model.
            Roles = roles;
        }
    }
}
