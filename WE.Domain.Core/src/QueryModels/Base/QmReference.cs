using System;

namespace WE.Domain.Core.QueryModels.Base
{
    /// <summary>
    /// База модели запроса для справочника.
    /// </summary>
    public abstract class QmReference : QmChanged
    {
        /// <summary>
        /// Инициализирует объект <see cref="QmReference"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        /// <param name="dateOfChange">Дата и время внесения последних изменений.</param>
        public QmReference(
            Guid id,
            int? num,
            string name,
            string userHasChanged,
            DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
        {
            // A null Num means no sequence number was set. Any ordering by Num has to decide where
            // nulls go.
            Num = num;
            Name = name;
        }

        /// <summary>
        /// Порядковый номер.
        /// </summary>
        public readonly int? Num;

        /// <summary>
        /// Наименование.
        /// </summary>
        public readonly string Name;
    }
}
