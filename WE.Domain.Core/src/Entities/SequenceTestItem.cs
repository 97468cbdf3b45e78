/*
 * Represents one test item of a sequence-building task, with a type, the owning task, the answers
 * that can be given to it and the graphs that point at it. Update changes the type and the base
 * number and name. SequenceTaskId is not changed by Update, so the item stays with the task it was
 * created for.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Тестовый элемент построения последовательности
    /// </summary>
    public sealed class SequenceTestItem : ReferenceEntity
    {
        public SequenceTestItemType TestItemType { get; set; }

        public Guid SequenceTaskId { get; set; }

        public SequenceTask SequenceTask { get; set; }

        public ICollection<SequenceAnswer> Answers { get; set; } = new List<SequenceAnswer>();

        public ICollection<SequenceGraph> Graphs { get; set; } = new List<SequenceGraph>();

        public SequenceTestItem()
        {
        }

        public SequenceTestItem(int? num, string name, SequenceTestItemType testItemType, Guid sequenceTaskId, string userHasChanged)
            : base (num, name, userHasChanged)
        {
            TestItemType = testItemType;
            SequenceTaskId = sequenceTaskId;
        }

        public void Update(int? num, string name, SequenceTestItemType testItemType, string userHasChanged)
        {
            TestItemType = testItemType;
            Update(num, name, userHasChanged);
        }
    }
}
