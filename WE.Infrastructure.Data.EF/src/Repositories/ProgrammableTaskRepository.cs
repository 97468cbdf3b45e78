/*
 * Reads programmable tasks through EF Core, turning each result into a query model inside the
 * database query so that only the listed fields, the filial's name and, for the table view, module
 * and option counts are fetched. Each read method passes a filter to the query builders inherited
 * from the base class and then projects the rows. The full-data-set read instead returns the
 * entity itself, with its options and their variables loaded.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class ProgrammableTaskRepository : ReferenceFilialRepository<ProgrammableTask>, IProgrammableTaskRepository
    {
        public ProgrammableTaskRepository(WeContext dbContext) : base(dbContext) { }

        /// <summary>
        /// Paged table listing: the filter, the optional ordering and the skip and take values go
        /// straight to BuildQuery, and orderBy may be null.
        /// </summary>
        public async Task<IReadOnlyList<QmProgrammableTaskTable>> GetProgrammableTasksAsync(Expression<Func<ProgrammableTask, bool>> predicate,
            Func<IQueryable<ProgrammableTask>, IOrderedQueryable<ProgrammableTask>>? orderBy, int skip, int take)
        {
            return await BuildQuery(predicate, orderBy, null, true, skip, take)
                .Select(m => new QmProgrammableTaskTable(
                   m.Id,
                   m.Num,
                   m.Name,
                   m.Internal,
                   m.FilialId,
                   m.Filial.Name,
                   m.UserHasChanged,
                   m.DateOfChange,
                   m.Modules.Count(),
                   m.Options.Count()
                   )).ToListAsync();
        }

        public async Task<QmProgrammableTask?> GetProgrammableTaskAsync(Guid id)
        {
            // FirstOrDefaultAsync yields null when no task has this id.
            return await BuildQuery(m => m.Id == id)
                .Select(m => new QmProgrammableTask(
                   m.Id,
                   m.Num,
                   m.Name,
                   m.Internal,
                   m.FilialId,
                   m.Filial.Name,
                   m.UserHasChanged,
                   m.DateOfChange
                   )).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same shape as the single read, plus the Algorithm field.
        /// </summary>
        public async Task<QmProgrammableTaskExtended?> GetProgrammableTaskExtendedAsync(Guid id)
        {
            return await BuildQuery(m => m.Id == id)
                .Select(m => new QmProgrammableTaskExtended(
                   m.Id,
                   m.Num,
                   m.Name,
                   m.Internal,
                   m.FilialId,
                   m.Filial.Name,
                   m.UserHasChanged,
                   m.DateOfChange,
                   m.Algorithm
                   )).FirstOrDefaultAsync();
        }

        public async Task<IReadOnlyList<QmProgrammableTask>> GetProgrammableTasksAsync(IEnumerable<Guid> ids)
        {
            // EF Core turns ids.Contains into a set filter, so an empty ids gives an empty list.
            return await BuildQuery(m => ids.Contains(m.Id))
                .Select(m => new QmProgrammableTask(
                   m.Id,
                   m.Num,
                   m.Name,
                   m.Internal,
                   m.FilialId,
                   m.Filial.Name,
                   m.UserHasChanged,
                   m.DateOfChange
                   )).ToListAsync();
        }

        public async Task<ProgrammableTask?> GetProgrammableTaskFullDataSetAsync(Guid id)
        {
            try
            {

                // Include with ThenInclude loads the Options collection and each option's
                // Variables together with the task.
                return await BuildQuery2(m => m.Id == id,
                    incl: source => source
                    .Include(q => q.Options).ThenInclude(q => q.Variables)
                    ).FirstOrDefaultAsync();

            }
            catch
            {
                // Rethrows the exception unchanged and keeps its original stack trace.
                throw;
            }
        }
    }
}
