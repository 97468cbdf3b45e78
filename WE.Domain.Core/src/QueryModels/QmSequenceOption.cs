/*
 * Read model for one option of a sequence task, holding its number, allowable penalty, maximum
 * score, parent task, first test item and attachment extension over the change-audit base.
 */
using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{

    public sealed class QmSequenceOption : QmChanged
    {
        public readonly int? Num;
        public readonly double AllowablePenalty;
        public readonly double MaximumScore;

        public readonly Guid SequenceTaskId;
        public readonly string SequenceTaskName;
        public readonly Guid? FirstTestItemId;
        public readonly string FirstTestItemName;

        public readonly string Extension;
        /// <summary>
        /// Only id and audit go to the base. The task and first item are each given by id plus a
        /// name stored alongside, and FirstTestItemId may be null.
        /// </summary>
        public QmSequenceOption(Guid id, int? num, double allowablePenalty, double maximumScore, Guid sequenceTaskId,
            string sequenceTaskName, Guid? firstTestItemId, string firstTestItemName, string extension,
            string userHasChanged, DateTime dateOfChange) :
            base(id, userHasChanged, dateOfChange)
        {
            Num = num;
            AllowablePenalty = allowablePenalty;
            MaximumScore = maximumScore;
            SequenceTaskId = sequenceTaskId;
            FirstTestItemId = firstTestItemId;
            FirstTestItemName = firstTestItemName;
            Extension = extension;
            SequenceTaskName = sequenceTaskName;
        }
    }
}
