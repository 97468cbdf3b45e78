/*
 * Protocol models built on QmProtocolMark, which holds the evaluation system, assessment type,
 * mark and grade thresholds. QmProtocolHeader is a standalone summary with person, timing and flag
 * data. QmProtocolTable is the row form, and QmProtocolExtended builds on it with extra flags,
 * commission text and the theme list. Every constructor passes the grade values to QmProtocolMark
 * in the same order: mark, excellent, good, satisfactorily.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmProtocolHeader : QmProtocolMark
    {
        public readonly DateTime DateTesting;

        public readonly DateTime DateNextTesting;

        public readonly string Name;

        public readonly string Login;

        public readonly string PostName;

        public readonly string DepartmentName;

        public readonly string FilialName;

        public readonly string CourseLocation;

        public readonly string CourseLocationId;

        public readonly string ProgramName;

        /// <summary>
        /// Mutable, unlike the other fields. It is set from the moduleNames argument, so the caller
        /// and this header share the same list.
        /// </summary>
        public List<string> ThemeNames;
        public readonly ControlType ControlType;

        public readonly int TestTime;

        public readonly int LeftTime;

        public readonly bool ShowProtocol;

        public readonly bool FinishIfUnsatisfactory;
        public readonly RspControlType  RspControlType;
        public readonly DateTime? SpecStudyDate;
        /// <summary>
        /// The parameter order differs from the field order: courseLocation comes after
        /// finishIfUnsatisfactory, and the grade values sit between controlType and testTime. The
        /// id, evaluation type, assessment type and grades go to the base.
        /// </summary>
        public QmProtocolHeader(Guid id, DateTime dateTesting, DateTime dateNextTesting, string name, string login, string postName, string departmentName, string filialName, string programName, List<string> moduleNames, ControlType controlType, EvaluationSystem evaluationType, AssessmentType assessmentType, double? mark, double? excellent, double? good, double? satisfactorily, int testTime, int leftTime, bool showProtocol, bool finishIfUnsatisfactory, string courseLocation, RspControlType rspControlType, DateTime? specStudyDate) : base(id, evaluationType, assessmentType, mark, excellent, good, satisfactorily)
        {
            DateTesting = dateTesting;
            DateNextTesting = dateNextTesting;
            Name = name;
            Login = login;
            PostName = postName;
            DepartmentName = departmentName;
            FilialName = filialName;
            ProgramName = programName;
            ThemeNames = moduleNames;
            ControlType = controlType;
            TestTime = testTime;
            LeftTime = leftTime;
            ShowProtocol = showProtocol;
            FinishIfUnsatisfactory = finishIfUnsatisfactory;
            CourseLocation = courseLocation;
            RspControlType = rspControlType;
            SpecStudyDate = specStudyDate;
        }
    }

    /// <summary>
    /// Not sealed: QmProtocolExtended inherits every field here and adds its own.
    /// </summary>
    public class QmProtocolTable : QmProtocolMark
    {
        // Название протокола
        public readonly string Name;

        // Дата тестирования
        public readonly DateTime DateTesting;

        // Срок следующего тестирования
        public readonly DateTime DateNextTesting;

        // Тип контроля
        public readonly ControlType ControlType;
        
        public readonly ControlComponents ControlMethod;

        public readonly RspControlType RspControlType;

        // Должность тестируемого 
        public readonly string PostName;

        // Цех
        public readonly string DepartmentName;

        // Филиал
        public readonly string FilialName;

        public readonly string ProgramName;

        // Время тестирования
        public readonly int TestTime;

        public readonly int LeftTime;

        public readonly string CourseLocation;

        public readonly string LegacyFileExtension;
        /// <summary>
        /// rspControlType sits between assessmentType and mark, and legacyFileExtension precedes
        /// courseLocation; positional callers must match this order.
        /// </summary>
        public QmProtocolTable(Guid id, string name, DateTime dateTesting, DateTime dateNextTesting,
            ControlType controlType, ControlComponents controlMethod, string postName, string departmentName, string filialName, string programName, EvaluationSystem evaluationType, AssessmentType assessmentType, RspControlType rspControlType, double? mark, double? excellent, double? good, double? satisfactorily,
            int testTime, int leftTime, string legacyFileExtension, string courseLocation)
            : base(id, evaluationType, assessmentType, mark, excellent, good, satisfactorily)
        {
            Name = name;
            DateTesting = dateTesting;
            DateNextTesting = dateNextTesting;
            ControlType = controlType;
            ControlMethod = controlMethod;
            PostName = postName;
            DepartmentName = departmentName;
            FilialName = filialName;
            ProgramName = programName;
            TestTime = testTime;
            LeftTime = leftTime;
            LegacyFileExtension = legacyFileExtension;
            CourseLocation = courseLocation;
            RspControlType = rspControlType;

        }
    }

    /// <summary>
    /// Adds display flags, commission text and the full theme list to the table form.
    /// </summary>
    public sealed class QmProtocolExtended : QmProtocolTable
    {
        public readonly bool ShowProtocol;

        public readonly bool FinishIfUnsatisfactory;
        public readonly bool NotFullAnswer;
        public readonly string Commission;
        public readonly IReadOnlyList<QmProtocolThemeExtended> Themes;

        /// <summary>
        /// The order here is filialName, departmentName, postName, the reverse of
        /// QmProtocolTable's. The base call restores the table's order, so positional callers of
        /// this constructor must follow this reversed order to fill each name field correctly.
        /// </summary>
        public QmProtocolExtended(Guid id, string name, DateTime dateTesting, DateTime dateNextTesting,
            ControlType controlType, ControlComponents controlMethod, string filialName, string departmentName,
            string postName, string programName, EvaluationSystem evaluationType, AssessmentType assessmentType, RspControlType rspControlType,
            double? mark, double? excellent, double? good, double? satisfactorily, int testTime, int leftTime,
            bool showProtocol, bool finishIfUnsatisfactory, bool notFullAnswer, string commission, string legacyFileExtension, string courseLocation, 
            IReadOnlyList<QmProtocolThemeExtended> themes) : base(id, name, dateTesting,
            dateNextTesting, controlType, controlMethod, postName, departmentName, filialName, programName, evaluationType,
            assessmentType, rspControlType, mark, excellent, good, satisfactorily, testTime, leftTime, legacyFileExtension, courseLocation)
        {
            ShowProtocol = showProtocol;
            FinishIfUnsatisfactory = finishIfUnsatisfactory;
            NotFullAnswer = notFullAnswer;
            Commission = commission;
            Themes = themes;
        }
    }
}
