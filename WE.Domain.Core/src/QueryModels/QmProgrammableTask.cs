/*
 * Programmable task models over QmUnit. The plain model forwards all fields to the base. The
 * extended model adds the algorithm text, and the table model adds module and option counts. The
 * extended and table models derive separately from the plain one, so no single class shown carries
 * both the algorithm and the counts.
 */
using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmProgrammableTask : QmUnit
    {
        public QmProgrammableTask(Guid id, int? num, string name, bool @internal, Guid? filialId, string filialName, 
            string userHasChanged, DateTime dateOfChange) 
            : base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
        {
        }
    }
    
    public class QmProgrammableTaskExtended : QmProgrammableTask
    {
        public readonly string Algorithm;

        public QmProgrammableTaskExtended(Guid id, int? num, string name, bool @internal, Guid? filialId,
            string filialName, string userHasChanged, DateTime dateOfChange, string algorithm)
            : base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
        {
            Algorithm = algorithm;
        }
    }
    
    public sealed class QmProgrammableTaskTable : QmProgrammableTask
    {
        public readonly int ModuleCount;

        public readonly int OptionCount;

        /// <summary>
        /// moduleCount and optionCount follow the audit arguments in the parameter list.
        /// </summary>
        public QmProgrammableTaskTable(Guid id, int? num, string name, bool @internal, Guid? filialId, string filialName, 
            string userHasChanged, DateTime dateOfChange, int moduleCount, int optionCount)
            : base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
        {
            ModuleCount = moduleCount;
            OptionCount = optionCount;
        }
    }
}
