/*
 * Extends the group-course link with the program's number, regulation name, display flags, and
 * module and ticket counts, for table rows.
 */
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.QueryModels;

public sealed class QmGroupCourseTable : QmGroupCourse
{
	public readonly int? Num;
	public readonly string TestingRegulationName;
	public readonly bool IncludeInControlAll;
	public readonly bool ShowProtocol;
	public readonly int ModuleCount;
	public readonly int TicketCount;

	/// <summary>
	/// The link and audit arguments are forwarded to the base. The number, regulation name and
	/// flags come before the audit data here, so the argument order differs from the base.
	/// </summary>
	public QmGroupCourseTable(Guid id, Guid groupId, Guid programId, string programName, DateTime startDate, DateTime endDate, CourseAssignment trainingForm,
		int? num, string testingRegulationName, bool includeInControlAll, bool showProtocol, 
		string userHasChanged, DateTime dateOfChange, int moduleCount, int ticketCount) : 
		base(id, groupId, programId, programName, startDate, endDate, trainingForm, userHasChanged, dateOfChange)
	{
		TestingRegulationName = testingRegulationName;
		Num = num;
		IncludeInControlAll = includeInControlAll;
		ShowProtocol = showProtocol;
		ModuleCount = moduleCount;
		TicketCount = ticketCount;
	}
}
