/*
 * Testing data for one user, extending CourseTestingDataDto with user, filial, department and post
 * details. The constructor fills defaults for a user with no program. SetProgramData, called
 * afterwards, switches to a program's place, regulation, timing flag, next date and control
 * methods.
 */
using WE.Common.Extensions;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

public sealed class TestingDataDto : CourseTestingDataDto
{
    public TestingDataDto()
    {
    }

    public TestingDataDto(Guid? userId, string login, string fio, Guid? filialId, string filialName, Guid? departmentId, string departmentName, Guid? postId, string postName)
    {
        UserId = userId;
        Login = login;
        Fio = fio;
        FilialId = filialId;
        FilialName = filialName;
        // The testing place starts as the user's own filial until SetProgramData replaces it.
        TestingPlaceId = filialId;
        TestingPlaceName = filialName;
        DepartmentId = departmentId;
        DepartmentName = departmentName;
        PostId = postId;
        PostName = postName;
        // ControlMethodValues is derived from the same value as ControlMethod so the two agree,
        // and both dates start at the current local time.
        ControlMethod = ControlComponents.TestTask;
        ControlMethodValues = ControlComponents.TestTask.GetArrayValues();
        ControlType = ControlType.Introductory;
        DateTesting = DateNextTesting = DateTime.Now;
    }

    public Guid? UserId { get; set; }

    public string Fio { get; set; }

    public string Login { get; set; }

    public Guid? FilialId { get; set; }

    public string FilialName { get; set; }

    public Guid? DepartmentId { get; set; }

    public string DepartmentName { get; set; }

    public Guid? PostId { get; set; }

    public string PostName { get; set; }

    public ControlType ControlType { get; set; }

    public DateTime DateTesting { get; set; }

    public void SetProgramData(Guid? programId, string programName, Guid? testingRegulationId, string testingRegulationName,
        bool hideRemainingTime, int nextTesting, Guid? testingPlaceId, string testingPlaceName, ControlComponents controlMethods)
    {
        TestingPlaceId = testingPlaceId;
        TestingPlaceName = testingPlaceName;
        ProgramId = programId;
        ProgramName = programName;
        TestingRegulationId = testingRegulationId;
        TestingRegulationName = testingRegulationName;
        HideRemainingTime = hideRemainingTime;
        // Set to one day short of nextTesting years from now: 1 gives a year less a day, and 0
        // gives yesterday.
        DateNextTesting = DateTime.Now.AddYears(nextTesting).AddDays(-1);
        ControlMethod = controlMethods;
        ControlMethodValues = controlMethods.GetArrayValues();
    }
}
