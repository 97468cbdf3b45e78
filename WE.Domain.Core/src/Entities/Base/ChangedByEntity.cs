using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities.Base
{
    /// <summary>
    /// Сущности, которые необходимо отметить пользователем и временем их создания или изменений
    /// </summary>

    public abstract class ChangedByEntity
        : ChangedEntity
        , IChanged
        , IChangedBy
    {
        /// <summary>
        /// Уникальный идентификатор записи сотрудника
        /// </summary>
        public string UserHasChanged { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса сущности
        /// </summary>
        public ChangedByEntity()
        {

        }

        /// <summary>
        /// Создаёт экземпляр класса сущности
        /// </summary>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public ChangedByEntity(string userHasChanged)
        {
            // This constructor chains implicitly to ChangedEntity, so DateOfChange is already set
            // to UTC now.
            UserHasChanged = userHasChanged;
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public virtual void Update(string userHasChanged)
        {
            // The user is recorded first, then base.Update refreshes DateOfChange. Every Update
            // overload in the derived classes ends with this stamp.
            UserHasChanged = userHasChanged;
            base.Update();
        }
    }
}
