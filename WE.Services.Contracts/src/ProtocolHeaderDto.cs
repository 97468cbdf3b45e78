/*
 * Header data for one protocol. The base constructor turns the raw mark and thresholds into
 * display text. This constructor then converts the dates to local time, joins the theme names,
 * names the control type and reduces the test time by the time left.
 */
using WE.Common.Extensions;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts
{
    public class ProtocolHeaderDto : ProtocolMarkDto
    {
        public DateTime DateTesting { get; }

        public DateTime DateNextTesting { get; }

        public string Name { get; }

        public string PostName { get; }

        public string DepartmentName { get; }

        public string FilialName { get; }

        public string ProgramName { get; }

        public string Themes { get; }

        public ControlType ControlType { get; }

        public string ControlTypeName { get; }

        public int TestTime { get; }

        public bool ShowProtocol { get; }

        public string CourseLocation { get; }

        public ProtocolHeaderDto()
        {
        }

        public ProtocolHeaderDto(
            Guid id,
            DateTime dateTesting,
            DateTime dateNextTesting,
            string name,
            string postName,
            string departmentName,
            string filialName,
            string programName,
            List<string> themeNames,
            ControlType controlType,
            EvaluationSystem evaluationType,
            AssessmentType assessmentType,
            double? mark,
            double? excellent,
            double? good,
            double? satisfactorily,
            int testTime,
            int leftTime,
            bool showProtocol,
            string courseLocation) : base(id, evaluationType, assessmentType, mark, excellent, good, satisfactorily)
        {
            // ToLocalTime treats Utc or Unspecified values as UTC and shifts them; a value already
            // marked Local is kept as it is.
            DateTesting = dateTesting.ToLocalTime();
            DateNextTesting = dateNextTesting.ToLocalTime();
            Name = name;
            PostName = postName;
            DepartmentName = departmentName;
            FilialName = filialName;
            ProgramName = programName;
            // For example, ["Safety", "Tools"] gives "Safety; Tools". An empty list gives an empty
            // string, and a null list makes Join throw.
            Themes = string.Join("; ", themeNames);
            ControlType = controlType;
            ControlTypeName = controlType.Description();
            // Division binds before subtraction and is integer division. For example, testTime 30
            // and leftTime 150 give 30 - 2 = 28, and the remainder of 30 is dropped.
            TestTime = testTime - leftTime / 60;
            ShowProtocol = showProtocol;
            CourseLocation = courseLocation;
        }
    }
}
