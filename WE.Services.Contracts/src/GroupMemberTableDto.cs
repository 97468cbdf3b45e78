/*
 * Extends a group membership with the member's number, name, login, email, filial, department and
 * post for table display.
 */
using System;

namespace WE.Services.Contracts;

public sealed class GroupMemberTableDto : GroupMemberDto
{
    public int? Num { get; }
    public string Name { get; }
    public string Login { get; }
    public string Email { get; }
    public string FilialName { get; }
    public string DepartmentName { get; }
    public string PostName { get; }

    public GroupMemberTableDto()
    {
    }

    /// <summary>
    /// The display fields are get-only and set only here, so the parameterless constructor leaves
    /// them null. GroupId, UserId and Represent are inherited with setters; they are passed to the
    /// base constructor and assigned again below.
    /// </summary>
    public GroupMemberTableDto(
        Guid id,
        Guid groupId,
        Guid userId,
        int? num,
        string name,
        string login,
        string email,
        string filialName, 
        string departmentName,
        string postName,
        bool represent,
        string userHasChanged,
        DateTime dateOfChange)
        : base(id, groupId, userId, represent, userHasChanged, dateOfChange)
    {
        Num = num;
        Name = name;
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
