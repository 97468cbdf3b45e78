/*
 * Reads and deletes the rows that link a module to programmable tasks, building every read through
 * BuildQuery with a filter expression. Four read methods project each row into the same
 * twelve-field QmModuleComponent, drawing task number, name, flags, filial and option count from
 * the linked task. Two others return QmModuleComponentExtended, the task id, group, item-in-test
 * value and the ids of the task's options, for one module or for calculation-task modules of a
 * program. The remaining reads return whole entities. Deletion is either one set-based statement
 * for a whole module or a load-then-delete of one module/task pair.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class ModuleProgrammableTaskRepository : BaseRepository<ModuleProgrammableTask>,
                                                             IModuleProgrammableTaskRepository
    {
        public ModuleProgrammableTaskRepository(WeContext dbContext) : base(dbContext)
        {
        }

        public async Task<Guid?> GetFilialIdAsync(Guid moduleProgrammableTaskId)
        {
            // The catch only rethrows with a bare throw, so the original exception and its stack
            // trace reach the caller unchanged; the same pattern wraps every method below.
            try
            {
                // The projection reaches through the Module navigation so only the filial id
                // column is selected, not the whole row.
                return await BuildQuery(m => m.Id == moduleProgrammableTaskId)
                            .Select(m => m.Module.FilialId)
                            .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <inheritdoc />

        public async Task DeleteByModuleIdAsync(Guid moduleId)
        {
            try
            {
                // The Z.EntityFramework.Plus DeleteAsync runs a single DELETE in the database
                // straight away, without loading rows or waiting for SaveChanges, so entities
                // already tracked by this context are not updated by it.
                await _dbContext.ModuleProgrammableTasks
                                .Where(x => x.ModuleId == moduleId)
                                .DeleteAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <inheritdoc />
        public async Task<IReadOnlyList<QmModuleComponent>> GetModuleProgrammableTasksAsync(Expression<Func<ModuleProgrammableTask, bool>> predicate,
                                                                                            Func<IQueryable<ModuleProgrammableTask>, IOrderedQueryable<ModuleProgrammableTask>> orderBy,
                                                                                            int skip,
                                                                                            int take)
        {
            try
            {
                // Filtering, ordering and the skip/take page are all handed to BuildQuery before
                // projecting, so paging applies to entities and the projection runs on just that
                // page.
                var query = BuildQuery(predicate, orderBy, skip: skip, take: take);

                // The whole constructor call is translated to SQL; Options.Count() becomes a count
                // per row in the query rather than loading the options, and the ! operators only
                // silence nullability warnings.
                return await query
                            .Select(m => new QmModuleComponent(m.Id,
                                                               m.ProgrammableTaskId,
                                                               m.ProgrammableTask!.Num,
                                                               m.ProgrammableTask.Name,
                                                               m.ProgrammableTask.Internal,
                                                               m.ProgrammableTask.FilialId,
                                                               m.ProgrammableTask.Filial!.Name,
                                                               m.Grp,
                                                               m.ItemInTest,
                                                               m.ProgrammableTask.Options.Count(),
                                                               m.UserHasChanged,
                                                               m.DateOfChange))
                            .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<QmModuleComponent?> GetModuleProgrammableTaskAsync(Guid moduleId, Guid programmableTaskId)
        {
            try
            {
                // Matches at most one module/task pair; FirstOrDefaultAsync yields null when the
                // pair is not linked.
                return await BuildQuery(x => x.ModuleId == moduleId && x.ProgrammableTaskId == programmableTaskId)
                            .Select(m => new QmModuleComponent(m.Id,
                                                               m.ProgrammableTaskId,
                                                               m.ProgrammableTask!.Num,
                                                               m.ProgrammableTask.Name,
                                                               m.ProgrammableTask.Internal,
                                                               m.ProgrammableTask.FilialId,
                                                               m.ProgrammableTask.Filial!.Name,
                                                               m.Grp,
                                                               m.ItemInTest,
                                                               m.ProgrammableTask.Options.Count(),
                                                               m.UserHasChanged,
                                                               m.DateOfChange))
                            .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <inheritdoc />
        public async Task<IList<QmModuleComponent>> GetModuleProgrammableTasksAsync(Guid moduleid)
        {
            try
            {
                // Same projection as the paged overload, but with no order or paging, so every
                // task row of the module is returned.
                return await BuildQuery(m => m.ModuleId == moduleid)
                            .Select(m => new QmModuleComponent(m.Id,
                                                               m.ProgrammableTaskId,
                                                               m.ProgrammableTask!.Num,
                                                               m.ProgrammableTask.Name,
                                                               m.ProgrammableTask.Internal,
                                                               m.ProgrammableTask.FilialId,
                                                               m.ProgrammableTask.Filial!.Name,
                                                               m.Grp,
                                                               m.ItemInTest,
                                                               m.ProgrammableTask.Options.Count(),
                                                               m.UserHasChanged,
                                                               m.DateOfChange))
                            .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmModuleComponent>> GetModuleProgrammableTasksInGroupAsync(Guid moduleid, string grpName)
        {
            try
            {
                // The group test is a plain equality, so a null or differently cased grpName
                // matches only rows whose Grp compares equal under the database's own comparison
                // rules.
                return await BuildQuery(m => m.ModuleId == moduleid && m.Grp == grpName)
                            .Select(m => new QmModuleComponent(m.Id,
                                                               m.ProgrammableTaskId,
                                                               m.ProgrammableTask!.Num,
                                                               m.ProgrammableTask.Name,
                                                               m.ProgrammableTask.Internal,
                                                               m.ProgrammableTask.FilialId,
                                                               m.ProgrammableTask.Filial!.Name,
                                                               m.Grp,
                                                               m.ItemInTest,
                                                               m.ProgrammableTask.Options.Count(),
                                                               m.UserHasChanged,
                                                               m.DateOfChange))
                            .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<ModuleProgrammableTask>> GetModuleProgrammableTasksAsync(Guid id, Guid moduleid, string grp)
        {
            try
            {
                // Starting from a true predicate lets the And below reduce to just the id test.
                var predicate = PredicateBuilder.True<ModuleProgrammableTask>();
                // The result matches the row whose Id equals id; for example with grp "A" it also
                // matches every row of moduleid in group "A", and with a blank grp only the single
                // id row.
                predicate = predicate.And(m => m.Id == id);

                if (!string.IsNullOrWhiteSpace(grp))
                {
                    // Or widens the filter rather than narrowing it, so rows from the group are
                    // returned even when their Id differs from id.
                    predicate = predicate.Or(m => m.ModuleId == moduleid && m.Grp == grp);
                }

                return await BuildQuery(predicate)
                            .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<ModuleProgrammableTask>> GetModuleProgrammableTasksAsync(Guid moduleid, IEnumerable<Guid> ids, IEnumerable<string> grps)
        {
            try
            {
                // Both collections are turned into IN lists in SQL; a row with a null or empty Grp
                // can only be picked up through ids, and group matches are limited to moduleid
                // while id matches are not.
                return await BuildQuery(m => ids.Contains(m.Id) || (!string.IsNullOrEmpty(m.Grp) && m.ModuleId == moduleid && grps.Contains(m.Grp)))
                            .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleProgrammableTaskTestDataAsync(Guid moduleId)
        {
            try
            {
                // Each result carries the option ids of the linked task as a list, built from the
                // related Options inside the same query.
                return await BuildQuery(m => m.ModuleId == moduleId)
                            .Select(m => new QmModuleComponentExtended(m.ProgrammableTaskId,
                                                                       m.Grp,
                                                                       m.ItemInTest,
                                                                       m.ProgrammableTask!.Options.Select(x => x.Id).ToList()))
                            .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleProgrammableTaskTestDataAsync(Guid programId, string? moduleName)
        {
            try
            {
                var predicate = PredicateBuilder.True<ModuleProgrammableTask>();
                // Count != 0 keeps rows whose module is linked to programId through its Programs
                // collection, and only modules of the CalculationTask type are considered.
                predicate = predicate.And(x => x.Module.Programs.Count(x => x.ProgramId == programId) != 0 &&
                                               x.Module.ComponentType == ComponentType.CalculationTask);

                // With a null or empty moduleName no name filter is added, so all matching modules
                // of the program are returned.
                if (!string.IsNullOrEmpty(moduleName))
                {
                    // The argument is trimmed and lowered once in memory, and the column gets the
                    // same Trim().ToLower() in SQL, so " Pump " matches a module named "pump "; a
                    // whitespace-only argument becomes empty and then matches only modules whose
                    // trimmed name is empty.
                    moduleName = moduleName.Trim().ToLower();
                    predicate = predicate.And(x => x.Module.Name.Trim().ToLower() == moduleName);
                }

                // Uses the same extended projection as the module-id overload, so callers get the
                // same shape from either filter.
                return await BuildQuery(predicate)
                            .Select(m => new QmModuleComponentExtended(m.ProgrammableTaskId,
                                                                       m.Grp,
                                                                       m.ItemInTest,
                                                                       m.ProgrammableTask!.Options.Select(x => x.Id).ToList()))
                            .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task DeleteAsync(Guid moduleId, Guid programmableTaskId)
        {
            try
            {
                // The entity is loaded first so the entity-based DeleteAsync can be used instead
                // of a bulk statement.
                var entity = await BuildQuery(x => x.ModuleId == moduleId && x.ProgrammableTaskId == programmableTaskId)
                                        .FirstOrDefaultAsync();

                // When the module/task pair does not exist the method returns without error and
                // deletes nothing.
                if (entity != null)
                {
                    // This calls the overload taking an entity, not this method again; its effect
                    // on the database depends on that overload.
                    await DeleteAsync(entity);
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
