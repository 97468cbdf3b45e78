using System;

namespace WE.Domain.Core.QueryModels.Base
{
    /// <summary>
    /// База модели запроса для веток-справочников.
    /// </summary>
    public abstract class QmReferenceBranch : QmReference
    {
        /// <summary>
        /// Инициализирует объект <see cref="QmReferenceBranch"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="filialId">Идентификатор филиала.</param>
        /// <param name="filialName">Наименование филиала.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        /// <param name="dateOfChange">Дата и время внесения последних изменений.</param>
        public QmReferenceBranch(
            Guid id,
            int? num,
            string name,
            Guid? filialId,
            string filialName,
            string userHasChanged,
            DateTime dateOfChange) : base(id, num, name, userHasChanged, dateOfChange)
        {
            // A null FilialId means no branch is linked, and FilialName is stored on its own. The
            // model does not require the name to match the id, or to be null when the id is null.
            FilialId = filialId;
            FilialName = filialName;
        }

        /// <summary>
        /// Идентификатор филиала.
        /// </summary>
        public readonly Guid? FilialId;

        /// <summary>
        /// Наименование филиала.
        /// </summary>
        public readonly string FilialName;
    }
}
