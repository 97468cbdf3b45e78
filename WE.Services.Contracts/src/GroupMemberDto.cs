/*
 * Records a user's membership in a group, with a Represent flag and change tracking from
 * ChangedDto. All three of its own fields can still be set.
 */
using System;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class GroupMemberDto : ChangedDto
{
    public Guid GroupId { get; set; }
    public Guid UserId { get; set; }
    public bool Represent { get; set; }
    public GroupMemberDto() { }

    public GroupMemberDto(Guid id, Guid groupId, Guid userId, bool represent, string userHasChanged, DateTime dateOfChange)
        : base(id, userHasChanged, dateOfChange)
    {
        GroupId = groupId;
        UserId = userId;
        Represent = represent;
    }
}
