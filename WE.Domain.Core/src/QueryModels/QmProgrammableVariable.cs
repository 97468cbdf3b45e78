/*
 * Variable of a programmable option: a name, a value and a description, all strings, plus a
 * ShowInTable flag; the id goes to the base.
 */
using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmProgrammableVariable : QmBase
    {
        public readonly string Name;

        public readonly string Value;

        public readonly string Description;

        public readonly bool ShowInTable;

        public QmProgrammableVariable(Guid id, string name, string value, 
            string description, bool showInTable) : base(id)
        {
            Name = name;
            Value = value;
            Description = description;
            ShowInTable = showInTable;
        }
    }
}
