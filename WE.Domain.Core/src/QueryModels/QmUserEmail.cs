using System;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса пользователя, адреса электронной почты пользователя.
    /// </summary>
    public sealed class QmUserEmail : QmUserName
    {
        /// <summary>
        /// Адрес электронной почты.
        /// </summary>
        public readonly string Email;

        /// <summary>
        /// Инициализирует объект <see cref="QmUserEmail"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="fio">Расшифровка.</param>
        /// <param name="login">Логин.</param>
        /// <param name="email">Адрес электронной почты.</param>
        public QmUserEmail(
            Guid id,
            string fio,
            string login,
            string email) : base(id, fio, login) => Email = email;
    }
}
