using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Подразделение.
    /// </summary>
    public sealed class Department : DataAreaEntity, IGlobalKey<string>
    {
        /// <summary>
        /// Глобальный идентификатор.
        /// </summary>
        public string GlobalId { get; set; }

        /// <summary>
        /// Пользователи.
        /// </summary>
        public ICollection<User> Users { get; set; } = new List<User>();

        /// <summary>
        /// Варианты документов.
        /// </summary>
        public ICollection<DepartmentDocument> Documents { get; set; } = new List<DepartmentDocument>();

        /// <summary>
        /// Программы.
        /// </summary>
        public ICollection<Program> Programs { get; set; } = new List<Program>();

        /// <summary>
        /// Инициализирует объект <see cref="Department"/>.
        /// </summary>
        public Department()
        {
        }

        /// <summary>
        /// Инициализирует объект <see cref="Department"/>.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="filialId">Идентификатор филиала.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public Department(
            int? num,
            string name,
            Guid? filialId,
            string userHasChanged) : base(num, name, filialId, userHasChanged)
        {
        }

        /// <summary>
        /// Инициализирует объект <see cref="Department"/>.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="filialId">Идентификатор филиала.</param>
        /// <param name="globalId">Глобальный идентификатор.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public Department(
            int? num,
            string name,
            Guid? filialId,
            string globalId,
            string userHasChanged) : this(num, name, filialId, userHasChanged) => GlobalId = globalId;

        /// <summary>
        /// Обновить свойства подразделения.
        /// </summary>
        /// <param name="globalId">Глобальный идентификатор.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void UpdateGlobalId(
            string globalId,
            string userHasChanged)
        {
            // Only the global id changes; every other field is left as it was. Passing null clears
            // the global id.
            GlobalId = globalId;

            // The base update stamps the change with the user who made it.
            Update(userHasChanged);
        }
    }
}
