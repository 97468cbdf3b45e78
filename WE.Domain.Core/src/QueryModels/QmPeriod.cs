/*
 * Holds an optional start and end date; either can be null.
 */
namespace WE.Domain.Core.QueryModels;

public sealed class QmPeriod
{
	public readonly DateTime? StartDate;
	public readonly DateTime? EndDate;

	public QmPeriod(DateTime? startDate, DateTime? endDate)
	{
		StartDate = startDate;
		EndDate = endDate;
	}
}
