using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities.Base
{
    /// <summary>
    /// Сущность справочника с именем, описанием, указанием пользователя и даты внесения изменений
    /// </summary>
    
    public abstract class ReferenceEntity
        : NamedEntity
        , INumbered
    {
        /// <summary>
        /// Внутренний идентификационный номер
        /// </summary>
        public int? Num { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса сущности
        /// </summary>
        public ReferenceEntity()
        {
            
        }

        /// <summary>
        /// Создаёт экземпляр класса сущности
        /// </summary>
        /// <param name="num">Внутренний идентификационный номер сущности</param>
        /// <param name="name">Наименование</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public ReferenceEntity(int? num, string name, string userHasChanged) : base(name, userHasChanged)
        {
            // Num is nullable, and no check is made for uniqueness.
            Num = num;
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="num">Внутренний идентификационный номер сущности</param>
        /// <param name="name">Наименование</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public virtual void Update(int? num, string name, string userHasChanged)
        {
            // Num is set first, then Name and the stamp through NamedEntity.Update.
            Num = num;
            base.Update(name, userHasChanged);
        }
    }
}
