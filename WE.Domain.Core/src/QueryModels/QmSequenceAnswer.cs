/*
 * Read model for one answer of a sequence test item, keeping a numeric value with precision and
 * the id of the owning item on top of the reference base.
 */
using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{

    public sealed class QmSequenceAnswer : QmReference
    {
        public readonly double? Numeric;
        public readonly double? Prec;
        public readonly Guid SequenceTestItemId;
        public QmSequenceAnswer(Guid id, int? num, string name, double? numeric, double? prec, Guid sequenceTestItemId,
            string userHasChanged, DateTime dateOfChange) : base(id, num, name, userHasChanged, dateOfChange)
        {
            Numeric = numeric;
            Prec = prec;
            SequenceTestItemId = sequenceTestItemId;
        }
    }
}
