using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса учётных данных пользователя.
    /// </summary>
    public sealed class QmUserIdentity : QmBase
    {
        /// <summary>
        /// Логин.
        /// </summary>
        public readonly string Login;

        /// <summary>
        /// Пароль.
        /// </summary>
        public readonly byte[] Password;

        /// <summary>
        /// Инициализирует объект класса <see cref="QmUserIdentity"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="login">Логин.</param>
        /// <param name="password">Пароль.</param>
        public QmUserIdentity(
            Guid id,
            string login,
            byte[] password) : base(id)
        {
            // Password is a byte array whose contents are stored as given and never transformed
            // here.
            Login = login;
            // The array reference is shared with the caller, so changing the caller's array also
            // changes this model's Password.
            Password = password;
        }
    }
}
