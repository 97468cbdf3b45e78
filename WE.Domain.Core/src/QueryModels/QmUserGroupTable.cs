/*
 * A group table row that also carries the representative names.
 */
namespace WE.Domain.Core.QueryModels;

public sealed class QmUserGroupTable : QmGroupTable
{
	public readonly List<string> Represents;

	/// <summary>
	/// RepresentCount comes from the list length, so 3 names give 3. A null list throws when Count
	/// is read.
	/// </summary>
	public QmUserGroupTable(Guid id, int? num, string name, int? alertAboutEnd, Guid? filialId, string filialName, DateTime? endDate, 
		string userHasChanged, DateTime dateOfChange, int courseCount, int userCount, List<string> represents) :
		base(id, num, name, alertAboutEnd, filialId, filialName, endDate, userHasChanged, dateOfChange, courseCount, userCount, represents.Count)
	{
		Represents = represents;
	}
}
