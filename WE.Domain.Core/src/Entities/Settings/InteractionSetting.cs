using System;

using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.Entities.Settings
{
    /// <summary>
    /// Параметры взаимодействия
    /// </summary>
    public sealed class InteractionSetting
        : ChangedByEntity
    {
        /// <summary>
        /// Внешняя информационная система
        /// </summary>
        public ExternalSystemType ExternalSystem { get; set; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Пароль
        /// </summary>
        public byte[] Password { get; set; }

        /// <summary>
        /// URI или IPv4, IPv6 адрес внешней информационной системы
        /// </summary>
        public string Endpoint { get; set; }

        /// <summary>
        /// Порт информационной системы
        /// </summary>
        public int? Port { get; set; }

        /// <summary>
        /// Входящий почтовый адрес
        /// </summary>
        public string FromUser { get; set; }

        /// <summary>
        /// Использовать SSL
        /// </summary>
        public bool? EnableSsl { get; set; }

        /// <summary>
        /// Сохранять данные в буфере для взаимодействия с другими системами
        /// </summary>
        public bool? SaveDataBuffer { get; set; }

        /// <summary>
        /// Строка формата cron для периодической синхронизации
        /// </summary>
        public string SynchroTime { get; set; }

        /// <summary>
        /// Дни недели в году, когда должна произойти первая синхронизация
        /// <remarks>Первая синхронизация должна выполняться не ранее, чем указанное время в SynchroTime, в этот день и неделю</remarks>
        /// </summary>
        public Days StartLoadingDays { get; set; }

        /// <summary>
        /// Уникальный идентификатор записи общего справочника филиалов
        /// </summary>
        public Guid? FilialId { get; set; }

        /// <summary>
        /// Филиал
        /// </summary>
        public Filial Filial { get; set; }

        /// <summary>
        /// Дополнительные параметры в формате JSON
        /// </summary>
        public string Parameters { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса интерфейса
        /// </summary>
        public InteractionSetting()
        {

        }

        /// <summary>
        /// Создаёт экземпляр класса интерфейса
        /// </summary>
        /// <param name="externalSystem">Внешняя информационная система</param>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="endpoint">URI или IPv4, IPv6 адрес внешней информационной системы</param>
        /// <param name="parameters">Дополнительные параметры в формате JSON</param>
        /// <param name="synchroTime">Строка формата cron для периодической синхронизации</param>
        /// <param name="filialId">Уникальный идентификатор записи общего справочника филиалов</param>
        /// <param name="startLoadingDays">Дни недели в году, когда должна произойти первая синхронизация</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public InteractionSetting(ExternalSystemType externalSystem, string userName, byte[] password, string endpoint, string parameters, string synchroTime, Days startLoadingDays, Guid? filialId, string userHasChanged) : this(externalSystem, userName, password, endpoint, synchroTime, startLoadingDays, userHasChanged)
        {
            // This chains through the endpoint constructor and then the schedule constructor.
            // External system, credentials, endpoint, schedule and days are all set before this
            // line runs.
            FilialId = filialId;
            Parameters = parameters;
        }

        /// <summary>
        /// Создаёт экземпляр класса интерфейса
        /// </summary>
        /// <param name="externalSystem">Внешняя информационная система</param>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public InteractionSetting(ExternalSystemType externalSystem, string userName, byte[] password, string userHasChanged) : base(userHasChanged)
        {
            // This is the root of every constructor chain in this class. Each overload ends up
            // here, so these three fields are always set, and Id and DateOfChange come from the
            // base classes.
            ExternalSystem = externalSystem;
            UserName = userName;
            Password = password;
        }

        /// <summary>
        /// Создаёт экземпляр класса интерфейса
        /// </summary>
        /// <param name="externalSystem">Внешняя информационная система</param>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="endpoint">URI или IPv4, IPv6 адрес внешней информационной системы</param>
        /// <param name="synchroTime">Строка формата cron для периодической синхронизации</param>
        /// <param name="startLoadingDays">Дни недели в году, когда должна произойти первая синхронизация</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public InteractionSetting(ExternalSystemType externalSystem, string userName, byte[] password, string endpoint, string synchroTime, Days startLoadingDays, string userHasChanged) : this(externalSystem, userName, password, synchroTime, startLoadingDays, userHasChanged)
        {
            // Endpoint is set after the schedule constructor has run. Port, FromUser and EnableSsl
            // stay null in this chain.
            Endpoint = endpoint;
        }

        /// <summary>
        /// Создаёт экземпляр класса интерфейса
        /// </summary>
        /// <param name="externalSystem">Внешняя информационная система</param>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="synchroTime">Строка формата cron для периодической синхронизации</param>
        /// <param name="startLoadingDays">Дни недели в году, когда должна произойти первая синхронизация</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public InteractionSetting(ExternalSystemType externalSystem, string userName, byte[] password, string synchroTime, Days startLoadingDays, string userHasChanged) : this(externalSystem, userName, password, userHasChanged)
        {
            // StartLoadingDays is a flags value. For example, Monday | Wednesday gives 5, and
            // Days.None (0) means no day is selected.
            SynchroTime = synchroTime;
            StartLoadingDays = startLoadingDays;
        }

        /// <summary>
        /// Создаёт экземпляр класса интерфейса
        /// </summary>
        /// <param name="externalSystem">Внешняя информационная система</param>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="host">URI или IPv4, IPv6 адрес внешней информационной системы</param>
        /// <param name="port">Порт информационной системы</param>
        /// <param name="from">Входящий почтовый адрес</param>
        /// <param name="enableSsl">Использовать SSL</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public InteractionSetting(ExternalSystemType externalSystem, string userName, byte[] password, string host, int port, string from, bool enableSsl, string userHasChanged) : this(externalSystem, userName, password, userHasChanged)
        {
            // The mail-server form. It sets host, port, SSL and sender, but leaves SynchroTime and
            // Parameters null and StartLoadingDays as None. Port and EnableSsl are non-nullable
            // here, so this form always stores concrete values for both.
            Endpoint = host;
            Port = port;
            EnableSsl = enableSsl;
            FromUser = from;
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="endpoint">URI или IPv4, IPv6 адрес внешней информационной системы</param>
        /// <param name="parameters">Дополнительные параметры в формате JSON</param>
        /// <param name="synchroTime">Строка формата cron для периодической синхронизации</param>
        /// <param name="startLoadingDays">Дни недели в году, когда должна произойти первая синхронизация</param>
        /// <param name="filialId">Уникальный идентификатор записи общего справочника филиалов</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public void Update(string userName, byte[] password, string endpoint, string parameters, string synchroTime, Days startLoadingDays, Guid? filialId, string userHasChanged)
        {
            // This overload overwrites FilialId and Parameters unconditionally. Passing null
            // clears them.
            FilialId = filialId;
            Parameters = parameters;
            // This delegates to the schedule overload, which in turn delegates to the credentials
            // overload, so the change stamp is applied exactly once, at the end.
            Update(userName, password, endpoint, synchroTime, startLoadingDays, userHasChanged);
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public void Update(string userName, byte[] password, string userHasChanged)
        {
            // The password bytes are stored exactly as passed. Null replaces the stored value.
            UserName = userName;
            Password = password;
            Update(userHasChanged);
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="endpoint">URI или IPv4, IPv6 адрес внешней информационной системы</param>
        /// <param name="synchroTime">Строка формата cron для периодической синхронизации</param>
        /// <param name="startLoadingDays">Дни недели в году, когда должна произойти первая синхронизация</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public void Update(string userName, byte[] password, string endpoint, string synchroTime, Days startLoadingDays, string userHasChanged)
        {
            // This overload does not change Port, FromUser, EnableSsl, FilialId or Parameters.
            Endpoint = endpoint;
            SynchroTime = synchroTime;
            StartLoadingDays = startLoadingDays;
            Update(userName, password, userHasChanged);
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="host">URI или IPv4, IPv6 адрес внешней информационной системы</param>
        /// <param name="port">Порт информационной системы</param>
        /// <param name="from">Входящий почтовый адрес</param>
        /// <param name="enableSsl">Использовать SSL</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public void Update(string userName, byte[] password, string host, int port, string from, bool enableSsl, string userHasChanged)
        {
            // Mail-server update. SynchroTime, StartLoadingDays, FilialId and Parameters are left
            // untouched.
            Endpoint = host;
            Port = port;
            FromUser = from;
            EnableSsl = enableSsl;
            Update(userName, password, userHasChanged);
        }
    }
}
