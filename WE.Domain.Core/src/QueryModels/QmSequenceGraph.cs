/*
 * Read model for an answer in a sequence graph: numeric value, precision, operand and score, a
 * message, and a link to the next test item given both by id and by number.
 */
using System;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{

    public sealed class QmSequenceGraph : QmReference
    {
        public readonly double? Numeric;
        public readonly double? Prec;
        public readonly double Ball;
        public readonly string Message;

        /// <summary>
        /// The id and number of the next item are stored separately; the constructor does not check
        /// that they refer to the same item.
        /// </summary>
        public readonly Guid? NextTestItemId;
        public readonly int? NextTestItemNum;

        public readonly OperandType Operand;
        public QmSequenceGraph(Guid id, int? num, string name, double? numeric, double? prec, double ball,
            string message, Guid? nextTestItemId, int? nextTestItemNum, OperandType operand,
            string userHasChanged, DateTime dateOfChange)
            : base(id, num, name, userHasChanged, dateOfChange)
        {
            Numeric = numeric;
            Prec = prec;
            Ball = ball;
            Message = message;
            NextTestItemId = nextTestItemId;
            NextTestItemNum = nextTestItemNum;
            Operand = operand;
        }
    }
}
