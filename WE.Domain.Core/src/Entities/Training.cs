/*
 * Represents a device trainer that owns its options and schema elements and can be linked to
 * modules. The constructor and Update both set the internal flag and pass number, name, filial and
 * editor to the base class. The collections start empty, so items can be added to a newly built
 * trainer.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Тренажер устройства
    /// </summary>
    public sealed class Training : DataAreaEntity, IInternal
    {
        public bool Internal { get; set; }

        public ICollection<ModuleTraining> Modules { get; set; } = new List<ModuleTraining>();

        public ICollection<TrainingOption> Options { get; set; } = new List<TrainingOption>();

        public ICollection<TrainingSchema> Schemas { get; set; } = new List<TrainingSchema>();

        public Training()
        {
        }

        public Training(int? num, string name, bool isInternal, Guid? filialId, string userHasChanged)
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
