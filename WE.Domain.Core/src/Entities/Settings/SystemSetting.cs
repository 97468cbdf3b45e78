using System;

using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities.Settings
{
    /// <summary>
    /// Класс, содержащий доступ к полям таблицы с настройками системы
    /// </summary>
    public sealed class SystemSetting
        : ChangedByEntity
        , INamed
    {
        /// <summary>
        /// Ключ, использующийся для идентификации требуемой настройки
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса настроек
        /// </summary>
        public SystemSetting()
        {

        }

        /// <summary>
        /// Создаёт экземпляр класса настроек
        /// </summary>
        /// <param name="id">Уникальный идентификатор записи</param>
        /// <param name="name">Ключ, использующийся для идентификации требуемой информации</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public SystemSetting(Guid id, string name, string userHasChanged) : base(userHasChanged)
        {
            // The caller supplies the Id, which replaces the Guid that BaseEntity generated. Name
            // is the lookup key for the setting, so changing it also changes how the setting is
            // found.
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="name">Ключ, использующийся для идентификации требуемой информации</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public void Update(string name, string userHasChanged)
        {
            // Only the key name and the change stamp are updated. This hides NamedEntity's
            // Update(string, string) only in the sense of the same signature; this class derives
            // from ChangedByEntity, not NamedEntity.
            Name = name;
            Update(userHasChanged);
        }
    }
}
