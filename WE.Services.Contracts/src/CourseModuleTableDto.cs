/*
 * Adds table counters to a course module. ComponentCount has no setter, so only the full
 * constructor can fill it. This file never sets ItemCount or ItemInIestCount, so they stay 0
 * unless assigned after construction.
 */
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts
{
    public sealed class CourseModuleTableDto : CourseModuleDto
    {
        public int ComponentCount { get; }

        public int ItemCount { get; set; }

        public int ItemInIestCount { get; set; }

        public CourseModuleTableDto()
        {
        }

        public CourseModuleTableDto(
            Guid id,
            int? numInCourse,
            int? num,
            string name,
            bool @internal,
            bool includeInControlAll, 
            bool showProtocol,
            bool saveMaximumRating, 
            bool intermediateAttestation,
            ComponentType componentType,
            bool owner,
            string publisherName,
            Guid? publisherId,
            Guid? filialId,
            string filialName,
            string userHasChanged,
            DateTime dateOfChange,
            int componentCount) : base(
            id,
            numInCourse,
            num,
            name,
            @internal,
            includeInControlAll,
            showProtocol, 
            saveMaximumRating,
            intermediateAttestation,
            componentType,
            owner,
            publisherName,
            publisherId,
            filialId,
            filialName,
            userHasChanged,
            dateOfChange)
        {
            // componentCount is the last parameter and the only one not passed to the base. Every
            // argument before it goes to CourseModuleDto unchanged.
            ComponentCount = componentCount;
        }
    }
}
