/*
 * Adds the program name and question count to the ticket snapshot for table rows.
 */
namespace WE.Domain.Core.QueryModels;

public sealed class QmTicketTable : QmTicket
{
	public readonly string ProgramName;
	public readonly int QuestCount;

	public QmTicketTable(Guid id, int? num, Guid programId, string programName, string userHasChanged, DateTime dateOfChange, int questCount) : 
		base(id, num, programId, userHasChanged, dateOfChange)
	{
		QuestCount = questCount;
		ProgramName = programName;
	}
}
