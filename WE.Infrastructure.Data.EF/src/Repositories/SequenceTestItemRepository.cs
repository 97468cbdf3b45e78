/*
 * Answers read-only queries about sequence test items through Entity Framework Core, on top of the
 * query helper BuildQuery and the shared _dbContext that ReferenceRepository supplies. Each method
 * passes a filter, and sometimes an ordering, paging or include list, to BuildQuery, then projects
 * the result into a query model or entity and runs it asynchronously. Lookups of a single item
 * return the type's default when nothing matches, and list methods return an empty list. The two
 * graph methods add, for each item, a nested list of that item's graph edges under one sequence
 * option, left-joined to the item each edge leads to. Numbering helpers work inside one sequence
 * task, using the nullable Num column.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    /// <summary>
    /// Repository for SequenceTestItem rows, which belong to a SequenceTask through SequenceTaskId
    /// and own a collection of Answers.
    /// </summary>
    internal sealed class SequenceTestItemRepository : ReferenceRepository<SequenceTestItem>, ISequenceTestItemRepository
    {
        #region Constructors

        /// <summary>
        /// Holds no state of its own: the context goes to the base class, which exposes it as
        /// _dbContext to the graph queries below.
        /// </summary>
        public SequenceTestItemRepository(WeContext dbContext) : base(dbContext)
        {
        }

        #endregion

        /// <summary>
        /// Returns the id and name of each item in one sequence task, for picking items by name or
        /// number; the empty default for term means no text filter is applied.
        /// </summary>
        public async Task<IReadOnlyList<QmName>> GetKeyNamesAsync(Guid sequenceId, string term = "")
        {
            try
            {
                // Starts from an always-true predicate, so each condition can be joined on with
                // And whether or not a term is given.
                var predicates = PredicateBuilder.True<SequenceTestItem>();
                predicates = predicates.And(m => m.SequenceTaskId == sequenceId);

                if (!String.IsNullOrWhiteSpace(term))
                {
                    // The term is lowercased and trimmed once here, and Name is lowercased in the
                    // query, so matching ignores case; for example " Q2 " becomes "q2" and matches
                    // the name "Step q2b".
                    term = term.ToLower().Trim();
                    // An item matches when its non-empty name contains the term, or when its
                    // number as text contains it, so term "1" matches the numbers 1, 12 and 31;
                    // items with a null Num can match only by name.
                    predicates = predicates.And(m => (!String.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(term)) ||
                                                     (m.Num.HasValue && m.Num.ToString().Contains(term)));
                }

                // The result is sorted by name, and only the id and name are read from the
                // database.
                return await BuildQuery(predicates, m => m.OrderBy(m => m.Name))
                                .Select(m => new QmName(m.Id, m.Name))
                                .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the FilialId of the sequence task that owns the given test item, through the
        /// SequenceTask navigation, without loading either entity.
        /// </summary>
        public async Task<Guid?> GetFilialIdAsync(Guid testItemId)
        {
            try
            {
                return await BuildQuery(m => m.Id == testItemId)
                                .Select(m => m.SequenceTask.FilialId)
                                .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Loads the owning SequenceTask entity of a test item; the result is null when no item has
        /// that id.
        /// </summary>
        public async Task<SequenceTask> GetSequenceTaskAsync(Guid testItemId)
        {
            try
            {
                return await BuildQuery(m => m.Id == testItemId)
                                .Select(m => m.SequenceTask)
                                .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Gives the number for a new item in a sequence task: one more than the highest Num
        /// already used there.
        /// </summary>
        public async Task<int> GetNextNumberAsync(Guid sequenceTaskId)
        {
            try
            {
                var result = await BuildQuery(m => m.SequenceTaskId == sequenceTaskId)
                                .MaxAsync(x => x.Num);
                // Max over the nullable Num yields null when the task has no items or none has a
                // number, so the default of zero makes the first item 1; if the highest number is
                // 7, the result is 8.
                return result.GetValueOrDefault() + 1;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Finds the id of the item with a given number inside a sequence task; rows whose Num is
        /// null never match.
        /// </summary>
        public async Task<Guid> GetIdByNumberAsync(Guid sequenceTaskId, int Number)
        {
            try
            {
                // With no match, FirstOrDefault returns Guid.Empty rather than null, so callers
                // must compare against that value; with several matches, the query has no ordering
                // to fix which one comes back.
                return await BuildQuery(m => (m.SequenceTaskId == sequenceTaskId) && 
                                            (m.Num.HasValue && m.Num.Value == Number))
                                .Select(m => m.Id)
                                .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one page of items for a table view; the caller supplies the filter, the ordering
        /// and skip and take, which BuildQuery applies.
        /// </summary>
        public async Task<IReadOnlyList<QmSequenceTestItemTable>> GetSequenceTestItemsAsync(Expression<Func<SequenceTestItem, bool>> predicate,
                                                                                            Func<IQueryable<SequenceTestItem>, IOrderedQueryable<SequenceTestItem>> orderBy,
                                                                                            int skip,
                                                                                            int take)
        {
            try
            {
                // The answer count is part of the projection, so the database computes it and the
                // Answers collection is never loaded.
                var data = await BuildQuery(predicate, orderBy, skip: skip, take: take)
                                    .Select(m => new QmSequenceTestItemTable(m.Id, m.Num, m.Name, m.TestItemType, m.SequenceTaskId, m.UserHasChanged, m.DateOfChange, m.Answers.Count()))
                                    .ToListAsync();

                return data;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one page of items, each with the graph edges of its answers under the given
        /// sequence option, for showing where each answer leads.
        /// </summary>
        public async Task<IReadOnlyList<QmSequenceTestItemAndGraph>> GetSequenceTestItemsAndGraphAsync(Guid sequenceOptionId,
                                                                                                      Expression<Func<SequenceTestItem, bool>> predicate,
                                                                                                      Func<IQueryable<SequenceTestItem>, IOrderedQueryable<SequenceTestItem>> orderBy,
                                                                                                      int skip,
                                                                                                      int take)
        {
            try
            {
                // For each item, the nested query keeps only the graph rows of this option whose
                // answer belongs to the item, then left-joins each row to the test item named by
                // NextTestItemId.
                var data = await BuildQuery(predicate, orderBy, skip: skip, take: take)
                                    .Select(m => new QmSequenceTestItemAndGraph(m.Id,
                                                                                m.Num,
                                                                                m.Name,
                                                                                m.TestItemType,
                                                                                m.SequenceTaskId,
                                                                                m.UserHasChanged,
                                                                                m.DateOfChange,
                                                                                _dbContext.SequenceGraphs
                                                                                .Where(x => (x.SequenceOptionId == sequenceOptionId) && (x.SequenceAnswer.SequenceTestItemId == m.Id))
                                                                                .GroupJoin(_dbContext.SequenceTestItems,
                                                                                           graph => graph.NextTestItemId,
                                                                                           testitem => (Guid?)testitem.Id,
                                                                                           (graph, testitem) => new { graph, testitem })
                                                                                .SelectMany(res => res.testitem.DefaultIfEmpty(),
                                                                                            (gr, ti) => new QmSequenceGraph(gr.graph.Id,
                                                                                                                         gr.graph.SequenceAnswer.Num,
                                                                                                                         gr.graph.SequenceAnswer.Name,
                                                                                                                         gr.graph.SequenceAnswer.Numeric,
                                                                                                                         gr.graph.SequenceAnswer.Prec,
                                                                                                                         gr.graph.Ball,
                                                                                                                         gr.graph.Message,
                                                                                                                         gr.graph.NextTestItemId,
                                                                                                                         ti.Num,
                                                                                                                         gr.graph.Operand,
                                                                                                                         gr.graph.UserHasChanged,
                                                                                                                         gr.graph.DateOfChange))
                                                                                .ToList()))
                                    .ToListAsync();

                return data;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the same item-and-graph projection as the paged method, but for one item by id;
        /// the result is null when no item has that id.
        /// </summary>
        public async Task<QmSequenceTestItemAndGraph> GetSequenceTestItemAndGraphAsync(Guid sequenceOptionId,
                                                                                       Guid sequenceTestItemId)
        {
            try
            {
                // The nested graph query repeats the one in the paged method, so a change to how
                // edges or target numbers are built has to be made in both places.
                var qmSequenceTestItemAndGraph = await BuildQuery(x => x.Id == sequenceTestItemId)
                                                    .Select(m => new QmSequenceTestItemAndGraph(m.Id,
                                                                                                m.Num,
                                                                                                m.Name,
                                                                                                m.TestItemType,
                                                                                                m.SequenceTaskId,
                                                                                                m.UserHasChanged,
                                                                                                m.DateOfChange,
                                                                                                _dbContext.SequenceGraphs
                                                                                                .Where(x => (x.SequenceOptionId == sequenceOptionId) && (x.SequenceAnswer.SequenceTestItemId == m.Id))
                                                                                                .GroupJoin(_dbContext.SequenceTestItems,
                                                                                                           graph => graph.NextTestItemId,
                                                                                                           testitem => (Guid?)testitem.Id,
                                                                                                           (graph, testitem) => new { graph, testitem })
                                                                                                .SelectMany(res => res.testitem.DefaultIfEmpty(),
                                                                                                            (gr, ti) => new QmSequenceGraph(gr.graph.Id,
                                                                                                                                         gr.graph.SequenceAnswer.Num,
                                                                                                                                         gr.graph.SequenceAnswer.Name,
                                                                                                                                         gr.graph.SequenceAnswer.Numeric,
                                                                                                                                         gr.graph.SequenceAnswer.Prec,
                                                                                                                                         gr.graph.Ball,
                                                                                                                                         gr.graph.Message,
                                                                                                                                         gr.graph.NextTestItemId,
                                                                                                                                         ti.Num,
                                                                                                                                         gr.graph.Operand,
                                                                                                                                         gr.graph.UserHasChanged,
                                                                                                                                         gr.graph.DateOfChange))
                                                                                                .ToList()))
                                                    .FirstOrDefaultAsync();

                return qmSequenceTestItemAndGraph;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the basic fields of one item without answers or graph data, or null when the id
        /// is not found.
        /// </summary>
        public async Task<QmSequenceTestItem> GetSequenceTestItemAsync(Guid id)
        {
            try
            {
                return await BuildQuery(m => m.Id == id)
                    .Select(m => new QmSequenceTestItem(m.Id, m.Num, m.Name, m.TestItemType, m.SequenceTaskId, m.UserHasChanged, m.DateOfChange))
                    .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads complete SequenceTestItem entities with their Answers for a set of ids, for
        /// callers that need the entities themselves rather than a projection.
        /// </summary>
        public async Task<IReadOnlyList<SequenceTestItem>> GetSequenceTestItemsFullDataSetAsync(IEnumerable<Guid> ids)
        {
            try
            {
                // Answers is the only navigation included, so other navigations such as
                // SequenceTask are not loaded by this query.
                var includes = new List<Expression<Func<SequenceTestItem, object>>>
                {
                    m => m.Answers                   
                };

                // ids.Contains is translated into a set filter on Id; ids that match no row are
                // skipped, and an empty set gives an empty list.
                return await BuildQuery(m => ids.Contains(m.Id), includes: includes)
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
