/*
 * Extends the group snapshot with an optional end date. Null means no end date was supplied.
 */
namespace WE.Domain.Core.QueryModels;

public class QmGroupTrainingEndData : QmGroup
{
	public readonly DateTime? EndDate;

	public QmGroupTrainingEndData(Guid id, int? num, string name, int? alertAboutEnd, 
		Guid? filialId, string filialName, DateTime? endDate, string userHasChanged, DateTime dateOfChange) : 
		base(id, num, name, alertAboutEnd, filialId, filialName, userHasChanged, dateOfChange)
	{
		EndDate = endDate;
	}
}
