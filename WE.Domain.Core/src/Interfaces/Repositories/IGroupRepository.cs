/*
 * Declares Group access on top of IReferenceFilialRepository<Group>. Two paged queries take the
 * same predicate and ordering shape over Group but project to different row types. Other members
 * return one group as a query model or as the full entity.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Group records.
/// </summary>
public interface IGroupRepository : IReferenceFilialRepository<Group>
{
    Task<IReadOnlyList<QmGroupTable>> GetGroupsAsync(Expression<Func<Group, bool>> predicate, Func<IQueryable<Group>, IOrderedQueryable<Group>> orderBy, int skip, int take);
    Task<IReadOnlyList<QmUserGroupTable>> GetUserGroupsAsync(Expression<Func<Group, bool>> predicate, Func<IQueryable<Group>, IOrderedQueryable<Group>> orderBy, int skip, int take);
    Task<QmGroup?> GetGroupAsync(Guid id);
    /// <summary>
    /// Returns the Group entity rather than a query model, and the result type is nullable.
    /// </summary>
    Task<Group?> GetGroupFullDataSetAsync(Guid id);
    Task<IReadOnlyList<QmGroupTrainingEndData>> GetGroupsTrainingEndDataAsync();
}
