/*
 * Reads and writes the answer-graph records that link a sequence option and answer to a score, a
 * message and an optional next test item. Adding records also marks each affected option as
 * changed by the given user, and one SaveChangesAsync call commits both. Deletion by option ids
 * runs in fixed-size batches through the Z.EntityFramework.Plus bulk delete. The read methods
 * build their filtering, ordering and paging on the base class's BuildQuery.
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
    internal sealed class SequenceGraphRepository : BaseRepository<SequenceGraph>, ISequenceGraphRepository
    {
        public SequenceGraphRepository(WeContext dbContext) : base(dbContext)
        {

        }

        /// <summary>Есть ли ответ в графе варианта.</summary>
        public async Task<bool> IsExistsAnswerInGraphAsync(Guid sequenceOptionId, Guid sequenceAnswerId) =>
            await BuildQuery(m => m.SequenceOptionId == sequenceOptionId && m.SequenceAnswerId == sequenceAnswerId).AnyAsync();

        /// <summary>Добавляет записи графа; варианты, в граф которых они добавлены, отмечаются изменёнными пользователем.</summary>
        public async Task AddSequenceGraphsAsync(IEnumerable<SequenceGraph> graphs, string userHasChanged)
        {
            // The option ids are collected and de-duplicated first, so an option that owns several
            // of the new records is updated only once.
            var optionIds = graphs.Select(m => m.SequenceOptionId).Distinct().ToList();
            await _dbContext.SequenceGraphs.AddRangeAsync(graphs);
            // The options are loaded into the tracked context, so their Update changes are saved
            // together with the new graph rows by the SaveChangesAsync call below.
            foreach (var option in _dbContext.SequenceOptions.Where(m => optionIds.Contains(m.Id)))
                option.Update(userHasChanged);
            await _dbContext.SaveChangesAsync();
        }

        public async Task DeleteByOptionIdsAsync(IEnumerable<Guid> ids)
        {
            try
            {
                // An empty id list returns at once, without any database call.
                int total = ids.Count();
                if (total == 0) return;

                // The page starts at -1 so that the pre-increment below makes the first batch page
                // 0.
                int page = -1;
                const int rows = 1500;

                IEnumerable<Guid> query = null;

                do
                {
                    // For example, 3200 ids give batches 0–1499, 1500–2999 and 3000–3199. A fourth
                    // pass then finds an empty batch, and the loop stops.
                    query = ids.Skip(++page * rows).Take(rows);

                    // DeleteAsync runs the delete directly in the database. It does not load the
                    // entities or go through SaveChanges.
                    await _dbContext.Set<SequenceGraph>()
                        .Where(x => query.Contains(x.SequenceOptionId))
                        .DeleteAsync();
                } while (query.Count() > 0);
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmSequenceGraph>> GetSequenceAnswerInGraphRecordsAsync(Expression<Func<SequenceGraph, bool>> predicate, Func<IQueryable<SequenceGraph>, IOrderedQueryable<SequenceGraph>> orderBy, int skip, int take)
        {
            try
            {
                // The GroupJoin with DefaultIfEmpty acts as a left join, so graph rows with no
                // matching next test item are still returned.
                var records = await BuildQuery(predicate, orderBy, null, true, skip, take)
                    .GroupJoin(_dbContext.SequenceTestItems, graph => graph.NextTestItemId, testitem => testitem.Id, (graph, testitem) => new { graph, testitem })
                    .SelectMany(res => res.testitem.DefaultIfEmpty(), (gr, ti) => new QmSequenceGraph(gr.graph.Id, gr.graph.SequenceAnswer.Num, gr.graph.SequenceAnswer.Name, gr.graph.SequenceAnswer.Numeric, gr.graph.SequenceAnswer.Prec, gr.graph.Ball, gr.graph.Message, gr.graph.NextTestItemId, ti.Num, gr.graph.Operand, gr.graph.UserHasChanged, gr.graph.DateOfChange))
                    .ToListAsync();

                return records;
            }
            catch
            {
                throw;
            }
        }

        public async Task<Guid[]> GetSequenceGraphIdsAsync(Guid? sequenceOptionId, Guid? sequenceTestItemId)
        {
            try
            {
                // Both arguments are compared by plain equality, so a null value filters on null
                // rather than skipping that condition.
                return await BuildQuery(m => m.SequenceOptionId == sequenceOptionId && m.SequenceAnswer.SequenceTestItemId == sequenceTestItemId, null, null, true)
                    .Select(m => m.Id).ToArrayAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
