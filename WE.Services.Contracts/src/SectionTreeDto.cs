/*
 * A section node for JqgTreeModel, with its ids kept as strings.
 */
using WE.Common.Models;

namespace WE.Services.Contracts;

public sealed class SectionTreeDto : JqgTreeModel
{
    public SectionTreeDto()
    {
    }

    /// <summary>
    /// The Guid overloads convert id with ToString and delegate to the string constructor.
    /// </summary>
    public SectionTreeDto(Guid id, string? fullNum, string name, Guid? parent, bool @internal, int docCount, int questCount)
        : this(id.ToString(), fullNum, name, parent, @internal, docCount, questCount)
    {
    }

    /// <summary>
    /// Level is set after the delegated constructor has filled the rest.
    /// </summary>
    public SectionTreeDto(Guid id, string? fullNum, string name, Guid? parent, bool @internal, int docCount, int questCount, int lvl)
        : this(id.ToString(), fullNum, name, parent, @internal, docCount, questCount) =>
        Level = lvl;

    public SectionTreeDto(string id, string? fullNum, string name, Guid? parent, bool @internal, int docCount, int questCount)
    {
        Id = id;
        FullNum = fullNum;
        Name = name;
        // A parent Guid becomes the same default text form as the Guid ids, so Parent can match
        // another node's Id; no parent gives null.
        Parent = parent.HasValue ? parent.ToString() : null;
        Internal = @internal;
        DocCount = docCount;
        QuestCount = questCount;
    }

    public string? FullNum { get; set; }

    public int DocCount { get; set; }

    public int QuestCount { get; set; }

    public bool Internal { get; set; }
}
