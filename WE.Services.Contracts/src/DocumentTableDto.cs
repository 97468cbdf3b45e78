/*
 * Table-row form of DocumentDto that adds question and module counts and the Deb change date.
 * Everything else goes through the DocumentDto constructor, including its local-time conversion
 * and the flattening of departments.
 */
namespace WE.Services.Contracts;

public sealed class DocumentTableDto : DocumentDto
{
    public DocumentTableDto()
    {
    }

    public DocumentTableDto(Guid id, int? num, string name, bool @internal, Guid? sectionId, string sectionName, Guid? filialId, string filialName,
        DateTime? dateOfPublication, DateTime? validByDate, string approvedBy, string? note, int? questionsPlan, 
        DateTime? questionsOnUpdating, Guid? debId, string debName, int? debVersion, DateTime? dateChangeDeb,
        IReadOnlyList<NameDto> departments, DocumentFileDto? mainFile, int questCount, 
        int moduleCount, string userHasChanged, DateTime dateOfChange)
            : base(id, num, name, @internal, sectionId, sectionName, filialId, filialName, 
                  dateOfPublication, validByDate, approvedBy, note, questionsPlan, questionsOnUpdating,
                  debId, debName, debVersion, departments, mainFile, userHasChanged, dateOfChange)
    {
        QuestCount = questCount;
        ModuleCount = moduleCount;
        // Converted to local time like the base dates. The three added values are get-only and are
        // set only here.
        DateChangeDeb = dateChangeDeb?.ToLocalTime();
    }

    public int QuestCount { get; }

    public int ModuleCount { get; }

    public DateTime? DateChangeDeb { get; }
}
