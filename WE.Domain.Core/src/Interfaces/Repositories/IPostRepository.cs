/*
 * Declares Post access on top of IReferenceFilialRepository<Post>: one single query model read
 * with a nullable result and one paged list read.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Post records.
/// </summary>
public interface IPostRepository : IReferenceFilialRepository<Post>
{
    Task<QmPost?> GetPostAsync(Guid id);
    /// <summary>
    /// Both predicate and orderBy are nullable, while skip and take must be passed.
    /// </summary>
    Task<IReadOnlyList<QmPostTable>> GetPostsAsync(Expression<Func<Post, bool>>? predicate, Func<IQueryable<Post>, IOrderedQueryable<Post>>? orderBy, int skip, int take);
}
