/*
 * Pairs a ticket's id and optional number with its list of extended questions.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmTicketTestingData : QmBase
{
	public readonly int? Num;
	public readonly IReadOnlyList<QmQuestionExtended> Questions;

	public QmTicketTestingData(Guid id, int? num, IReadOnlyList<QmQuestionExtended> questions) : base(id)
	{
		Num = num;
		Questions = questions;
	}
}
