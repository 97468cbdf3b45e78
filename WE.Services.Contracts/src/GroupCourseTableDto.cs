/*
 * Adds table data to a group course: a number, the regulation name, two flags, module and ticket
 * counts, and whether the course is current.
 */
using System;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

public sealed class GroupCourseTableDto : GroupCourseDto
{
    public int? Num { get; }
    public string TestingRegulationName { get; }
    public bool IncludeInControlAll { get; }
    public bool ShowProtocol { get; }
    public int ModuleCount { get; }
    public int TicketCount { get; }
    public bool IsValid { get; }

    public GroupCourseTableDto()
    {
    }

    public GroupCourseTableDto(Guid id, Guid groupId, Guid programId, string programName, DateTime startDate, DateTime endDate, CourseAssignment trainingForm,
        int? num, string testingRegulationName, bool includeInControlAll, bool showProtocol, string userHasChanged, DateTime dateOfChange, int moduleCount, int ticketCount)
        : base(id, groupId, programId, programName, startDate, endDate, trainingForm, userHasChanged, dateOfChange)
    {
        TestingRegulationName = testingRegulationName;
        Num = num;
        IncludeInControlAll = includeInControlAll;
        ShowProtocol = showProtocol;
        ModuleCount = moduleCount;
        TicketCount = ticketCount;
        // IsValid is computed from the raw constructor dates, not from the local-converted
        // StartDate and EndDate.
        IsValid = GetValid(startDate, endDate);
    }

    /// <summary>
    /// Returns true when the current UTC time lies within the range, with both ends inclusive. A
    /// missing start counts as MinValue and a missing end as MaxValue, so GetValid(null, null) is
    /// true. When called from the constructor, both dates are always present.
    /// </summary>
    public bool GetValid(DateTime? startDate, DateTime? endDate)
    {
        if (!startDate.HasValue)
        {
            startDate = DateTime.MinValue;
        }
        if (!endDate.HasValue)
        {
            endDate = DateTime.MaxValue;
        }
        return DateTime.UtcNow >= startDate && DateTime.UtcNow <= endDate;
    }
}
