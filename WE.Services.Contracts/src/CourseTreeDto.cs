/*
 * Describes one node of a course tree built on JqgTreeModel, adding a component type and ownership
 * and internal flags.
 */
using WE.Common.Models;

namespace WE.Services.Contracts;

public sealed class CourseTreeDto : JqgTreeModel
{
    public int ComponentType { get; set; }
    public bool Owner { get; set; }
    public bool Internal { get; set; }

    public CourseTreeDto() { }

    public CourseTreeDto(string id, string name, bool @internal, string parent, 
        int componentType, bool owner, int level, bool isLeaf)
    {
        Id = id;
        Name = name;
        Parent = parent;
        ComponentType = componentType;
        // Nodes with a negative component type start expanded; all others start collapsed.
        Expanded = componentType < 0;
        IsLeaf = isLeaf;
        Level = level;
        Owner = owner;
        Internal = @internal;
    }
}
