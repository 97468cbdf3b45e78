using System;

using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities.Base
{
    /// <summary>
    /// Базовый класс для всех сущностей
    /// </summary>
    public abstract class BaseEntity
        : IPrimaryKey
    {
        /// <summary>
        /// Уникальный идентификатор записи
        /// </summary>
        public Guid Id {  get; set; }

        /// <summary>
        /// Создаёт экземпляр класса сущности
        /// </summary>
        public BaseEntity()
        {
            // Every entity gets a fresh Guid at construction. Constructors that take an id
            // overwrite it afterwards.
            Id = Guid.NewGuid();
        }
    }
}
