/*
 * Reads and updates Filial reference records by building queries through the inherited BuildQuery
 * helper and projecting them into QmName or QmFilial query models. The IsCurrent flag marks the
 * filials holding access-system data: three methods read it and
 * DeleteAccessSystemDataAttributeAsync clears it on every row. Detail queries attach each filial's
 * parent name and counts of its departments, posts and users. Listing methods leave out the
 * ReferenceKeys.DataArea.Root record.
 */
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class FilialRepository : ReferenceRepository<Filial>, IFilialRepository
    {
        public FilialRepository(WeContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Returns a filial only when exactly one is current; zero or two or more current rows both
        /// give null.
        /// </summary>
        public async Task<QmName?> GetFilialHavingAccessSystemDataAsync()
        {
            try
            {
                var list = await GetFilialsHavingAccessSystemDataAsync();
                if (list.Count != 1)
                {
                    return null;
                }
                
                return list[0];
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmName>> GetFilialsHavingAccessSystemDataAsync()
        {
            try
            {
                return await BuildQuery(m => m.IsCurrent).Select(m => new QmName(m.Id, m.Name)).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike GetFilialHavingAccessSystemDataAsync, it does not check how many filials are
        /// current, so with several it still returns the first name the query yields, and null only
        /// when none is current.
        /// </summary>
        public async Task<string?> GetFilialNameHavingAccessSystemDataAsync()
        {
            try
            {
                return await BuildQuery(m => m.IsCurrent).Select(m => m.Name).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task DeleteAccessSystemDataAttributeAsync()
        {
            try
            {
                // Z.EntityFramework.Plus UpdateAsync runs one set-based UPDATE in the database
                // without loading entities, so tracked Filial instances in this context keep their
                // old IsCurrent value.
                await BuildQuery(x => x.IsCurrent).UpdateAsync(x => new Filial()
                {
                    IsCurrent = false
                });

            }
            catch
            {
                throw;
            }
        }

        public async Task<QmFilial?> GetFilialAsync(Guid id)
        {
            try
            {
                // GroupJoin followed by SelectMany over DefaultIfEmpty is a left outer join to the
                // parent, so a filial with no parent is still returned and its parent name comes
                // back null. The Count() calls are part of the projection, so the database
                // computes them rather than loading the collections.
                var filial = await BuildQuery(m => m.Id == id)
                    .GroupJoin(BuildQuery(), filial => filial.ParentId, parent => parent.Id,
                        (filial, parent) => new { filial, parent })
                    .SelectMany(res => res.parent.DefaultIfEmpty(), (f, p) => new QmFilial(
                    f.filial.Id, f.filial.Num, f.filial.Name, f.filial.City, f.filial.ParentId, p.Name, f.filial.IPAccessToTesting, f.filial.IsCurrent, f.filial.GlobalId,
                    f.filial.UserHasChanged, 
                    f.filial.DateOfChange,
                    f.filial.Departments.Count(),
                    f.filial.Posts.Count(),
                    f.filial.Users.Count())
                ).FirstOrDefaultAsync();
                return filial;
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmFilial>> GetFilialsAsync(Func<IQueryable<Filial>, IOrderedQueryable<Filial>>? orderBy)
        {
            try
            {
                // Uses the same parent join and counts as GetFilialAsync; the caller's orderBy,
                // when given, is passed to BuildQuery before the join.
                return await BuildQuery(x => x.Id != ReferenceKeys.DataArea.Root, orderBy)
                    .GroupJoin(BuildQuery(), filial => filial.ParentId, parent => parent.Id,
                        (filial, parent) => new { filial, parent })
                    .SelectMany(res => res.parent.DefaultIfEmpty(), (f, p) => new QmFilial(
                        f.filial.Id, f.filial.Num, f.filial.Name, f.filial.City, f.filial.ParentId, p.Name, f.filial.IPAccessToTesting,
                        f.filial.IsCurrent, f.filial.GlobalId, f.filial.UserHasChanged, f.filial.DateOfChange,
                        f.filial.Departments.Count(),
                        f.filial.Posts.Count(),
                        f.filial.Users.Count()
                    )).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmName>> GetFilialKeyNamesAsync(string term = "")
        {
            try
            {
                // Starts from an always-true predicate so the optional term filter can be added
                // with And.
                var predicate = PredicateBuilder.True<Filial>();
                predicate = predicate.And(m => m.Id != ReferenceKeys.DataArea.Root);
                if (!string.IsNullOrWhiteSpace(term))
                {
                    // The term is lowered and trimmed, and names are lowered in the query, so
                    // matching ignores case; for example " 12 " becomes "12" and matches a Num of
                    // 112 or a name containing "12".
                    term = term.ToLower().Trim();
                    predicate = predicate.And(m =>
                        (!string.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(term)) ||
                        (m.Num.HasValue && m.Num.ToString().Contains(term)));
                }
                return await BuildQuery(predicate, query => query.OrderBy(m => m.Name)).Select(m => new QmName(m.Id, m.Name)).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<string?> GetIPAccessToTestingAsync(Guid id)
        {
            try
            {
                return await BuildQuery(m => m.Id == id).Select(x => x.IPAccessToTesting).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
