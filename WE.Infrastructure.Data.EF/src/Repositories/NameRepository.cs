/*
 * Generic name lookups for entities that have an Id and a Name, which concrete repositories get by
 * inheriting this class. Each method passes a predicate to BuildQuery and projects only the Id,
 * the Name or both. Name comparisons ignore case by lowering or upper-casing both sides inside the
 * query.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Interfaces;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal abstract class NameRepository<TEntity>
        : BaseRepository<TEntity>, INameRepository<TEntity>
        where TEntity : class, IPrimaryKey, INamed
    {
        public NameRepository(WeContext dbContext) : base(dbContext)
        {
        }

        public async Task<string> GetNameAsync(Guid id)
        {
            return await this.BuildQuery(m => m.Id == id)
                .Select(m => m.Name)
                .FirstOrDefaultAsync();
        }

        public async Task<Guid> GetIdAsync(string name)
        {
            // An empty name returns Guid.Empty without querying, but a whitespace-only name is
            // still queried after trimming.
            if (string.IsNullOrEmpty(name)) return Guid.Empty;
            // Only the argument is trimmed, so a stored name with surrounding spaces will not
            // match.
            return await this.BuildQuery(m => m.Name.ToLower() == name.Trim().ToLower())
                .Select(m => m.Id)
                .FirstOrDefaultAsync();
        }

        public async Task<IReadOnlyList<string>> GetNamesAsync()
        {
            // Returned names are trimmed and lowercased, so "  Foo" comes back as "foo".
            return await this.BuildQuery(m => !string.IsNullOrEmpty(m.Name))
                .Select(m => m.Name.Trim().ToLower())
                .ToListAsync();
        }
        public async virtual Task<IReadOnlyList<QmName>> GetKeyNamesAsync(Expression<Func<TEntity, bool>> predicate = default, string term = "")
        {
            if (predicate == null) predicate = PredicateBuilder.True<TEntity>();
            if (!string.IsNullOrWhiteSpace(term))
            {
                term = term.ToLower().Trim();
                // The term matches as a substring, so "ar" matches "Mark".
                predicate = predicate.And(m => (!string.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(term)));
            }
            return await this.BuildQuery(predicate, m=>m.OrderBy(m=>m.Name))
                .Select(m => new QmName(m.Id, m.Name))
                .ToListAsync();
        }

        public async Task<bool> NameExistsAsync(string name, Guid? id)
        {
            // A blank name reports true, so callers see it as already taken.
            if (string.IsNullOrWhiteSpace(name)) return true;
            name = name.Trim().ToUpper();
            Expression<Func<TEntity, bool>> predicate = PredicateBuilder.True<TEntity>();
            predicate = predicate.And(m => (!string.IsNullOrEmpty(m.Name) && m.Name.ToUpper() == name));
            // Excluding the given id keeps a record's current name from counting as a clash with
            // itself.
            if (id.HasValue) predicate = predicate.And(m => m.Id != id);
            Guid foundId = await this.BuildQuery(predicate)
                .Select(x => x.Id)
                .FirstOrDefaultAsync();
            // FirstOrDefaultAsync yields Guid.Empty when nothing matches.
            return foundId != Guid.Empty;

        }
    }
}
