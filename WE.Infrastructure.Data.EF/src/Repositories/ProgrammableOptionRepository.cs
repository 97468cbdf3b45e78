/*
 * Reads programmable options and their related task, file and variables through the base
 * repository's BuildQuery, mostly projecting into query-model records so only the needed columns
 * are loaded. Each method builds one query from a predicate and, where given, ordering, paging or
 * includes, then runs it synchronously or asynchronously. Single-item lookups return null when no
 * row matches.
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

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class ProgrammableOptionRepository : BaseRepository<ProgrammableOption>, IProgrammableOptionRepository
    {
        public ProgrammableOptionRepository(WeContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>
        /// Follows the option's task navigation inside the query, so the filial id comes from the
        /// related task; null when no option has this id.
        /// </summary>
        public async Task<Guid?> GetFilialIdAsync(Guid optionId)
        {
            try
            {
                return await BuildQuery(m => m.Id == optionId)
                    .Select(m => m.ProgrammableTask.FilialId)
                    .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Numbers options per task: if the task's options carry 1, 2 and 5, the max is 5 and 6 is
        /// returned. The cast to int? makes Max yield null instead of throwing for a task with no
        /// options, so the first option gets 1.
        /// </summary>
        public async Task<int> GetNextNumberAsync(Guid programmableTaskId)
        {
            try
            {
                var maxNumber = await BuildQuery(m => m.ProgrammableTaskId == programmableTaskId)
                    .MaxAsync(x => (int?)x.Num);
                return (maxNumber ?? 0) + 1;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads only the id, file bytes and extension, so the rest of the row is not loaded.
        /// </summary>
        public QmFile GetProgrammableOptionFileData(Guid id)
        {
            try
            {
                return BuildQuery(m => m.Id == id)
                    .Select(m => new QmFile(m.Id, m.FileData, m.FileExtension))
                    .FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Passes the caller's filter, ordering and paging to BuildQuery. The variable count is
        /// part of the projection, so the variable rows themselves are not loaded.
        /// </summary>
        public async Task<IReadOnlyList<QmProgrammableOptionTable>> GetProgrammableOptionsAsync(Expression<Func<ProgrammableOption, bool>> predicate, Func<IQueryable<ProgrammableOption>, IOrderedQueryable<ProgrammableOption>> orderBy, int skip, int take)
        {
            try
            {
                var op = await BuildQuery(predicate, orderBy, take: take, skip: skip).Select(m => new QmProgrammableOptionTable(m.Id,m.Num, m.AllowablePenalty,m.ProgrammableTaskId, m.ProgrammableTask.Name ,m.FileExtension, m.UserHasChanged, m.DateOfChange,
                    m.Variables.Count())).ToListAsync();
                return op;
            }
            catch
            {
                throw;
            }
        }

        public async Task<QmProgrammableOption> GetProgrammableOptionAsync(Guid id)
        {
            try
            {
                return await BuildQuery(m => m.Id == id)
                    .Select(m => new QmProgrammableOption(m.Id, m.Num, m.AllowablePenalty, m.ProgrammableTaskId,
                        m.ProgrammableTask.Name,
                        m.FileExtension, m.UserHasChanged, m.DateOfChange)).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Ids is used as a membership test, so ids with no matching option are simply absent from
        /// the result. The result order is not tied to the input order.
        /// </summary>
        public async Task<IReadOnlyList<QmProgrammableOption>> GetProgrammableOptionsAsync(IEnumerable<Guid> Ids)
        {
            try
            {
                var options = await BuildQuery(x => Ids.Contains(x.Id)).Select(m =>
                    new QmProgrammableOption(m.Id, m.Num, m.AllowablePenalty, m.ProgrammableTaskId,
                        m.ProgrammableTask.Name,
                        m.FileExtension, m.UserHasChanged, m.DateOfChange)).ToListAsync();
                return options;
            }
            catch
            {
                throw;
            }
        }

        public QmProgrammableOptionTestData GetProgrammableOptionTestData(Guid id)
        {
            try
            {
                // Sorts the variables by name inside the projection, so the test data lists them
                // alphabetically together with the task's algorithm.
                return BuildQuery(m => m.Id == id).Select(m => new QmProgrammableOptionTestData(m.ProgrammableTask.Algorithm, m.AllowablePenalty, m.FileExtension, m.FileData, m.Variables.OrderBy(m => m.Name).Select(v => new QmProgrammableVariable(v.Id, v.Name, v.Value, v.Description, v.ShowInTable)).ToList())).FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }

        public async Task<ProgrammableTask> GetProgrammableTaskByOptionIdAsync(Guid optionId)
        {
            try
            {
                // Returns the task entity itself rather than a query model.
                return await BuildQuery(m => m.Id == optionId).Select(m => m.ProgrammableTask).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        public IReadOnlyList<ProgrammableOption> GetProgrammableOptionsFullDataSet(IEnumerable<Guid> ids)
        {
            try
            {
                // Variables are eagerly included, so the returned entities carry their variable
                // collections, unlike the projected reads above.
                var includes = new List<Expression<Func<ProgrammableOption, object>>>
                {
                    m => m.Variables
                };
                return BuildQuery(m => ids.Contains(m.Id), includes: includes).ToList();
            }
            catch
            {
                throw;
            }
        }
    }
}
