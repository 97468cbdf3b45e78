/*
 * Protocol row for tables. The base builds Mark from the raw mark; this constructor then converts
 * the dates, names the control type and method, reduces the test time by the time left, and
 * decides whether the row may be exported. For legacy rows, which are those with a non-empty file
 * extension, the computed Mark is replaced by the raw number as text before that decision is made.
 */
using System;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts
{
    public sealed class ProtocolTableDto : ProtocolMarkDto
    {
        public string Name { get; }

        public DateTime DateTesting { get; }

        public DateTime DateNextTesting { get; }

        public string PostName { get; }

        public string DepartmentName { get; }

        public string FilialName { get; }

        public string ProgramName { get; }

        public string ControlTypeName { get; }

        public string ControlMethodsName { get; }

        public int TestTime { get; }

        public bool IsLegacy { get; }

        /// <summary>
        /// Has a setter, so the value chosen in the constructor can be overridden later.
        /// </summary>
        public bool AllowExportToRsp { get; set; }

        public ProtocolTableDto(
            Guid id,
            DateTime dateTesting,
            DateTime dateNextTesting,
            string name,
            string postName,
            string departmentName,
            string filialName,
            string programName,
            ControlType controlType,
            ControlComponents controlMethod,
            EvaluationSystem evaluationType,
            AssessmentType assessmentType,
            RspControlType rspControlType,
            double? mark,
            double? excellent,
            double? good,
            double? satisfactorily,
            int testTime,
            int leftTime,
            string legacyFileExtension) : base(id, evaluationType, assessmentType, mark, excellent, good, satisfactorily)
        {
            DateTesting = dateTesting.ToLocalTime();
            DateNextTesting = dateNextTesting.ToLocalTime();
            Name = name;
            PostName = postName;
            DepartmentName = departmentName;
            FilialName = filialName;
            ProgramName = programName;
            ControlTypeName = controlType.Description();
            ControlMethodsName = controlMethod.Description();
            // Integer division again: testTime 45 and leftTime 90 give 45 - 1 = 44.
            TestTime = testTime - leftTime / 60;
            IsLegacy = !string.IsNullOrEmpty(legacyFileExtension);
            if (IsLegacy)
            {
                // On a legacy row a null mark leaves Mark null, even though the base had put the
                // status string into it.
                Mark = mark?.ToString();
            }
            // Must run after the legacy override because it reads the final Mark. For example, a
            // legacy mark of 0 becomes "0" and blocks export.
            AllowExportToRsp = IsAllowExportToRsp(Mark, controlType, rspControlType); 
        }

        /// <summary>
        /// Blocked when the mark is "0", a failed mark, or the register type says not to send.
        /// Otherwise only primary, recheck and course controls qualify. A null mark (a legacy row
        /// still under way) is judged by the control type alone.
        /// </summary>
        public bool IsAllowExportToRsp(string mark, ControlType controlType, RspControlType rspType)
        {
            // ToUpper makes the text comparison ignore letter case, and the null-conditional call
            // stops a null mark from throwing.
            if (mark == "0" || mark?.ToUpper() == "НЕ СДАНО" || rspType == RspControlType.NotSet)
                return false;

            return controlType == ControlType.Introductory
                   || controlType == ControlType.Examination
                   || controlType == ControlType.Graduation;
        }
    }
}
