using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Группа обучения.
    /// </summary>
    public sealed class Group : DataAreaEntity
    {
        /// <summary>
        /// Количество дней до окончания обучения, за которое требуется уведомить обучающегося.
        /// </summary>
        public int? AlertAboutEnd { get; set; }

        /// <summary>
        /// Участники группы.
        /// </summary>
        public ICollection<GroupMember> Members { get; set; } = new List<GroupMember>();

        /// <summary>
        /// СПЗ для данной группы.
        /// </summary>
        public ICollection<GroupProgram> Programs { get; set; } = new List<GroupProgram>();

        /// <summary>
        /// Инициализирует объект <see cref="Group"/>.
        /// </summary>
        public Group()
        {
        }

        /// <summary>
        /// Инициализирует объект <see cref="Group"/>.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="alertAboutEnd">Количество дней до окончания обучения, за которое требуется уведомить обучающегося.</param>
        /// <param name="filialId">Идентификатор филиала.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public Group(
            int? num,
            string name,
            int? alertAboutEnd,
            Guid? filialId,
            string userHasChanged) : base(num, name, filialId, userHasChanged) => AlertAboutEnd = alertAboutEnd;

        /// <summary>
        /// Обновить свойства группы.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="alertAboutEnd">Количество дней до окончания обучения, за которое требуется уведомить обучающегося.</param>
        /// <param name="filialId">Идентификатор филиала.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void Update(
            int? num,
            string name,
            int? alertAboutEnd,
            Guid? filialId,
            string userHasChanged)
        {
            // A null AlertAboutEnd means no end-of-training notice is configured. No check is made
            // for negative values.
            AlertAboutEnd = alertAboutEnd;

            // The base data-area update sets Num, Name and FilialId and records the user who made
            // the change, so a group can move to another branch.
            Update(num, name, filialId, userHasChanged);
        }
    }
}
