using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities.Base
{
    /// <summary>
    /// Сущность с именем, описанием, указанием пользователя и даты внесения изменений
    /// </summary>
    public abstract class NamedEntity
        : ChangedByEntity
        , INamed
    {
        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса сущности
        /// </summary>
        public NamedEntity()
        {

        }

        /// <summary>
        /// Создаёт экземпляр класса сущности
        /// </summary>
        /// <param name="name">Наименование</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public NamedEntity(string name, string userHasChanged) : base(userHasChanged)
        {
            // Name may be null or empty. No check is made.
            Name = name;
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="name">Наименование</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public virtual void Update(string name, string userHasChanged)
        {
            // Name is set before base.Update stamps the user and time.
            Name = name;
            base.Update(userHasChanged);
        }
    }
}
