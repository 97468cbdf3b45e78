using System;

namespace WE.Domain.Core.QueryModels.Base
{
    /// <summary>
    /// База модели запроса для ветки-справочника с признаком элемента, внесённого загрузкой справочной информации.
    /// </summary>
    public abstract class QmUnit : QmReferenceBranch
    {
        /// <summary>
        /// Инициализирует объект <see cref="QmUnit"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="internal">Признак элемента, внесённого загрузкой справочной информации.</param>
        /// <param name="filialId">Идентификатор филиала.</param>
        /// <param name="filialName">Наименование филиала.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        /// <param name="dateOfChange">Дата и время внесения последних изменений.</param>
        public QmUnit(
            Guid id,
            int? num,
            string name,
            bool @internal,
            Guid? filialId,
            string filialName,
            string userHasChanged,
            DateTime dateOfChange)
            : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange) => Internal = @internal;

        /// <summary>
        /// Признак элемента, внесённого загрузкой справочной информации.
        /// </summary>
        public readonly bool Internal;
    }
}
