/*
 * Links a group to a program for a date range and a training form, with change tracking from
 * ChangedDto.
 */
using System;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class GroupCourseDto : ChangedDto
{
    public Guid GroupId { get; set; }
    public Guid ProgramId { get; set; }
    public string ProgramName { get; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public CourseAssignment TrainingForm { get; set; }
    public string TrainingFormName { get; }

    public GroupCourseDto()
	{
	}

    public GroupCourseDto(
        Guid id,
        Guid groupId,
        Guid programId,
        string programName,
        DateTime startDate,
        DateTime endDate,
        CourseAssignment trainingForm,
        string userHasChanged,
        DateTime dateOfChange)
        : base(id, userHasChanged, dateOfChange)
	{
        GroupId = groupId;
        ProgramId = programId;
        ProgramName = programName;
        // Both dates are converted with ToLocalTime on construction, so the stored values are
        // local times; a value already of Local kind is left unchanged by that call.
        StartDate = startDate.ToLocalTime();
        EndDate = endDate.ToLocalTime();
        TrainingForm = trainingForm;
        // The training form is kept both as the enum and as Description text.
        TrainingFormName = trainingForm.Description();
    }
}
