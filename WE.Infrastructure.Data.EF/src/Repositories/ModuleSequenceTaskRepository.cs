/*
 * Reads and deletes the rows that link modules to sequence tasks, using Entity Framework Core.
 * Each read passes a filter to BuildQuery and, for most methods, projects in the database into
 * QmModuleComponent (task number, name, filial name and option count) or QmModuleComponentExtended
 * (option ids), so navigation properties become joins rather than loaded entities. Filters built
 * at run time are assembled with PredicateBuilder. Single deletes load the row and hand it to the
 * base DeleteAsync, while deleting by module uses a set-based Z.EntityFramework.Plus statement.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <summary>
/// Модуль / звдания
/// </summary>
internal sealed class ModuleSequenceTaskRepository : BaseRepository<ModuleSequenceTask>, IModuleSequenceTaskRepository
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dbContext"></param>
    public ModuleSequenceTaskRepository(WeContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Получить завода
    /// </summary>
    /// <param name="moduleSequenceTaskId"></param>
    /// <returns></returns>
    public async Task<Guid?> GetFilialIdAsync(Guid moduleSequenceTaskId)
    {
        try
        {
            // The filial is taken from the owning module, not from the sequence task, and the
            // navigation is translated into a join, so no entity is materialized.
            return await BuildQuery(m => m.Id == moduleSequenceTaskId)
                .Select(m => m.Module.FilialId)
                .FirstOrDefaultAsync();

        }
        catch
        {
            throw;
        }
    }


    /// <summary>
    /// Станица модуля
    /// </summary>
    /// <param name="predicate"></param>
    /// <param name="orderBy"></param>
    /// <param name="skip"></param>
    /// <param name="take"></param>
    /// <returns></returns>
    public async Task<IReadOnlyList<QmModuleComponent>> GetModuleSequenceTasksAsync(
        Expression<Func<ModuleSequenceTask, bool>> predicate,
        Func<IQueryable<ModuleSequenceTask>, IOrderedQueryable<ModuleSequenceTask>> orderBy,
        int skip,
        int take)
    {
        // Skip and take are applied after the predicate and ordering, so skip 20 with take 10
        // yields rows 21 to 30 of the ordered set. The option count becomes a per-row subquery.
        return await BuildQuery(predicate, orderBy, skip: skip, take: take)
                .Select(m => new QmModuleComponent(
                    m.Id,
                    m.SequenceTaskId,
                    m.SequenceTask.Num,
                    m.SequenceTask.Name,
                    m.SequenceTask.Internal,
                    m.SequenceTask.FilialId,
                    m.SequenceTask.Filial.Name,
                    m.Grp,
                    m.ItemInTest,
                    m.SequenceTask.Options.Count(),
                    m.UserHasChanged,
                    m.DateOfChange))
                .ToListAsync();
    }

    /// <summary>
    /// Получить задание по id
    /// </summary>
    /// <param name="moduleId"></param>
    /// <param name="sequenceTaskId"></param>
    /// <returns></returns>
    public async Task<QmModuleComponent> GetModuleSequenceTaskAsync(Guid moduleId, Guid sequenceTaskId)
    {
        try
        {
            // A module and task pair is expected to match one link row. If several match, the
            // first one the database returns is used, since no ordering is applied. If none match,
            // the default is returned.
            return await BuildQuery(x => x.ModuleId == moduleId && x.SequenceTaskId == sequenceTaskId)
                                        .Select(m => new QmModuleComponent(
                                            m.Id,
                                            m.SequenceTaskId,
                                            m.SequenceTask.Num,
                                            m.SequenceTask.Name,
                                            m.SequenceTask.Internal,
                                            m.SequenceTask.FilialId,
                                            m.SequenceTask.Filial.Name,
                                            m.Grp,
                                            m.ItemInTest,
                                            m.SequenceTask.Options.Count(),
                                            m.UserHasChanged,
                                            m.DateOfChange))
                                        .FirstOrDefaultAsync();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Получить темы модуля
    /// </summary>
    /// <param name="moduleid"></param>
    /// <returns></returns>
    public async Task<IList<QmModuleComponent>> GetModuleSequenceTasksAsync(Guid moduleid)
    {
        try
        {
            // Returns every link of the module in no particular order, or an empty list when the
            // module has none.
            return await BuildQuery(m => m.ModuleId == moduleid)
                .Select(m => new QmModuleComponent(
                            m.Id,
                            m.SequenceTaskId,
                            m.SequenceTask.Num,
                            m.SequenceTask.Name,
                            m.SequenceTask.Internal,
                            m.SequenceTask.FilialId,
                            m.SequenceTask.Filial.Name,
                            m.Grp,
                            m.ItemInTest,
                            m.SequenceTask.Options.Count(),
                            m.UserHasChanged,
                            m.DateOfChange))
                .ToListAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Список задания из группы 
    /// </summary>
    /// <param name="moduleid"></param>
    /// <param name="grpName"></param>
    /// <returns></returns>
    public async Task<IReadOnlyList<QmModuleComponent>> GetModuleSequenceTasksInGroupAsync(Guid moduleid, string grpName)
    {
        try
        {
            // Grp is compared for equality in SQL, so case sensitivity follows the database
            // collation.
            return await BuildQuery(m => m.ModuleId == moduleid && m.Grp == grpName)
                .Select(m => new QmModuleComponent(
                            m.Id,
                            m.SequenceTaskId,
                            m.SequenceTask.Num,
                            m.SequenceTask.Name,
                            m.SequenceTask.Internal,
                            m.SequenceTask.FilialId,
                            m.SequenceTask.Filial.Name,
                            m.Grp,
                            m.ItemInTest,
                            m.SequenceTask.Options.Count(),
                            m.UserHasChanged,
                            m.DateOfChange))
                .ToListAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }


    /// <summary>
    /// Получить тестовые данные
    /// </summary>
    /// <param name="id"></param>
    /// <param name="moduleid"></param>
    /// <param name="grp"></param>
    /// <returns></returns>
    public async Task<IReadOnlyList<ModuleSequenceTask>> GetModuleSequenceTasksAsync(
        Guid id, Guid moduleid, string grp)
    {
        try
        {
            // Starting from a constant true lets the And and Or calls below be chained without a
            // special first case.
            Expression<Func<ModuleSequenceTask, bool>> predicate = PredicateBuilder.True<ModuleSequenceTask>();

            // The final filter is (true AND Id == id) OR (ModuleId == moduleid AND Grp == grp).
            // The row with the id is therefore returned together with every row of the same module
            // in that group.
            predicate = predicate.And(m => m.Id == id);

            // A null, empty or whitespace grp leaves only the id condition, so at most the single
            // row with that id comes back. With grp "A", the row is returned together with all
            // rows of the module in group "A".
            if (!string.IsNullOrWhiteSpace(grp))
                predicate = predicate.Or(m => m.ModuleId == moduleid && m.Grp == grp);

            return await BuildQuery(predicate).ToListAsync();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Получить задания по id или по группам модуля
    /// </summary>
    /// <param name="moduleid"></param>
    /// <param name="ids"></param>
    /// <param name="grps"></param>
    /// <returns></returns>
    public async Task<IReadOnlyList<ModuleSequenceTask>> GetModuleSequenceTasksAsync(
        Guid moduleid, IEnumerable<Guid> ids, IEnumerable<string> grps)
    {
        try
        {
            // Both collections are translated into SQL IN lists, and a row matched by both
            // branches still appears once. Rows with a null or empty Grp can match only through
            // ids, even if grps contains an empty string. When both collections are empty, the
            // result is empty.
            return await BuildQuery(m => ids.Contains(m.Id) || (!string.IsNullOrEmpty(m.Grp) && m.ModuleId == moduleid && grps.Contains(m.Grp)))
                .ToListAsync();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Получить тестовые данные по программе
    /// </summary>
    /// <param name="programId"></param> <param name="moduleName"></param>
    /// <returns></returns>
    public async Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleSequenceTaskTestDataAsync(
                     Guid programId, string moduleName)
    {

        // The filter begins as always-true, so the optional name condition below can be appended
        // with And.
        Expression<Func<ModuleSequenceTask, bool>> predicate = PredicateBuilder.True<ModuleSequenceTask>();

        // Count() != 0 acts as an existence test: the module must be linked to the program. Only
        // modules whose component type is SequenceTask qualify.
        predicate = predicate.And(x => x.Module.Programs.Where(x => x.ProgramId == programId).Count() != 0
                                    && x.Module.ComponentType == ComponentType.SequenceTask);

        // A null or empty moduleName adds no name condition, so every qualifying module of the
        // program is included.
        if (!string.IsNullOrEmpty(moduleName))
        {
            moduleName = moduleName.Trim().ToLower();

            predicate = predicate.And(x => x.Module.Name.Trim().ToLower() == moduleName);
        }

        // Each result carries the sequence task id, not the link row id, along with the ids of
        // that task's options, collected per row into a list.
        return await BuildQuery(predicate)
                            .Select(m => new QmModuleComponentExtended(
                            m.SequenceTaskId,
                            m.Grp,
                            m.ItemInTest,
                            m.SequenceTask.Options.Select(x => x.Id).ToList()))
                            .ToListAsync();
    }

    /// <summary>
    /// Тест для модуля
    /// </summary>
    /// <param name="moduleId"></param>
    /// <returns></returns>
    public async Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleSequenceTaskTestDataAsync(
                                                    Guid moduleId)
    {
        // Uses the same projection as the program-based overload but filters only by module, with
        // no program or component-type condition.
        return await BuildQuery(m => m.ModuleId == moduleId)
                                        .Select(m => new QmModuleComponentExtended(
                                        m.SequenceTaskId,
                                        m.Grp,
                                        m.ItemInTest,
                                        m.SequenceTask.Options.Select(x => x.Id).ToList()))
                                        .ToListAsync();
    }

    /// <summary>
    /// Удалить задание модуля
    /// </summary>
    /// <param name="moduleId"></param>
    /// <param name="sequenceTaskId"></param>
    public async Task DeleteAsync(Guid moduleId, Guid sequenceTaskId)
    {
        try
        {
            // The row is loaded first so that the base DeleteAsync receives an entity instance. If
            // the pair does not exist, the method does nothing and raises no error.
            var entity = await BuildQuery(x => x.ModuleId == moduleId && x.SequenceTaskId == sequenceTaskId)
                                        .FirstOrDefaultAsync();

            if (entity is not null)
                await DeleteAsync(entity);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// удалить все задания модуля
    /// </summary>
    /// <param name="moduleId"></param>
    /// <returns></returns>
    public async Task DeleteByModuleIdAsync(Guid moduleId)
    {
        try
        {
            // The Z.EntityFramework.Plus DeleteAsync issues one DELETE statement directly, without
            // SaveChanges and without the change tracker. Entities of this module already loaded
            // in the context are not marked deleted and keep their in-memory state. A module with
            // no links deletes nothing.
            await _dbContext.ModuleSequenceTasks
                    .Where(x => x.ModuleId == moduleId)
                    .DeleteAsync();
        }
        catch
        {
            throw;
        }
    }
}
