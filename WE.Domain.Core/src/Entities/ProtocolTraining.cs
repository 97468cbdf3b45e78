/*
 * Records one trainer action inside a protocol theme, linked through ProtocolThemeId, with its
 * order, name, CurrentFine, OperationPenalty and an integer action type. The parameterless
 * constructor leaves every value at its default, while the other constructor sets all six fields
 * at once and nothing else.
 */
using System;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Действие тренажера в протоколе проверки знаний
    /// </summary>
    public sealed class ProtocolTraining : BaseEntity, INumbered, INamed
    {
        public Guid ProtocolThemeId { get; set; }

        public ProtocolTheme ProtocolTheme { get; set; }

        public int? Num { get; set; }

        public string Name { get; set; }

        public double CurrentFine { get; set; }

        public double OperationPenalty { get; set; }

        public int ActionType { get; set; }

        public ProtocolTraining()
        {
        }

        public ProtocolTraining(Guid protocolThemeId, int? num, string name, double currentFine, double operationPenalty, int actionType)
        {
            ProtocolThemeId = protocolThemeId;
            Num = num;
            Name = name;
            CurrentFine = currentFine;
            OperationPenalty = operationPenalty;
            ActionType = actionType;
        }
    }
}
