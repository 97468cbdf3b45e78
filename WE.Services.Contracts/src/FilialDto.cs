/*
 * Branch transfer object built through a chain of four constructors, each adding fields to the one
 * before. The first sets city, IP access text and the current flag; the second adds department,
 * post and user counts; the third adds FullNum; the fourth adds GlobalId. Each longer overload
 * calls the next shorter one first, so base fields are set before its additions. The counts are
 * read-only and stay 0 unless one of the three longer constructors is used.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts
{
    public class FilialDto : ReferenceBranchDto
    {
        public string GlobalId { get; set; }

        public string FullNum { get; set; }

        public string City { get; set; }

        public string IPAccessToTesting { get; set; }

        public bool IsCurrent { get; set; }

        public int UserCount { get; }

        public int DepartmentCount { get; }

        public int PostCount { get; }

        public FilialDto()
        {
        }

        public FilialDto(
            Guid id,
            int? num,
            string name,
            string city,
            Guid? filialId,
            string filialName,
            string iPAccessToTesting,
            bool isCurrent,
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
            // name, city, filialName and iPAccessToTesting are all strings in neighbouring
            // positions. A positional call that swaps them still compiles, so match arguments by
            // parameter name when adding callers.
            City = city;
            IPAccessToTesting = iPAccessToTesting;
            IsCurrent = isCurrent;
        }

        public FilialDto(
            Guid id,
            int? num,
            string name,
            string city,
            Guid? filialId,
            string filialName,
            string iPAccessToTesting,
            bool isCurrent,
            string userHasChanged,
            DateTime dateOfChange,
            int departmentCount,
            int postCount,
            int userCount) : this(
            id,
            num,
            name,
            city,
            filialId,
            filialName,
            iPAccessToTesting,
            isCurrent,
            userHasChanged,
            dateOfChange)
        {
            // The parameters arrive as departmentCount, postCount, userCount, and each goes to its
            // own property, so the order of these assignments has no effect.
            UserCount = userCount;
            DepartmentCount = departmentCount;
            PostCount = postCount;
        }

        public FilialDto(
            Guid id,
            int? num,
            string fullNum,
            string name,
            string city,
            Guid? filialId,
            string filialName,
            string iPAccessToTesting,
            bool isCurrent,
            string userHasChanged,
            DateTime dateOfChange,
            int departmentCount,
            int postCount,
            int userCount) : this(
            id,
            num,
            name,
            city,
            filialId,
            filialName,
            iPAccessToTesting,
            isCurrent,
            userHasChanged,
            dateOfChange,
            departmentCount,
            postCount,
            userCount)
        {
            // fullNum comes third, between num and name, which differs from the shorter overloads.
            FullNum = fullNum;
        }

        public FilialDto(
            Guid id,
            int? num, 
            string fullNum, 
            string name,
            string city, 
            Guid? filialId, 
            string filialName,
            string iPAccessToTesting, 
            bool isCurrent, 
            string globalId,
            string userHasChanged,
            DateTime dateOfChange,
            int departmentCount,
            int postCount,
            int userCount) : this(
            id,
            num,
            fullNum,
            name,
            city,
            filialId,
            filialName,
            iPAccessToTesting,
            isCurrent,
            userHasChanged,
            dateOfChange,
            departmentCount,
            postCount,
            userCount)
        {
            // globalId is inserted after isCurrent, so from that point on the argument positions
            // differ from the fullNum overload this one calls.
            GlobalId = globalId;
        }
    }
}
