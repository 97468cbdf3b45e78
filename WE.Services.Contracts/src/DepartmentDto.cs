/*
 * Department transfer object that adds nothing to ReferenceBranchDto; its constructor passes the
 * id, number, name, branch fields and change stamp straight to the base.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts
{
    public class DepartmentDto : ReferenceBranchDto
    {
        public DepartmentDto()
        {
        }

        public DepartmentDto(
            Guid id,
            int? num,
            string name,
            Guid? filialId,
            string filialName,
            string userHasChanged,
            DateTime dateOfChange) : base(
            id,
            num,
            name,
            filialId,
            filialName,
            userHasChanged,
            dateOfChange)
        {
        }
    }
}
