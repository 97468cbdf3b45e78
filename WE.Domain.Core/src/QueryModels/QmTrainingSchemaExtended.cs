using System;
using System.Collections.Generic;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса для схемы тренажёра в расширенном представлении.
    /// </summary>
    public sealed class QmTrainingSchemaExtended : QmBase
    {
        /// <summary>
        /// Порядковый номер.
        /// </summary>
        public readonly int? Num;

        /// <summary>
        /// Наименование.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Список элементов схемы.
        /// </summary>
        public readonly IReadOnlyList<QmTrainingSchemaElem> Elems;

        /// <summary>
        /// Инициализирует объект <see cref="QmTrainingSchemaExtended"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="elems">Список элементов схемы.</param>
        public QmTrainingSchemaExtended(Guid id, int? num, string name, List<QmTrainingSchemaElem> elems)
            : base(id)
        {
            // The constructor takes a List but stores it as IReadOnlyList. The caller still holds
            // the mutable list, so adding to it later shows up in Elems.
            Num = num;
            Name = name;
            Elems = elems;
        }
    }
}
