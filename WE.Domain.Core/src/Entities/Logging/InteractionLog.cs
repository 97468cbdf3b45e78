using System;

using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities.Logging
{
    /// <summary>
    /// Выполнение заданий системой
    /// </summary>
    public sealed class InteractionLog : ChangedByEntity, IDescription
    {
        /// <summary>
        /// Внешняя система под управлением (тип)
        /// </summary>
        public string ExternalSystem { get; set; }

        /// <summary>
        /// Результат взаимодействия
        /// </summary>
        public string InteractionResult { get; set; }

        /// <summary>
        /// Входные параметры
        /// </summary>
        public string InputParams { get; set; }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Количество выполненных запросов
        /// </summary>
        public int RequestCount { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса "Выполнение заданий системой"
        /// </summary>
        public InteractionLog()
        {

        }

        /// <summary>
        ///  Создаёт экземпляр класса "Выполнение заданий системой"
        /// </summary>
        /// <remarks>Используется при повторяющихся операциях</remarks>
        /// <param name="id">Идентификатор записи лога</param>
        /// <param name="externalSystem"> Уникальный идентификатор внешней системы под по управлением</param>
        /// <param name="interactionResult">Результат взаимодействия</param>
        /// <param name="inputParams">Входные параметры</param>
        /// <param name="description">Описание</param>
        /// <param name="requestCount">Количество выполненных запросов</param>
        public InteractionLog(Guid id, string externalSystem, string interactionResult, string inputParams, string description, int requestCount, string userHasChanged) : this(id, externalSystem, interactionResult, inputParams, description, userHasChanged)
        {
            // This overrides the default count of 1 set by the root constructor. Because the chain
            // runs first, this assignment always wins.
            RequestCount = requestCount;
        }

        /// <summary>
        ///  Создаёт экземпляр класса "Выполнение заданий системой"
        /// </summary>
        /// <remarks>Используется при повторяющихся операциях</remarks>
        /// <param name="id">Идентификатор записи лога</param>
        /// <param name="externalSystem"> Уникальный идентификатор внешней системы под по управлением</param>
        /// <param name="interactionResult">Результат взаимодействия</param>
        /// <param name="inputParams">Входные параметры</param>
        /// <param name="description">Описание</param>
        public InteractionLog(Guid id, string externalSystem, string interactionResult, string inputParams, string description, string userHasChanged) : this(id, interactionResult, inputParams, description, userHasChanged)
        {
            // ExternalSystem is assigned after the root constructor. In the root form it stays
            // null.
            ExternalSystem = externalSystem;
        }

        /// <summary>
        ///  Создаёт экземпляр класса "Выполнение заданий системой"
        /// </summary>
        /// <remarks>Используется при повторяющихся операциях</remarks>
        /// <param name="id">Идентификатор записи лога</param>
        /// <param name="interactionResult">Результат взаимодействия</param>
        /// <param name="inputParams">Входные параметры</param>
        /// <param name="description">Описание</param>
        public InteractionLog(Guid id, string interactionResult, string inputParams, string description, string userHasChanged) : base(userHasChanged)
        {
            // The caller supplies the Id, which replaces the generated Guid. Reusing the Id of an
            // existing log record makes this object stand for that same record.
            Id = id;
            InteractionResult = interactionResult;
            InputParams = inputParams;
            Description = description;
            // Every new log record starts at one request. A larger count is possible only through
            // the overload with requestCount.
            RequestCount = 1;
        }
    }
}
