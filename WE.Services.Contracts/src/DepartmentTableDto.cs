/*
 * Department row for tables, with read-only curator and user counts and a settable GlobalId. The
 * second constructor calls the first and only then assigns GlobalId, so both paths fill the counts
 * the same way.
 */
namespace WE.Services.Contracts
{
    public sealed class DepartmentTableDto : DepartmentDto
    {
        public string GlobalId { get; set; }

        public int CuratorCount { get; }

        public int UserCount { get; }

        public DepartmentTableDto()
        {
        }

        public DepartmentTableDto(
            Guid id,
            int? num,
            string name,
            Guid? filialId,
            string filialName,
            string userHasChanged,
            DateTime dateOfChange,
            int curatorCount,
            int userCount) : base(
            id,
            num,
            name,
            filialId,
            filialName,
            userHasChanged,
            dateOfChange)
        {
            // The counts have no setter, so an instance made with the empty constructor keeps both
            // at 0.
            CuratorCount = curatorCount;
            UserCount = userCount;
        }

        public DepartmentTableDto(
            Guid id,
            int? num,
            string name,
            Guid? filialId,
            string filialName,
            string globalId,
            string userHasChanged,
            DateTime dateOfChange,
            int curatorCount,
            int userCount) : this(
            id,
            num,
            name,
            filialId,
            filialName,
            userHasChanged,
            dateOfChange,
            curatorCount,
            userCount)
        {
            // In this overload globalId sits between filialName and userHasChanged. Both
            // neighbours are strings, so swapped positional arguments still compile.
            GlobalId = globalId;
        }
    }
}
