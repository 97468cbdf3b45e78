/*
 * Extends the module transfer object with NumInCourse and Owner. The full constructor takes those
 * two values out of its argument list and passes every other argument to the ModuleDto constructor
 * in that constructor's order. The empty constructor leaves NumInCourse null and Owner false.
 */
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts
{
    public class CourseModuleDto : ModuleDto
    {
        public int? NumInCourse { get; set; }

        public bool Owner { get; set; }

        public CourseModuleDto()
        {
        }

        public CourseModuleDto(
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
            DateTime dateOfChange) : base(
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
            // These two values are set after the base constructor has run, and they are the only
            // state this type adds on top of ModuleDto.
            NumInCourse = numInCourse;
            Owner = owner;
        }
    }
}
