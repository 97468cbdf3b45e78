/*
 * Represents a sequence-building task that owns its test items and options and can be linked to
 * modules. The constructor and Update both set the internal flag themselves and hand number, name,
 * filial and editor to the base class. Unlike Section, an update here therefore also passes a
 * filial on to the base class.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Задача на построение последовательности
    /// </summary>
    public sealed class SequenceTask : DataAreaEntity, IInternal
    {
        public bool Internal { get; set; }

        public ICollection<SequenceTestItem> TestItems { get; set; } = new List<SequenceTestItem>();

        public ICollection<SequenceOption> Options { get; set; } = new List<SequenceOption>();
        
        public ICollection<ModuleSequenceTask> Modules { get; set; } = new List<ModuleSequenceTask>();

        public SequenceTask()
        {
        }

        public SequenceTask(int? num, string name, bool isInternal, Guid? filialId, string userHasChanged)
            : base(num, name, filialId, userHasChanged)
        {
            Internal = isInternal;
        }

        public void Update(int? num, string name, bool isInternal, Guid? filialId, string userHasChanged)
        {
            Internal = isInternal;
            
            Update(num, name, filialId, userHasChanged);
        }
    }
}
