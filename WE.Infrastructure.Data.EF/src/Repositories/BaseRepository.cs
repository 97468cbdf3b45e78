/*
 * Implements the shared store contract over one WeContext. Every read goes through BuildQuery,
 * which composes tracking, includes, filter, ordering and paging on the entity's DbSet. Every
 * write stages the entities on the set and then calls SaveChangesAsync once, which saves all
 * pending changes in the context, not only the ones passed in, and returns the count of affected
 * rows. Single-entity overloads wrap the entity in a one-element array and defer to the collection
 * forms.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Interfaces;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <summary>
/// Queries and writes common to every repository over the WeContext set of TEntity; each write
/// saves at once.
/// </summary>
internal abstract class BaseRepository<TEntity> : IBaseRepository<TEntity> where TEntity : class, IPrimaryKey
{
    protected readonly WeContext _dbContext;

    protected BaseRepository(WeContext dbContext) => _dbContext = dbContext;

    /// <summary>
    /// Folds the include list into one function, so includes [x =&gt; x.A, x =&gt; x.B] become
    /// q.Include(A).Include(B); a null list passes no function.
    /// </summary>
    protected IQueryable<TEntity> BuildQuery(Expression<Func<TEntity, bool>> predicate = null,
        Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null,
        List<Expression<Func<TEntity, object>>> includes = null, bool asNoTracking = false, int? skip = null, int? take = null)
        => BuildQuery2(predicate, orderBy, includes == null ? null : q => includes.Aggregate(q, (s, i) => s.Include(i)), asNoTracking, skip, take);

    /// <summary>
    /// Steps run in a fixed order: filter, then ordering, then Skip and Take, so skip 20 and take
    /// 10 return rows 21 to 30 of the ordered, filtered set. The function form of includes also
    /// allows ThenInclude chains that the list form cannot express.
    /// </summary>
    protected IQueryable<TEntity> BuildQuery2(Expression<Func<TEntity, bool>> predicate = null,
        Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null,
        Func<IQueryable<TEntity>, IQueryable<TEntity>> incl = null, bool asNoTracking = false, int? skip = null, int? take = null)
    {
        IQueryable<TEntity> query = _dbContext.Set<TEntity>();
        if (asNoTracking) query = query.AsNoTracking();
        if (incl != null) query = incl(query);
        if (predicate != null) query = query.Where(predicate);
        if (orderBy != null) query = orderBy(query);
        if (skip.HasValue) query = query.Skip(skip.Value);
        if (take.HasValue) query = query.Take(take.Value);
        return query;
    }

    public async Task<int> AddAsync(TEntity entity) => await AddAsync(new[] { entity });

    public async Task<int> AddAsync(IEnumerable<TEntity> entities)
    {
        await _dbContext.Set<TEntity>().AddRangeAsync(entities);
        // Writes what is added (and what was marked for writing); a change made to a tracked row
        // waits for that row's own write, which may refer to rows added after this one.
        _dbContext.ChangeTracker.AutoDetectChangesEnabled = false;
        // The finally block turns detection back on even when saving throws, so later writes on
        // this context see changes again.
        try
        {
            return await _dbContext.SaveChangesAsync();
        }
        finally
        {
            _dbContext.ChangeTracker.AutoDetectChangesEnabled = true;
        }
    }

    public async Task<int> UpdateAsync(TEntity entity) => await UpdateAsync(new[] { entity });

    public async Task<int> UpdateAsync(IEnumerable<TEntity> entities)
    {
        // UpdateRange attaches untracked entities and marks all their properties modified, so the
        // whole row is written, not just the changed columns.
        _dbContext.Set<TEntity>().UpdateRange(entities);
        return await _dbContext.SaveChangesAsync();
    }

    public async Task<int> DeleteAsync(TEntity entity) => await DeleteAsync(new[] { entity });

    public async Task<int> DeleteAsync(IEnumerable<TEntity> entities)
    {
        _dbContext.Set<TEntity>().RemoveRange(entities);
        return await _dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Rows are loaded first, and ids with no row are skipped. An empty id set loads nothing, so
    /// the save writes only whatever else was already pending.
    /// </summary>
    public async Task<int> DeleteAsync(IEnumerable<Guid> ids) => await DeleteAsync(await GetAsync(ids));

    public TEntity Get(Guid id) => BuildQuery(m => m.Id == id).FirstOrDefault();

    /// <summary>
    /// Contains becomes an SQL IN list; an empty id set returns no rows.
    /// </summary>
    public IReadOnlyList<TEntity> Get(IEnumerable<Guid> ids) => BuildQuery(m => ids.Contains(m.Id)).ToList();

    public async Task<TEntity> GetAsync(Guid id) => await BuildQuery(m => m.Id == id).FirstOrDefaultAsync();

    public async Task<IReadOnlyList<TEntity>> GetAsync(IEnumerable<Guid> ids) => await BuildQuery(m => ids.Contains(m.Id)).ToListAsync();

    public async Task<IReadOnlyList<TEntity>> GetAllAsync() => await BuildQuery().ToListAsync();

    public async Task<int> CountAsync(Expression<Func<TEntity, bool>> predicate = null) => await BuildQuery(predicate).CountAsync();

    /// <summary>
    /// Distinct values of one field, in the order orderBy gives, at most take of them.
    /// </summary>
    public async Task<IReadOnlyList<TResult>> GetUniqueElementsAsync<TResult>(Expression<Func<TEntity, bool>> predicate,
        Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy, Expression<Func<TEntity, TResult>> selector, int? take = null)
    {
        var result = new List<TResult>();
        // Distinct values are gathered while streaming, and each value keeps its first position in
        // the ordered results. A null take never equals Count, so nothing caps the list.
        await foreach (var value in BuildQuery(predicate, orderBy).Select(selector).AsAsyncEnumerable())
        {
            // The check comes before adding, so with values A, B, A, C and take 2 the loop adds A
            // and B, then stops at the second A.
            if (result.Count == take) break;
            if (!result.Contains(value)) result.Add(value);
        }
        return result;
    }
}
