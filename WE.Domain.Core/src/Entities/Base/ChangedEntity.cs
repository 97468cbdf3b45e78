using System;

using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities.Base
{
    /// <summary>
    /// Сущности, которые необходимо отметить временем их создания или изменений
    /// </summary>
    
    public abstract class ChangedEntity
        : BaseEntity
        , IDateOfChange
    {
        /// <summary>
        /// Дата изменения записи
        /// </summary>
        public DateTime DateOfChange { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса сущности
        /// </summary>
        public ChangedEntity()
        {
            // UTC creation time. Update() later overwrites it, so it holds the last change, not
            // the creation.
            DateOfChange = DateTime.UtcNow;
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        public virtual void Update()
        {
            // This is the only place a change time is refreshed after construction.
            DateOfChange = DateTime.UtcNow;
        }
    }
}
