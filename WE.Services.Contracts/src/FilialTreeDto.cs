/*
 * Turns branch data into a tree-grid node. Ids become strings, a null parent leaves Parent null,
 * and only level 0 nodes start expanded. The second constructor builds the node first and then
 * adds GlobalId.
 */
using WE.Common.Models;

namespace WE.Services.Contracts
{
    public sealed class FilialTreeDto : JqgTreeModel
    {
        public string GlobalId { get; set; }

        public string FullNum { get; set; }

        public bool Current { get; }

        public int UserCount { get; }

        public int DepartmentCount { get; }

        public int PostCount { get; }

        public FilialTreeDto()
        {
        }

        public FilialTreeDto(
            Guid id,
            string fullNum,
            string name,
            Guid? parent,
            bool current,
            int userCount,
            int departCount,
            int postCount,
            int level)
        {
            Id = id.ToString();
            FullNum = fullNum;
            Name = name;
            // A null parent leaves Parent null instead of turning into a string.
            Parent = parent?.ToString();
            Current = current;
            // For example, level 0 gives Expanded true, while level 1 or any deeper level gives
            // false.
            Expanded = level == 0;
            Level = level;
            UserCount = userCount;
            // The parameter is named departCount here, but it fills DepartmentCount.
            DepartmentCount = departCount;
            PostCount = postCount;
        }

        public FilialTreeDto(
            Guid id,
            string fullNum,
            string name,
            Guid? parent,
            bool current,
            int userCount,
            int departCount,
            int postCount,
            int level,
            string globalId) :
            this(
                id,
                fullNum,
                name,
                parent,
                current,
                userCount,
                departCount,
                postCount,
                level)
        {
            GlobalId = globalId;
        }
    }
}
