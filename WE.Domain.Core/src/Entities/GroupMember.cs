using System;
using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Участник группы.
    /// </summary>
    public sealed class GroupMember : ChangedByEntity
    {
        /// <summary>
        /// Идентификатор пользователя.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Пользователь.
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Идентификатор группы.
        /// </summary>
        public Guid GroupId { get; set; }

        /// <summary>
        /// Группа.
        /// </summary>
        public Group Group { get; set; }

        /// <summary>
        /// Старший группы (представляет группу).
        /// </summary>
        public bool Represent { get; set; }

        /// <summary>
        /// Инициализирует объект <see cref="GroupMember"/>.
        /// </summary>
        public GroupMember()
        {
        }

        /// <summary>
        /// Инициализирует объект <see cref="GroupMember"/>.
        /// </summary>
        /// <param name="userId">Идентификатор пользователя.</param>
        /// <param name="groupId">Идентификатор группы.</param>
        /// <param name="represent">Старший группы (представляет группу).</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public GroupMember(
            Guid userId,
            Guid groupId,
            bool represent,
            string userHasChanged) : this(userId, groupId, userHasChanged)
        {
            // Represent is set after the shorter constructor has stored the user and group ids.
            // That constructor leaves Represent false.
            Represent = represent;
        }

        /// <summary>
        /// Инициализирует объект <see cref="GroupMember"/>.
        /// </summary>
        /// <param name="userId">Идентификатор пользователя.</param>
        /// <param name="groupId">Идентификатор группы.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public GroupMember(
            Guid userId,
            Guid groupId,
            string userHasChanged) : base(userHasChanged)
        {
            // Nothing here stops the same user from being added twice to a group, or a group from
            // having several representatives. Any such rule lies outside this class.
            UserId = userId;
            GroupId = groupId;
        }

        /// <summary>
        /// Обновить свойства участника группы.
        /// </summary>
        /// <param name="represent">Старший группы (представляет группу).</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void Update(
            bool represent,
            string userHasChanged)
        {
            // Only the representative flag can change. UserId and GroupId stay fixed after
            // construction.
            Represent = represent;

            // The base update stamps the change with the user who made it.
            Update(userHasChanged);
        }
    }
}
