/*
 * Module row for tables: every module field goes to ModuleDto, and two read-only counts are stored
 * here.
 */
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts
{
    public sealed class ModuleTableDto : ModuleDto
    {
        public int CourseCount { get; }

        public int ComponentCount { get; }

        public ModuleTableDto()
        {
        }

        public ModuleTableDto(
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
            DateTime dateOfChange,
            int componentCount,
            int courseCount) : base(
            id,
            num,
            name,
            @internal,
            includeInControlAll,
            showProtocol,
            saveMaximumRating,
            intermediateAttestation,
            componentType,
            publisherName,
            publisherId,
            filialId,
            filialName,
            userHasChanged,
            dateOfChange)
        {
            // The parameters come as componentCount then courseCount, both ints, so swapped
            // positional arguments compile without error; match them by name. Both counts stay 0
            // when the empty constructor is used.
            CourseCount = courseCount;
            ComponentCount = componentCount;
        }
    }
}
