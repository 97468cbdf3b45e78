/*
 * Module component model that keeps its own list of item ids and derives the base's total item
 * count from items.Count. A null list therefore throws while the base arguments are evaluated.
 */
using System;
using System.Collections.Generic;

namespace WE.Domain.Core.QueryModels
{

    public sealed class QmModuleComponentExtended : QmModuleComponent
    {
        public readonly IReadOnlyList<Guid> Items;
        public QmModuleComponentExtended(Guid id, string grp, int itemsInTest, 
            IReadOnlyList<Guid> items) : base(id, grp, itemsInTest, items.Count)
        {
            Items = items;
        }

        /// <summary>
        /// Same as the first overload, but also forwards the questions-update timestamp to the
        /// base.
        /// </summary>
        public QmModuleComponentExtended(Guid id, string grp, int itemsInTest,
            IReadOnlyList<Guid> items, DateTime? questionsOnUpdating) : base(id, grp, itemsInTest, items.Count, questionsOnUpdating)
        {
            Items = items;
        }
    }
}
