using System;

using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities.Base
{
    /// <summary>
    /// Сущность, относящиеся к определённому филиалу
    /// </summary>
    public abstract class DataAreaEntity
        : ReferenceEntity
        , IDataArea
    {
        /// <summary>
        /// Уникальный идентификатор записи о филиале, к которому относится сущность
        /// </summary>
        public Guid? FilialId { get; set; }

        /// <summary>
        /// Филиал, к которому относится сущность
        /// </summary>
        public Filial Filial { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса сущности
        /// </summary>
        public DataAreaEntity()
        {

        }

        /// <summary>
        /// Создаёт экземпляр класса сущности
        /// </summary>
        /// <param name="num">Внутренний идентификационный номер сущности</param>
        /// <param name="name">Наименование</param>
        /// <param name="filialId">Уникальный идентификатор записи о филиале, к которому относится сущность</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public DataAreaEntity(int? num, string name, Guid? filialId, string userHasChanged) : base(num, name, userHasChanged)
        {
            // FilialId is assigned after ReferenceEntity has set Num, Name and the change stamp.
            // Null means the entity is tied to no branch.
            FilialId = filialId;
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="num">Внутренний идентификационный номер сущности</param>
        /// <param name="name">Наименование</param>
        /// <param name="filialId">Уникальный идентификатор записи о филиале, к которому относится сущность</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public virtual void Update(int? num, string name, Guid? filialId, string userHasChanged)
        {
            // The field is assigned before the base chain, so DateOfChange, stamped at the end of
            // that chain, comes after every field write.
            FilialId = filialId;
            base.Update(num, name, userHasChanged);
        }
    }
}
