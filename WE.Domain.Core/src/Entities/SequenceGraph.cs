/*
 * Describes one scenario link of a sequence-building option: for a given option and answer it
 * holds an operand, an optional next test item, a Ball value and a message. The full constructor
 * sets all of these. The short constructor sets only option, answer and operand, leaving no next
 * item, Ball at 0 and Message null until Update fills them in.
 */
using System;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Сценарии к вариантам задачи построения последовательности
    /// </summary>
    public sealed class SequenceGraph : ChangedByEntity
    {
        public Guid SequenceOptionId { get; set; }

        public SequenceOption SequenceOption { get; set; }

        public Guid SequenceAnswerId { get; set; }

        public SequenceAnswer SequenceAnswer { get; set; }

        public Guid? NextTestItemId { get; set; }

        public SequenceTestItem SequenceTestItem { get; set; }

        public double Ball { get; set; }

        public string Message { get; set; }

        public OperandType Operand { get; set; }

        public SequenceGraph()
        {
        }

        public SequenceGraph(Guid sequenceOptionId, Guid sequenceAnswerId, Guid? nextTestItemId, OperandType operand, double ball, string message, string userHasChanged)
            : base(userHasChanged)
        {
            SequenceOptionId = sequenceOptionId;
            SequenceAnswerId = sequenceAnswerId;
            NextTestItemId = nextTestItemId;
            Operand = operand;
            Ball = ball;
            Message = message;
        }

        public SequenceGraph(Guid sequenceOptionId, Guid sequenceAnswerId, OperandType operand, string userHasChanged)
            : base(userHasChanged)
        {
            SequenceOptionId = sequenceOptionId;
            SequenceAnswerId = sequenceAnswerId;
            Operand = operand;
        }

        /// <summary>
        /// Operand, option and answer are not parameters here, so Update keeps the values set at
        /// construction.
        /// </summary>
        public void Update(Guid? nextTestItemId, double ball, string message, string userHasChanged)
        {
            NextTestItemId = nextTestItemId;
            Ball = ball;
            Message = message;

            Update(userHasChanged);
        }
    }
}
