/*
 * Protocol read models for a sequence task. An item holds its number, name, type and answer list.
 * Each answer carries its value, score, operand, numeric target and the id of the item it leads
 * to. QmProtocolSequenceUserAnswer holds just the value, score and next item id.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmProtocolSequenceAnswer : QmBase
    {
        public readonly string Name;
        public readonly int? Num;
        public readonly double? Answer;
        public readonly double Ball;
        public readonly OperandType Operand;
        public readonly double? Numeric;
        public readonly Guid? NextTestItemId;
        public QmProtocolSequenceAnswer(Guid id, int? num, string name, double? answer, double ball,
            OperandType operand, double? numeric, Guid? nextTestItemId) : base(id)
        {
            Name = name;
            Num = num;
            Answer = answer;
            Ball = ball;
            Operand = operand;
            Numeric = numeric;
            NextTestItemId = nextTestItemId;
        }
    }

    public sealed class QmProtocolSequenceItem : QmBase
    {
        public readonly string Name;
        public readonly int? Num;
        public readonly SequenceTestItemType TestItemType;
        /// <summary>
        /// Stored as the list passed in, with no copy or ordering applied.
        /// </summary>
        public readonly IReadOnlyList<QmProtocolSequenceAnswer> Answers;
        public QmProtocolSequenceItem(Guid id, int? num, string name, SequenceTestItemType testItemType,
            IReadOnlyList<QmProtocolSequenceAnswer> answers) : base(id)
        {
            Name = name;
            Num = num;
            TestItemType = testItemType;
            Answers = answers;
        }
    }

    /// <summary>
    /// Does not derive from QmBase and so carries no Id, unlike the other two types here.
    /// </summary>
    public sealed class QmProtocolSequenceUserAnswer
    {
        public readonly double? Answer;
        public readonly double Ball;
        public readonly Guid? NextTestItemId;
        public QmProtocolSequenceUserAnswer(double? answer, double ball, Guid? nextTestItemId)
        {
            Answer = answer;
            Ball = ball;
            NextTestItemId = nextTestItemId;
        }
    }
}
