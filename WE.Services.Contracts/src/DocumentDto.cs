/*
 * Describes a document with its section, filial, publication and validity dates, approval, Deb id,
 * name and version, departments and main file. The full constructor converts every date it
 * receives to local time, flattens the department list into ids plus one name string, and hands
 * the common unit fields to UnitDto. IsValid is derived from ValidByDate on each read.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts
{
    public class DocumentDto
        : UnitDto
    {
        public DocumentDto()
        {
        }

        public DocumentDto(Guid id, int? num, string name, bool @internal, Guid? sectionId, string? sectionName, Guid? filialId, string? filialName,
            DateTime? dateOfPublication, DateTime? validByDate, string? approvedBy, string? note, 
            int? questionsPlan, DateTime? questionsOnUpdating, Guid? debId, string? debName, int? debVersion, IReadOnlyList<NameDto> departments,
            DocumentFileDto? mainFile, string userHasChanged, DateTime dateOfChange)
                : base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
        {
            SectionId = sectionId;
            SectionName = sectionName;
            // Dates are converted with ToLocalTime here, so ValidByDate is later compared with
            // DateTime.Now in the same local terms.
            DateOfPublication = dateOfPublication?.ToLocalTime();
            ValidByDate = validByDate?.ToLocalTime();
            ApprovedBy = approvedBy;
            Note = note;
            // A missing plan is stored as 0, because ?? default falls back to the int default.
            QuestionsPlan = questionsPlan ?? default;
            QuestionsOnUpdating = questionsOnUpdating?.ToLocalTime();

            // departments must not be null. Names are joined with a trailing comma, so A and B
            // give "A,B,", and an empty list leaves DepartmentNames null.
            foreach (var department in departments)
            {
                DepartmentIds.Add(department.Id);
                DepartmentNames += department.Name + ",";
            }

            DebId = debId;
            DebName = debName;
            DebVersion = debVersion;
            MainFile = mainFile;
        }

        public Guid? SectionId { get; set; }

        public string? SectionName { get; set; }

        public DateTime? DateOfPublication { get; set; }

        public DateTime? ValidByDate { get; set; }

        public bool IsValid
        {
            get
            {
                // A document with no validity date counts as valid.
                if (ValidByDate.HasValue)
                {
                    if(ValidByDate.Value < DateTime.Now)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public string? ApprovedBy { get; set; }

        public string? Note { get; set; }

        public int? QuestionsPlan { get; set; }

        public DateTime? QuestionsOnUpdating { get; set; }

        public Guid? DebId { get; set; }

        public string? DebName { get; set; }

        public int? DebVersion { get; set; }

        public List<Guid> DepartmentIds { get; set; } = [];

        public string? DepartmentNames { get; }

        public DocumentFileDto? MainFile { get; set; }
    }
}
