using System;

using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities.Logging
{
    /// <summary>
    /// Сессия
    /// </summary>
    public sealed class SessionLog : ChangedByEntity
    {
        /// <summary>
        /// Логин
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Дата авторизации
        /// </summary>
        public DateTime LoginDate { get; set; }

        /// <summary>
        /// IP-адрес устройства
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса "Авторизация"
        /// </summary>
        public SessionLog()
        {

        }

        /// <summary>
        /// Создаёт экземпляр класса "Авторизация"
        /// </summary>
        /// <param name="login">Логин</param>
        /// <param name="fio">Фамилия Имя Отчество</param>
        /// <param name="ip">IP-адрес устройства</param>
        public SessionLog(string login, string fio,  string ip) : base(fio)
        {
            // The fio argument goes into UserHasChanged through the base constructor, not into a
            // separate field.
            Ip = ip;
            Login = login;
            // LoginDate is taken in UTC when the object is created, so it matches DateOfChange to
            // within the constructor's run time.
            LoginDate = DateTime.UtcNow;
        }
    }
}
