/*
 * Reads and deletes TrainingGraph rows for the repository interface, on top of the shared base
 * repository and the EF context. It looks up the filial of a graph's training, computes the next
 * action number within a training option, bulk-deletes graphs by option ids, and reads graphs or
 * projected element records for a training. Reads go through the base BuildQuery. The bulk delete
 * runs against the context set through Z.EntityFramework.Plus, so the deleted rows are never
 * loaded as entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class TrainingGraphRepository : BaseRepository<TrainingGraph>, ITrainingGraphRepository
    {
        public TrainingGraphRepository(WeContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Follows TrainingOption, then Training, to return that training's FilialId; when no graph
        /// has the given id the result is null.
        /// </summary>
        public async Task<Guid?> GetFilialIdAsync(Guid trainingGraphId)
        {
            try
            {
                return await BuildQuery(m => m.Id == trainingGraphId)
                    .Select(m => m.TrainingOption.Training.FilialId)
                    .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<int> GetNextActionNumberAsync(Guid trainingOptionId)
        {
            try
            {
                // The cast to int? makes MaxAsync yield null for an option with no graphs instead
                // of throwing, so numbering starts at 1; if the highest Num is 7, the result is 8.
                var cwo = await BuildQuery(m => m.TrainingOptionId == trainingOptionId)
                    .MaxAsync(x => (int?)x.Num);
                return (cwo ?? 0) + 1;
            }
            catch
            {
                throw;
            }
        }

        public async Task DeleteByOptionIdsAsync(IEnumerable<Guid> ids)
        {
            try
            {
                // Empty input returns before any database call.
                if (ids.Count() == 0)
                    return;

                var page = -1;
                // Ids are sent in pages of 1500 so each generated Contains filter stays bounded in
                // size.
                var rows = 1500;
                IEnumerable<Guid> query = null;

                do
                {
                    // With 3200 ids the passes delete by 1500, 1500 and 200 ids. A fourth pass
                    // takes nothing and issues a delete that matches no rows, and then the while
                    // check ends the loop.
                    var currentPage = ids;
                    var currentPageValue = ++page;
                    
                    query = currentPage.Skip(currentPageValue * rows)
                                       .Take(rows);
                    await _dbContext.Set<TrainingGraph>()
                                       .Where(x => query.Contains(x.TrainingOptionId))
                                       .DeleteAsync();
                }
                while (query.Count() != 0);
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<TrainingGraph>> GetGraphByTrainingIdWithoutAdditionalMenuAsync(Guid trainingId)
        {
            try
            {
                // Keeps every graph whose schema belongs to the training, except those whose
                // schema element type is AdditionalMenu.
                return await BuildQuery(m => m.TrainingSchema.TrainingId == trainingId &&
                                             m.TrainingSchema.ElementType != Domain.Core.Enums.SchemaElementType.AdditionalMenu)
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmTrainingGraphElement>> GetSchemaElementInGraphRecordsAsync(Expression<Func<TrainingGraph, bool>> predicate,
            Func<IQueryable<TrainingGraph>, IOrderedQueryable<TrainingGraph>> orderBy, int skip, int take)
        {
            try
            {
                // Applies the caller's filter, ordering and paging without tracking. The
                // projection runs in the query, so each record's schema name and element type come
                // from the same read.
                return await BuildQuery(predicate, orderBy, asNoTracking: true, skip: skip, take: take)
                    .Select(m => new QmTrainingGraphElement(
                        m.Id,
                        m.TrainingSchemaId,
                        m.TrainingSchema.Name,
                        m.TrainingSchema.ElementType,
                        m.Name,
                        m.Num,
                        m.ParentNum,
                        m.Penalty,
                        m.Comment,
                        m.UserHasChanged,
                        m.DateOfChange))
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
