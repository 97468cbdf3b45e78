/*
 * Extends the name repository for entities with a name and a nullable number, adding next-number
 * allocation and an id/name lookup filtered by a search term. Both methods query through the
 * inherited BuildQuery; the lookup joins the caller's predicate with the term filter and sorts by
 * name.
 */
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using WE.Domain.Core.Interfaces;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Infrastructure.Data.EF.Contexts;
using System.Linq.Expressions;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <inheritdoc />
internal abstract class ReferenceRepository<TEntity> : NameRepository<TEntity>,
    IReferenceRepository<TEntity>
    where TEntity : class, IPrimaryKey, INamed, INumbered
{
    /// <inheritdoc />
    public ReferenceRepository(WeContext dbContext) : base(dbContext)
    {
    }

    /// <inheritdoc />
    public async Task<int> GetNextNumberAsync()
    {
        var maxNumber = await BuildQuery()
            .MaxAsync(x => x.Num);
        // A null maximum from an empty or all-null set yields 1; a maximum of 7 yields 8.
        return (maxNumber ?? 0) + 1;
    }

    /// <inheritdoc />
    public override async Task<IReadOnlyList<QmName>> GetKeyNamesAsync(
        Expression<Func<TEntity, bool>> predicate = null,
        string term = "")
    {
        // An always-true default lets the term filter be joined with And even when no predicate is
        // given.
        predicate ??= PredicateBuilder.True<TEntity>();
        if (!string.IsNullOrWhiteSpace(term))
        {
            term = term.ToLower().Trim();
            // The match ignores case because both sides are lowered, and it also hits digits
            // inside the number, so term "12" matches Num 120.
            predicate = predicate.And(m => !string.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(term)
                                           || m.Num.HasValue && m.Num.ToString().Contains(term));
        }

        var items = await BuildQuery(
                predicate, q => q.OrderBy(m => m.Name))
            .Select(m => new QmName(m.Id, m.Name))
            .ToListAsync();
        return items;
    }
}
