/*
 * Links a group to a program over a start and end date, with a training form. The change audit
 * data goes to the changed-record base.
 */
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public class QmGroupCourse : QmChanged
{
	public readonly Guid GroupId;
	public readonly Guid ProgramId;
	public readonly string ProgramName;
	public readonly DateTime StartDate;
	public readonly DateTime EndDate;
	public readonly CourseAssignment TrainingForm;

	/// <summary>
	/// Dates are stored as given. This constructor does not compare them or check their order.
	/// </summary>
	public QmGroupCourse(Guid id, Guid groupId, Guid programId, string programName, DateTime startDate, DateTime endDate, CourseAssignment trainingForm,
		string userHasChanged, DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
	{
		GroupId = groupId;
		ProgramId = programId;
		ProgramName = programName;
		StartDate = startDate;
		EndDate = endDate;
		TrainingForm = trainingForm;
	}
}
