/*
 * Describes a section that may sit under a parent section. It adds the parent id and name and an
 * internal flag, while id, number, name, filial and change stamp go to ReferenceBranchDto.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts
{
    public class SectionDto
        : ReferenceBranchDto
    {
        public SectionDto()
        {
        }

        public SectionDto(Guid id, int? num, string name, Guid? parentId, string? parentName, bool @internal, Guid? filialId,
            string filialName, string? userHasChanged, DateTime dateOfChange)
            : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
        {
            ParentId = parentId;
            ParentName = parentName;
            Internal = @internal;
        }

        public Guid? ParentId { get; set; }
        
        public string? ParentName { get; set; }

        public bool Internal { get; set; }
    }
}
