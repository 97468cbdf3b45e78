/*
 * Post row for tables, with a read-only user count and a settable GlobalId. The GlobalId overload
 * calls the shorter one and assigns GlobalId afterwards.
 */
namespace WE.Services.Contracts
{
    /// <summary>
    /// Unlike most of the table rows in these files, this class is not sealed.
    /// </summary>
    public class PostTableDto : PostDto
    {
        public string GlobalId { get; set; }

        public int UserCount { get; }

        public PostTableDto()
        {
        }

        public PostTableDto(
            Guid id,
            int? num,
            string name,
            Guid? filialId,
            string filialName,
            string userHasChanged,
            int userCount,
            DateTime dateOfChange) : base(
            id,
            num,
            name,
            filialId,
            filialName,
            userHasChanged,
            dateOfChange)
        {
            // userCount comes before dateOfChange in these constructors, unlike the department and
            // branch rows, where the counts come last.
            UserCount = userCount;
        }

        public PostTableDto(
            Guid id,
            int? num,
            string name,
            Guid? filialId,
            string filialName,
            string globalId,
            string userHasChanged,
            int userCount,
            DateTime dateOfChange) :
            this(
                id,
                num,
                name,
                filialId,
                filialName,
                userHasChanged,
                userCount,
                dateOfChange)
        {
            GlobalId = globalId;
        }
    }
}
