/*
 * A user's membership in a group. The reference base holds the membership row's id, number, name
 * and audit data. This type adds the group and user ids, login, email, optional filial and
 * department names, post name and a represent flag.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmGroupMember : QmReference
{
	public readonly Guid GroupId;
	public readonly Guid UserId;
	public readonly string Login;
	public readonly string Email;
	public readonly string? FilialName;
	public readonly string? DepartmentName;
	public readonly string PostName;
	public readonly bool Represent;

	public QmGroupMember(Guid id, Guid groupId, Guid userId, int? num, string name, string login, string email, string? filialName, string? departmentName, string postName,
		bool represent, string userHasChanged, DateTime dateOfChange) :
		base(id, num, name, userHasChanged, dateOfChange)
	{
		GroupId = groupId;
		UserId = userId;
		Login = login;
		Email = email;
		FilialName = filialName;
		DepartmentName = departmentName;
		PostName = postName;
		Represent = represent;
	}
}
