/*
 * Adds course, user and representative counts to the group end-date snapshot for table rows. All
 * other arguments pass to the base.
 */
namespace WE.Domain.Core.QueryModels;

public class QmGroupTable : QmGroupTrainingEndData
{
	public readonly int CourseCount;
	public readonly int UserCount;
	public readonly int RepresentCount;

	public QmGroupTable(Guid id, int? num, string name, int? alertAboutEnd, Guid? filialId, string filialName, DateTime? endDate, 
		string userHasChanged, DateTime dateOfChange, int courseCount, int userCount, int representCount) : 
		base(id, num, name, alertAboutEnd, filialId, filialName, endDate, userHasChanged, dateOfChange)
	{
		CourseCount = courseCount;
		UserCount = userCount;
		RepresentCount = representCount;
	}
}
