/*
 * Header of a printable detailed protocol: the mark fields go to ProtocolMarkDto, the rest are
 * stored once, and Themes is filled afterwards with the control blocks.
 */
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

/// <summary>
/// Подробный протокол контроля для печати: заголовок, оценка и блоки контроля
/// </summary>
public sealed class ProtocolDetailedDto : ProtocolMarkDto
{
    public string Name { get; }

    public DateTime DateTesting { get; }

    public string FilialName { get; }

    public string DepartmentName { get; }

    public string PostName { get; }

    public ControlType ControlType { get; }

    public int TestTime { get; }

    public string CourseLocation { get; }

    public string ProgramName { get; }

    public string Commission { get; }

    public List<ThemeDetailedDto> Themes { get; } = new();

    public ProtocolDetailedDto(Guid id, string name, DateTime dateTesting, string filialName, string departmentName,
        string postName, ControlType controlType, EvaluationSystem evaluationType, AssessmentType assessmentType,
        double? mark, double? excellent, double? good, double? satisfactorily, int testTime, int leftTime,
        string courseLocation, string programName, string commission)
        : base(id, evaluationType, assessmentType, mark, excellent, good, satisfactorily)
    {
        Name = name;
        // ToLocalTime treats a DateTime of Unspecified kind as UTC and leaves one already of Local
        // kind unchanged, so the stored date always has Local kind.
        DateTesting = dateTesting.ToLocalTime();
        FilialName = filialName;
        DepartmentName = departmentName;
        PostName = postName;
        ControlType = controlType;
        // As in ProtocolHeaderDto: testTime in minutes, leftTime in seconds, so this is the time spent.
        TestTime = testTime - leftTime / 60;
        CourseLocation = courseLocation;
        ProgramName = programName;
        Commission = commission;
    }
}
