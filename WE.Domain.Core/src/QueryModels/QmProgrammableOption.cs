/*
 * Option of a programmable task, built on QmChanged so it carries change-audit data along with its
 * id. It stores the owning task's id and name, a file extension and an allowable penalty.
 * QmProgrammableOptionTable adds a variable count and otherwise forwards every argument unchanged.
 */
using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmProgrammableOption: QmChanged
    {
        public readonly int? Num;

        /// <summary>
        /// Stored exactly as given; no range is checked here.
        /// </summary>
        public readonly double AllowablePenalty;

        public readonly Guid ProgrammableTaskId;
        public readonly string ProgrammableTaskName;
        public readonly string Extension;

        public QmProgrammableOption(Guid id, int? num, double allowablePenalty, Guid programmableTaskId,
            string programmableTaskName, string extension, string userHasChanged, DateTime dateOfChange) 
            : base(id, userHasChanged, dateOfChange)
        {
            Num = num;
            AllowablePenalty = allowablePenalty;
            ProgrammableTaskId = programmableTaskId;
            ProgrammableTaskName = programmableTaskName;
            Extension = extension;
        }
    }

    public sealed class QmProgrammableOptionTable : QmProgrammableOption
    {
        public readonly int VariableCount;

        /// <summary>
        /// variableCount is the last parameter, after the audit arguments.
        /// </summary>
        public QmProgrammableOptionTable(Guid id, int? num, double allowablePenalty, Guid programmableTaskId, 
            string programmableTaskName, string extension, string userHasChanged, DateTime dateOfChange, int variableCount) 
            : base(id, num, allowablePenalty, programmableTaskId, programmableTaskName, extension, userHasChanged, dateOfChange)
        {
            VariableCount = variableCount;
        }
    }
}
