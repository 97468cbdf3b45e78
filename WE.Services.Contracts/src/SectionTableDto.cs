/*
 * Table-row form of SectionDto with document and question counts and an optional full number,
 * implementing IHierarchy. The constructor taking fullNum delegates to the one without it and then
 * sets FullNum, so both share the base setup.
 */
namespace WE.Services.Contracts;

public sealed class SectionTableDto : SectionDto, IHierarchy
{
    public SectionTableDto()
    {
    }

    public SectionTableDto(Guid id, int? num, string name, Guid? parentId, string parentName, bool @internal,
        Guid? filialId, string filialName, string? userHasChanged, DateTime dateOfChange, string fullNum, int docCount,
        int questCount)
        : this(id, num, name, parentId, parentName, @internal, filialId, filialName, userHasChanged, dateOfChange,
            docCount, questCount)
    {
        FullNum = fullNum;
    }

    /// <summary>
    /// Leaves FullNum null. DocCount and QuestCount are get-only and fixed here.
    /// </summary>
    public SectionTableDto(Guid id, int? num, string name, Guid? parentId, string parentName, bool @internal,
        Guid? filialId, string filialName, string? userHasChanged, DateTime dateOfChange, int docCount, int questCount)
        : base(id, num, name, parentId, parentName, @internal, filialId, filialName, userHasChanged, dateOfChange)
    {
        DocCount = docCount;
        QuestCount = questCount;
    }

    public string? FullNum { get; set; }

    public int DocCount { get; }

    public int QuestCount { get; }
}
