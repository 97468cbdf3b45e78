/*
 * Groups a section, with its parent id, and its documents for IHierarchy use. The nested
 * DocumentDto holds only number, name and question count, and inside this class it hides the outer
 * DocumentDto.
 */
namespace WE.Services.Contracts;

public sealed class SectionWithDocumentsDto : IHierarchy
{
    public  Guid Id { get; set; }

    public string? FullNum { get; set; }

    public int? Num { get; set; }

    public string Name { get; set; }

    public Guid? ParentId { get; set; }

    public SectionWithDocumentsDto(Guid id, int? num, string name, Guid? parentId, IReadOnlyList<DocumentDto> documents)
    {
        Id = id;
        Num = num;
        Name = name;
        ParentId = parentId;
        Documents = documents;
    }

    /// <summary>
    /// Both counts are recomputed from Documents on every read, and an empty list gives 0 for each.
    /// </summary>
    public int DocCount => Documents.Count;

    public int QuestCount => Documents.Sum(x => x.QuestCount);

    public IReadOnlyList<DocumentDto> Documents { get; set; } = new List<DocumentDto>();

    public sealed class DocumentDto
    {
        public DocumentDto(int? num, string name, int questCount)
        {
            Num = num;
            Name = name;
            QuestCount = questCount;
        }

        public int? Num { get; set; }

        public string Name { get; set; }

        public int QuestCount { get; set; }
    }
}
