/*
 * Declares the generic storage contract the other repository interfaces build on. It covers single
 * and batch add, update and delete, lookups by Guid in synchronous and asynchronous forms,
 * counting, and a filtered, ordered, projected query.
 */
using System.Linq.Expressions;

namespace WE.Domain.Interfaces.Repositories.Base;

/// <summary>
/// Queries and writes every repository offers.
/// </summary>
public interface IBaseRepository<TEntity>
{
    Task<int> AddAsync(TEntity entity);
    Task<int> AddAsync(IEnumerable<TEntity> entities);
    Task<int> UpdateAsync(TEntity entity);
    Task<int> UpdateAsync(IEnumerable<TEntity> entities);
    Task<int> DeleteAsync(TEntity entity);
    Task<int> DeleteAsync(IEnumerable<TEntity> entities);
    Task<int> DeleteAsync(IEnumerable<Guid> ids);
    TEntity Get(Guid id);
    IReadOnlyList<TEntity> Get(IEnumerable<Guid> ids);
    Task<TEntity> GetAsync(Guid id);
    Task<IReadOnlyList<TEntity>> GetAsync(IEnumerable<Guid> ids);
    Task<IReadOnlyList<TEntity>> GetAllAsync();
    /// <summary>
    /// The predicate defaults to null, so callers may omit it.
    /// </summary>
    Task<int> CountAsync(Expression<Func<TEntity, bool>> predicate = null);
    Task<IReadOnlyList<TResult>> GetUniqueElementsAsync<TResult>(Expression<Func<TEntity, bool>> predicate, Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy, Expression<Func<TEntity, TResult>> selector, int? take = null);
}
