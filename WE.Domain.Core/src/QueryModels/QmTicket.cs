/*
 * A ticket with an optional number and its program id, plus change audit data from the base.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public class QmTicket : QmChanged
{
	public readonly int? Num;
	public readonly Guid ProgramId;

	public QmTicket(Guid id, int? num, Guid programId, string userHasChanged, DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
	{
		Num = num;
		ProgramId = programId;
	}
}
