using System;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса ролей пользователя.
    /// </summary>
    public sealed class QmUserRoles : QmBase
    {
        /// <summary>
        /// Роли.
        /// </summary>
        public readonly Roles Roles;

        /// <summary>
        /// Инициализирует объект <see cref="QmUserRoles"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="roles">Роли.</param>
        public QmUserRoles(
            Guid id,
            Roles roles) : base(id) => Roles = roles;
    }
}
