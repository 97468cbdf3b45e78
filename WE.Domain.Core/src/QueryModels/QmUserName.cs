using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса для наименования пользователя.
    /// </summary>
    public class QmUserName : QmBase
    {
        /// <summary>
        /// Инициализирует объект <see cref="QmUserName"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="fio">Расшифровка.</param>
        /// <param name="login">Логин.</param>
        public QmUserName(
            Guid id,
            string fio,
            string login) : base(id)
        {
            // The fio parameter is stored as Name, which ProfileName then uses.
            Name = fio;
            // ProfileName joins Name and Login in the form "Name (Login)". A null Name gives "
            // (Login)", because string interpolation turns null into an empty string.
            Login = login;
        }

        /// <summary>
        /// Расшифровка.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Логин.
        /// </summary>
        public readonly string Login;

        /// <summary>
        /// Наименование для отображения.
        /// </summary>
        public string ProfileName => $"{Name} ({Login})";
    }
}
