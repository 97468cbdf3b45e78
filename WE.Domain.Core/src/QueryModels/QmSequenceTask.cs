/*
 * Read models for a sequence task: QmSequenceTask adds nothing to QmUnit and forwards all its
 * arguments, while QmSequenceTaskTable adds question, module and option counts.
 */
using WE.Domain.Core.QueryModels.Base;
using System;
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.QueryModels
{
    public class QmSequenceTask : QmUnit
    {
        public QmSequenceTask(Guid id, int? num, string name, bool @internal, Guid? filialId,
            string filialName, string userHasChanged, DateTime dateOfChange) :
            base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
        { }
    }

    public sealed class QmSequenceTaskTable : QmSequenceTask
    {
        public readonly int QuestCount;
        public readonly int ModuleCount;
        public readonly int OptionCount;
        /// <summary>
        /// Counts arrive as moduleCount, optionCount, questCount, an order unlike the field
        /// declarations; all three are ints, so passing them in a different order still compiles.
        /// </summary>
        public QmSequenceTaskTable(Guid id, int? num, string name, bool @internal, Guid? filialId, string filialName,
            string userHasChanged, DateTime dateOfChange, int moduleCount, int optionCount, int questCount) :
            base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange) 
        {
            ModuleCount = moduleCount;
            OptionCount = optionCount;
            QuestCount = questCount;
        }
    }

}
