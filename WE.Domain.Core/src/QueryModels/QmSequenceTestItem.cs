/*
 * Read models for a test item inside a sequence task. The base keeps the item type and owning task
 * id over the reference data, the table variant adds an answer count, and the graph variant adds
 * the list of answers with their links to further items.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmSequenceTestItem : QmReference
    {
        public readonly SequenceTestItemType TestItemType;
        public readonly Guid SequenceTaskId;
        public QmSequenceTestItem(Guid id, int? num, string name, SequenceTestItemType testItemType,
            Guid sequenceTaskId, string userHasChanged, DateTime dateOfChange) : base(id, num, name,
            userHasChanged, dateOfChange)
        {
            TestItemType = testItemType;
            SequenceTaskId = sequenceTaskId;
        }
    }

    public sealed class QmSequenceTestItemTable : QmSequenceTestItem
    {
        public readonly int AnswerCount;

        public QmSequenceTestItemTable(Guid id, int? num, string name, SequenceTestItemType testItemType,
            Guid sequenceTaskId, string userHasChanged, DateTime dateOfChange, int answerCount) :
            base(id, num, name, testItemType, sequenceTaskId, userHasChanged, dateOfChange)
        {
            AnswerCount = answerCount;
        }
    }

    public sealed class QmSequenceTestItemAndGraph : QmSequenceTestItem
    {
        public readonly IReadOnlyList<QmSequenceGraph> AnswerInGraphs;
        /// <summary>
        /// Accepts a List but exposes it as IReadOnlyList. The same list object is kept, so later
        /// changes through any reference to that List show through AnswerInGraphs.
        /// </summary>
        public QmSequenceTestItemAndGraph(Guid id, int? num, string name, SequenceTestItemType testItemType,
            Guid sequenceTaskId, string userHasChanged, DateTime dateOfChange,
            List<QmSequenceGraph> answerInGraphs) :
            base(id, num, name, testItemType, sequenceTaskId, userHasChanged, dateOfChange)
        {
            AnswerInGraphs = answerInGraphs;
        }
    }
}
