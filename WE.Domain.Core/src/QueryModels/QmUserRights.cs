using System;
using System.Text.Json.Serialization;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса прав доступа для пользователя.
    /// </summary>
    public sealed class QmUserRights : QmUserName
    {
        /// <summary>
        /// Идентификатор филиала (учреждения).
        /// </summary>
        public readonly Guid? FilialId;

        /// <summary>
        /// Доступ разрешён.
        /// </summary>
        [JsonPropertyName("allowed")]
        public bool Allowed { get; set; }

        /// <summary>
        /// Инициализирует объект <see cref="QmUserRights"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="fio">Расшифровка.</param>
        /// <param name="login">Логин.</param>
        /// <param name="filialId">Идентификатор филиала.</param>
        public QmUserRights(
            Guid id,
            string fio,
            string login,
            Guid? filialId) : base(id, fio, login) => FilialId = filialId;

        /// <summary>
        /// Инициализирует объект <see cref="QmUserRights"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="fio">Расшифровка.</param>
        /// <param name="login">Логин.</param>
        /// <param name="filialId">Идентификатор филиала.</param>
        /// <param name="accessSystemData">Разрешён доступ к системным данным.</param>
        public QmUserRights(
            Guid id,
            string fio,
            string login,
            Guid? filialId,
            bool accessSystemData) : this(id, fio, login, filialId) => Allowed = accessSystemData;

        public void Deconstruct(out bool allowed, out string profileName, out Guid? filialId) =>
            (allowed, profileName, filialId) = (Allowed, ProfileName, FilialId);
    }
}
