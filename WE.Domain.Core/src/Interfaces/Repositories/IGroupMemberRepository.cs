/*
 * Declares GroupMember access. Some reads are keyed by a group id alone, others take a predicate,
 * an ordering function and paging.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of GroupMember records.
/// </summary>
public interface IGroupMemberRepository : IBaseRepository<GroupMember>
{
    Task<Guid?> GetFilialIdAsync(Guid userGroupId);
    /// <summary>
    /// orderBy is nullable, and skip and take must be given.
    /// </summary>
    Task<IReadOnlyList<QmGroupMember>> GetGroupMembersAsync(Expression<Func<GroupMember, bool>> predicate, Func<IQueryable<GroupMember>, IOrderedQueryable<GroupMember>>? orderBy, int skip, int take);
    Task<IReadOnlyList<string>> GetGroupTutorsAsync(Guid groupId);
    Task<IReadOnlyList<Guid>> GetGroupMemberIdsAsync(Guid groupId);
    /// <summary>
    /// Overload of the predicate-based GetGroupMembersAsync that takes only a group id and returns
    /// QmUserEmail rows instead of QmGroupMember rows.
    /// </summary>
    Task<IReadOnlyList<QmUserEmail>> GetGroupMembersAsync(Guid groupId);
}
