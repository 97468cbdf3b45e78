using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Типы возможных взаимодействий
    /// </summary>
    public enum ExternalSystemType
    {
        /// <summary>
        /// Дистанционное обучение
        /// </summary>
        [Description("ИУС «ДЭБ»")]
        DEB,

        /// <summary>
        /// Сервер синхронизации
        /// </summary>
        [Description("ИУС «РСП»")]
        RSP,

        /// <summary>
        /// Электронный классный журнал
        /// </summary>
        [Description("ПАК «ЕСМ»")]
        ECM,

        /// <summary>
        /// Контроллер домена службы каталогов
        /// </summary>
        [Description("Служба каталогов")]
        DIRECTORY_SERVICE,

        /// <summary>
        /// Почтовый сервер
        /// </summary>
        [Description("Почтовый сервер")]
        E_MAIL,

        /// <summary>
        /// Центр сервисов зарплаты и управления персоналом
        /// </summary>
        [Description("ЦС «ЗУП»")]
        CS_ZUP,

        /// <summary>
        /// Сервер лицензионной политики
        /// </summary>
        [Description("Сервер активации")]
        ACTIVATION_SERVER,

        /// <summary>
        /// Сервер обновлений
        /// </summary>
        [Description("Сервер обновлений")]
        UPDATE_SERVER
    }
}
