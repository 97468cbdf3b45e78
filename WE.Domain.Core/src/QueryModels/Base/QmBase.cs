using System;

namespace WE.Domain.Core.QueryModels.Base
{
    /// <summary>
    /// База модели запроса.
    /// </summary>
    public abstract class QmBase
    {
        /// <summary>
        /// Инициализирует объект <see cref="QmBase"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        public QmBase(Guid id) => Id = id;

        /// <summary>
        /// Первичный ключ.
        /// </summary>
        public readonly Guid Id;
    }
}
