/*
 * A generic repository base for reference entities that belong to a filial: it reads, numbers,
 * searches and deletes rows of TEntity scoped by their FilialId. Most reads compose a filter
 * expression, hand it to the inherited BuildQuery and project only the needed columns before
 * materializing. Methods taking a nullable filial id apply no filial filter when it is null, so
 * they cover all rows.
 */
using WE.Domain.Core.Interfaces;

namespace WE.Infrastructure.Data.EF.Repositories;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Z.EntityFramework.Plus;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.QueryModels;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Common.Extensions;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Interfaces.Repositories.Base;

internal abstract class ReferenceFilialRepository<TEntity> : ReferenceRepository<TEntity>, IReferenceFilialRepository<TEntity> where TEntity : class, IPrimaryKey, INamed, INumbered, IDataArea
{
    public ReferenceFilialRepository(WeContext dbContext) : base(dbContext)
    { }

    public async Task<IReadOnlyList<KeyValuePair<Guid, Guid?>>> GetPrimaryFilialPairAsync(IEnumerable<Guid> keys)
    {
        // An empty key list returns an empty list without touching the database.
        if (keys.Count() == 0) return new List<KeyValuePair<Guid, Guid?>>();

        return await
            BuildQuery(m => keys.Contains(m.Id))
                .Select(m => new KeyValuePair<Guid, Guid?>(m.Id, m.FilialId))
                .ToListAsync();
    }

    public async Task<IEnumerable<Guid?>> GetFilialIdsByEntityIdsAsync(IEnumerable<Guid> ids)
    {
        if (ids.Count() == 0) return new List<Guid?>();

        // Distinct collapses entities sharing a filial, and a null entry appears if any matched
        // entity has no filial.
        return await
            BuildQuery(m => ids.Contains(m.Id))
                .Select(m => m.FilialId)
                .Distinct()
                .ToListAsync();
    }

    public async Task<IEnumerable<TEntity>> GetByFilialIdAsync(Guid filialId,
        List<Expression<Func<TEntity, object>>> includes = null)
    {
        // Entities with no filial never match here.
        return await BuildQuery(x => x.FilialId.HasValue && x.FilialId.Value == filialId, null, includes)
            .ToListAsync();
    }

    public async Task<int> GetNextNumberAsync(Guid? filialId)
    {
        // The predicate starts from PredicateBuilder.True and is narrowed with And only when a
        // filial is given.
        Expression<Func<TEntity, bool>> predicate = PredicateBuilder.True<TEntity>();
        if (filialId.HasValue) predicate = predicate.And(m => m.FilialId == filialId);

        var number = await BuildQuery(predicate)
            .Select(x => x.Num)
            .MaxAsync();

        // Num is nullable, so MaxAsync yields null when nothing matches: no rows gives 1, a
        // maximum of 7 gives 8.
        return (number ?? 0) + 1;
    }

    public virtual async Task<IReadOnlyList<QmName>> GetKeyNamesAsync(Guid? filialId, string term = "")
    {
        Expression<Func<TEntity, bool>> predicate = PredicateBuilder.True<TEntity>();
        if (!string.IsNullOrWhiteSpace(term))
        {
            // The term is normalized once, so " AB " searches for "ab".
            term = term.ToLower().Trim();
            // Because && binds tighter than ||, a row matches on its name text or on its number
            // text, so term "12" also matches Num 312.
            predicate = predicate.And(m => !string.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(term)
                                           || m.Num.HasValue && m.Num.ToString().Contains(term));
        }
        if(filialId.HasValue) predicate = predicate.And(m => m.FilialId == filialId.Value);

        return await
            BuildQuery(predicate, (m) => m.OrderBy(m => m.Name))
                .Select(m => new QmName(m.Id, m.Name))
                .ToListAsync();
    }

    public async Task<Guid?> GetFilialIdAsync(Guid id)
    {
        // A null result means either no entity with this id or an entity without a filial.
        return await BuildQuery(m => m.Id == id)
            .Select(m => m.FilialId)
            .FirstOrDefaultAsync();
    }

    public async Task<string> GetFilialNameAsync(Guid id)
    {
        var filial = await BuildQuery(m => m.Id == id)
            .Select(m => m.Filial.Name)
            .FirstOrDefaultAsync();

        return filial;
    }

    public async Task<IReadOnlyList<string>> GetNamesAsync(Guid? filialId)
    {
        Expression<Func<TEntity, bool>> predicate = PredicateBuilder.True<TEntity>();
        predicate = predicate.And(m => !string.IsNullOrEmpty(m.Name));
        if(filialId.HasValue) predicate = predicate.And(m => m.FilialId == filialId.Value);

        // Names come back trimmed and lower-cased, with duplicates kept.
        return await BuildQuery(predicate)
            .Select(m => m.Name.Trim().ToLower())
            .ToListAsync();
    }

    public async Task DeleteByFilialIdAsync(Guid filialId)
    {
        // The batch delete from Z.EntityFramework.Plus runs in the database on the DbSet directly,
        // not through BuildQuery, and loads no entities.
        await _dbContext.Set<TEntity>().Where(x => x.FilialId.HasValue && x.FilialId == filialId)
            .DeleteAsync();
    }
}
