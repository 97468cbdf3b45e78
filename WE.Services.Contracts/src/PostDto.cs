/*
 * Post transfer object that adds no fields; its constructor hands the id, number, name, branch and
 * change stamp to ReferenceBranchDto unchanged.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts
{
    public class PostDto : ReferenceBranchDto
    {
        public PostDto()
        {
        }

        public PostDto(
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
