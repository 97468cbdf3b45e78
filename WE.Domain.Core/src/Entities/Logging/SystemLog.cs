using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities.Logging
{
    /// <summary>
    /// Лог системных событий
    /// </summary>
    public sealed class SystemLog : ChangedByEntity, IDescription
    {
        /// <summary>
        /// Подсистема
        /// </summary>
        public string SubSystem { get; set; }

        /// <summary>
        /// Тип операции
        /// </summary>
        public string Operation { get; set; }

        /// <summary>
        /// Уровень отладки
        /// </summary>
        public string DebugLevel { get; set; }

        /// <summary>
        /// Сообщение
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса "Лог системных событий"
        /// </summary>
        public SystemLog()
        {

        }

        /// <summary>
        /// Создаёт экземпляр класса "Лог системных событий"
        /// </summary>
        /// <param name="subSystem">Подсистема</param>
        /// <param name="operation">Тип операции</param>
        /// <param name="debugLevel">Уровень отладки</param>
        /// <param name="message">Сообщение</param>
        /// <param name="description">Описание</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public SystemLog(string subSystem, string operation, string debugLevel, string message, string description, string userHasChanged) : base(userHasChanged)
        {
            // All values are stored as free strings. DebugLevel is not tied to the DebugLevel enum
            // here, so any text is accepted.
            SubSystem = subSystem;
            Operation = operation;
            DebugLevel = debugLevel;
            Message = message;
            Description = description;
        }
    }
}
