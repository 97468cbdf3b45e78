/*
 * Reads and deletes InteractionSetting rows for the data layer. Reads go through the base class's
 * BuildQuery with tracking off and are projected inside the query into QmInteractionSetting, which
 * carries the filial's name read through the Filial navigation. Deletion skips BuildQuery and the
 * change tracker, issuing one batch delete on the context's set. Each method wraps its work in a
 * catch that rethrows with throw;, so callers see the original exception and stack trace.
 */
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Settings;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WE.Infrastructure.Data.EF.Repositories.Settings
{
    /// <summary>
    /// Sealed and internal; the inherited _dbContext and BuildQuery supply all data access here.
    /// </summary>
    internal sealed class InteractionSettingRepository : BaseRepository<InteractionSetting>,
        IInteractionSettingRepository
    {
        public InteractionSettingRepository(WeContext dbContext) : base(dbContext)
        {
        }

        #region IInteractionSettingRepository

        /// <summary>
        /// Grouping on FilialId yields each distinct filial among the settings whose Id is in keys,
        /// with null appearing once if any of them has no filial. For example, matches with filials
        /// A, A and null give A and null, in no fixed order. If no Id matches, the list is empty.
        /// </summary>
        public async Task<IReadOnlyList<Guid?>> GetFilialIdsAsync(IEnumerable<Guid> keys)
        {
            try
            {
                return await BuildQuery(m => keys.Contains(m.Id), asNoTracking: true)
                    .GroupBy(x => x.FilialId)
                    .Select(x => x.Key)
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// True when at least one setting has this system type and, if filiaiId is given, that
        /// filial.
        /// </summary>
        public async Task<bool> ConfigExist(ExternalSystemType externalSystemType, Guid? filiaiId)
        {
            try
            {
                var predicate = PredicateBuilder.True<InteractionSetting>()
                        .And(m => m.ExternalSystem == externalSystemType);

                // A null filiaiId adds no filial condition, so any filial matches, including
                // settings with none.
                if (filiaiId.HasValue)
                {
                    predicate = predicate.And(m => m.FilialId == filiaiId.Value);
                }

                var id = await BuildQuery(predicate, asNoTracking: true)
                    .Select(m => m.Id)
                    .FirstOrDefaultAsync();

                // With no matching row, FirstOrDefaultAsync returns the default id, which this
                // check treats as absent.
                return id != null && id != Guid.Empty;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Removes every setting of this system type across all filials in one database statement,
        /// without loading entities or calling SaveChanges. Entities the context already tracks are
        /// not updated.
        /// </summary>
        public async Task DeleteAsync(ExternalSystemType externalSystemType)
        {
            try
            {
                await _dbContext.Set<InteractionSetting>()
                    .Where(m => m.ExternalSystem == externalSystemType)
                    .DeleteAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// BuildQuery applies predicate, orderBy, skip and take, so paging happens in the database
        /// and only the projected columns are read.
        /// </summary>
        public async Task<IReadOnlyList<QmInteractionSetting>> GetAllAsync(Expression<Func<InteractionSetting, bool>> predicate, Func<IQueryable<InteractionSetting>, IOrderedQueryable<InteractionSetting>> orderBy, int skip, int take)
        {
            try
            {
                // Filial.Name is read inside the query projection, so no separate load of Filial
                // is needed.
                var items = await BuildQuery(predicate, orderBy, asNoTracking: true, skip: skip, take: take)
                    .Select(m => new QmInteractionSetting(
                        m.Id,
                        m.ExternalSystem,
                        m.UserName,
                        m.Password,
                        m.Endpoint,
                        m.Parameters,
                        m.Port,
                        m.FromUser,
                        m.EnableSsl,
                        m.SaveDataBuffer,
                        m.SynchroTime,
                        m.StartLoadingDays,
                        m.FilialId,
                        m.Filial.Name,
                        m.UserHasChanged,
                        m.DateOfChange))
                    .ToListAsync();

                return items;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null if none match. If several settings share this system type, which one is
        /// returned depends on the database, since no ordering is applied.
        /// </summary>
        public async Task<QmInteractionSetting> GetBySystemTypeAsync(ExternalSystemType externalSystemType)
        {
            try
            {
                var item = await BuildQuery(m => m.ExternalSystem == externalSystemType, asNoTracking: true)
                    .Select(m => new QmInteractionSetting(
                        m.Id,
                        m.ExternalSystem,
                        m.UserName,
                        m.Password,
                        m.Endpoint,
                        m.Parameters,
                        m.Port,
                        m.FromUser,
                        m.EnableSsl,
                        m.SaveDataBuffer,
                        m.SynchroTime,
                        m.StartLoadingDays,
                        m.FilialId,
                        m.Filial.Name,
                        m.UserHasChanged,
                        m.DateOfChange))
                    .FirstOrDefaultAsync();

                return item;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the projected setting with this Id, or null when none exists.
        /// </summary>
        public async Task<QmInteractionSetting> GetByIdAsync(Guid id)
        {
            try
            {
                var item = await BuildQuery(m => m.Id == id, asNoTracking: true)
                    .Select(m => new QmInteractionSetting(
                        m.Id,
                        m.ExternalSystem,
                        m.UserName,
                        m.Password,
                        m.Endpoint,
                        m.Parameters,
                        m.Port,
                        m.FromUser,
                        m.EnableSsl,
                        m.SaveDataBuffer,
                        m.SynchroTime,
                        m.StartLoadingDays,
                        m.FilialId,
                        m.Filial.Name,
                        m.UserHasChanged,
                        m.DateOfChange))
                    .FirstOrDefaultAsync();

                return item;
            }
            catch
            {
                throw;
            }
        }

        public async Task<QmInteractionSetting> GetDebSettingByFilialIdAsync(Guid filialId)
        {
            try
            {
                // Matches the filial's setting whose ExternalSystem has the underlying value 0. It
                // returns null when there is none; if several match, the first is taken with no
                // ordering.
                var item = await BuildQuery(m => m.FilialId == filialId && m.ExternalSystem == 0, asNoTracking: true)
                    .Select(m => new QmInteractionSetting(
                        m.Id,
                        m.ExternalSystem,
                        m.UserName,
                        m.Password,
                        m.Endpoint,
                        m.Parameters,
                        m.Port,
                        m.FromUser,
                        m.EnableSsl,
                        m.SaveDataBuffer,
                        m.SynchroTime,
                        m.StartLoadingDays,
                        m.FilialId,
                        m.Filial.Name,
                        m.UserHasChanged,
                        m.DateOfChange))
                    .FirstOrDefaultAsync();

                return item;
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
