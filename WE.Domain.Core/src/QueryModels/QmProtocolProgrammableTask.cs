/*
 * Read models for a protocol entry of a programmable task: the base keeps action type, number,
 * current fine and name, and QmProtocolTraining adds an operation penalty.
 */
using System;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmProtocolProgrammableTask : QmBase
    {
        /// <summary>
        /// Held as a plain int rather than an enum type; the constructor copies whatever value it
        /// receives without a range check.
        /// </summary>
        public readonly int ActionType;
        public readonly int? Num;
        public readonly double CurrentFine;
        public readonly string Name;
        public QmProtocolProgrammableTask(Guid id, int actionType, int? num, double currentFine, string name) : 
            base(id)
        {
            ActionType = actionType;
            Num = num;
            CurrentFine = currentFine;
            Name = name;
        }
    }

    public class QmProtocolTraining : QmProtocolProgrammableTask
    {
        public readonly double OperationPenalty;
        public QmProtocolTraining(Guid id, int actionType, int? num, double currentFine, string name, 
            double operationPenalty) : base(id, actionType, num, currentFine, name)
        {
            OperationPenalty = operationPenalty;
        }
    }
}
