/*
 * Describes one node of a user's course tree, with an optional rating and an optional intermediate
 * attestation score.
 */
using WE.Common.Models;

namespace WE.Services.Contracts;

public sealed class UserCourseTreeDto : JqgTreeModel
{
    public double? Rating { get; set; }
    public double? IntermediateAttestationBall { get; set; }
    public int ComponentType { get; set; }

    public UserCourseTreeDto() { }

    /// <summary>
    /// Chains to the six-argument constructor, which runs first and sets both scores to null; this
    /// body then replaces them with the given values.
    /// </summary>
    public UserCourseTreeDto(string id, string name, string parent, 
        int componentType, int level, bool isLeaf, double? rating, double? intermediateAttestationBall) : this(id, name, parent, componentType, level, isLeaf)
    {
        Rating = rating;
        IntermediateAttestationBall = intermediateAttestationBall;
    }

    public UserCourseTreeDto(string id, string name, string parent, 
        int componentType, int level, bool isLeaf)
    {
        Id = id;
        Name = name;
        Parent = parent;
        Rating = null;
        IntermediateAttestationBall = null;
        ComponentType = componentType;
        // Nodes with a negative component type start expanded; all others start collapsed.
        Expanded = componentType < 0;
        IsLeaf = isLeaf;
        Level = level;
    }
}
