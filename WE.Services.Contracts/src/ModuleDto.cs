/*
 * Module transfer object that holds control flags, the component type and the publisher on top of
 * branch reference data. The full constructor copies its arguments and derives ComponentName from
 * the component type once.
 */
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts
{
    public class ModuleDto : ReferenceBranchDto
    {
        public bool IncludeInControlAll { get; set; }

        public bool ShowProtocol { get; set; }

        public bool Internal { get; set; }

        public bool SaveMaximumRating { get; set; }

        public bool IntermediateAttestation { get; set; }

        public ComponentType ComponentType { get; set; }

        public string ComponentName { get; }

        public Guid? PublisherId { get; set; }

        /// <summary>
        /// PublisherName is read-only but PublisherId has a setter, so an id changed later is not
        /// matched by a new name.
        /// </summary>
        public string PublisherName { get; }

        public ModuleDto()
        {
        }

        public ModuleDto(
            Guid id,
            int? num,
            string name,
            bool @internal,
            bool includeInControlAll,
            bool showProtocol,
            bool saveMaximumRating,
            bool intermediateAttestation,
            ComponentType componentType,
            string publisherName,
            Guid? publisherId,
            Guid? filialId,
            string filialName,
            string userHasChanged,
            DateTime dateOfChange) : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
        {
            SaveMaximumRating = saveMaximumRating;
            Internal = @internal;
            IncludeInControlAll = includeInControlAll;
            ShowProtocol = showProtocol;
            ComponentType = componentType;
            PublisherName = publisherName;
            PublisherId = publisherId;
            IntermediateAttestation = intermediateAttestation;

            // ComponentName is computed only here, from the constructor argument. It has no
            // setter, so changing ComponentType afterwards keeps the old name, and the empty
            // constructor leaves it null.
            ComponentName = componentType.Description();
        }
    }
}
