/*
 * Groups per-module grade rows under a course name.
 */
using System.Collections.Generic;

namespace WE.Services.Contracts;

public class CourseGradeStatisticReportDto
{
    public string Name { get; set; }
    public IList<ModuleGradeStatisticReportDto> ModuleStatistics { get; set; } = new List<ModuleGradeStatisticReportDto>();

    public CourseGradeStatisticReportDto(string name, IList<ModuleGradeStatisticReportDto> moduleStatistics) {
        Name = name;
        ModuleStatistics = moduleStatistics;
    }

    /// <summary>
    /// This constructor keeps the empty list from the initializer; the other one replaces it with
    /// whatever is passed, including null.
    /// </summary>
    public CourseGradeStatisticReportDto(string name) {
        Name = name;
    }
}
