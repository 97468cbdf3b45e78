/*
 * Reads course data in several shapes: table rows projected to QmCourseTable, filial ids, full
 * Program entities with their tickets, questions and modules, and a flat course tree. The table,
 * filial and entity reads go through the inherited BuildQuery helpers. The tree is built from five
 * separate queries on the module link sets. Each method awaits its query before returning, and
 * none writes to the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using System.Linq.Expressions;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed partial class CourseRepository : ReferenceFilialRepository<Program>, ICourseRepository
{
    public CourseRepository(WeContext dbContext)
        : base(dbContext)
    {

    }

    /// <summary>
    /// Filtering, ordering and paging are passed straight to BuildQuery. The projection runs in the
    /// database, so module and ticket counts arrive as numbers without loading those collections.
    /// </summary>
    public async Task<IReadOnlyList<QmCourseTable>> GetCoursesAsync(Expression<Func<Program, bool>>? predicate,
        Func<IQueryable<Program>, IOrderedQueryable<Program>>? orderBy, int? skip = default, int? take = default)
    {
        try
        {
            return await BuildQuery(predicate, orderBy, null, true, skip, take)
                .Select(m => new QmCourseTable(m.Id, m.Num, m.Name, m.TestingRegulationId,
                    m.TestingRegulation.Name, m.Internal, m.IncludeInControlAll, m.AvailableForLearning,
                    m.ShowProtocol, m.RequiredTesting, m.IntermediateAttestation, m.IntermediateAttestationBall,
                    m.DepartmentId, m.Department.Name,
                    m.FilialId, m.Filial.Name, m.UserHasChanged, m.DateOfChange, m.Modules.Count(), m.Tickets.Count()))
                .ToListAsync();
        }
        catch
        {
            throw;
        }

    }
    /// <summary>
    /// Дерево курса: его модули по порядку номеров и учебные единицы каждого модуля (документы,
    /// тренировки, задания последовательности и расчётные задания).
    /// </summary>
    public async Task<IReadOnlyList<QmCourseTree>> GetCourseTreeAsync(Guid programId)
    {
        // Module rows come first, ordered by their position in the course, with no parent and -1
        // in the type slot. Their last argument is the link's Owner flag, while every child row
        // passes false.
        var tree = await _dbContext.ProgramModules.Where(m => m.ProgramId == programId).OrderBy(m => m.Num)
            .Select(m => new QmCourseTree(m.ModuleId, null, m.Module.Name, m.Module.Internal, -1, m.Owner)).ToListAsync();
        // These module ids drive the four child queries. For a course with no modules the list is
        // empty, so the whole tree comes back empty.
        var ids = tree.Select(m => m.Id).ToList();
        // Children are grouped by kind, then ordered by their own Num across all modules, not per
        // module. For example, if two modules hold documents with Num 2 and Num 1, the Num 1
        // document comes first whichever module holds it. Nesting can only be rebuilt from the
        // parent id.
        tree.AddRange(await _dbContext.ModuleDocuments.Where(m => ids.Contains(m.ModuleId)).OrderBy(m => m.Document.Num)
            .Select(m => new QmCourseTree(m.DocumentId, m.ModuleId, m.Document.Name, m.Document.Internal, (int)ComponentType.Theory, false)).ToListAsync());
        tree.AddRange(await _dbContext.ModuleTrainings.Where(m => ids.Contains(m.ModuleId)).OrderBy(m => m.Training.Num)
            .Select(m => new QmCourseTree(m.TrainingId, m.ModuleId, m.Training.Name, m.Training.Internal, (int)ComponentType.Training, false)).ToListAsync());
        tree.AddRange(await _dbContext.ModuleSequenceTasks.Where(m => ids.Contains(m.ModuleId)).OrderBy(m => m.SequenceTask.Num)
            .Select(m => new QmCourseTree(m.SequenceTaskId, m.ModuleId, m.SequenceTask.Name, m.SequenceTask.Internal, (int)ComponentType.SequenceTask, false)).ToListAsync());
        tree.AddRange(await _dbContext.ModuleProgrammableTasks.Where(m => ids.Contains(m.ModuleId)).OrderBy(m => m.ProgrammableTask.Num)
            .Select(m => new QmCourseTree(m.ProgrammableTaskId, m.ModuleId, m.ProgrammableTask.Name, m.ProgrammableTask.Internal, (int)ComponentType.CalculationTask, false)).ToListAsync());
        return tree;
    }

    /// <summary>
    /// Returns one entry per matching course and keeps null filials. Ids that match no course are
    /// dropped, so the list can be shorter than the input, and its order is not tied to it.
    /// </summary>
    public async Task<IReadOnlyList<Guid?>> GetCoursesFilialIdAsync(IEnumerable<Guid> ids)
    {
        try
        {
            return await BuildQuery(m => ids.Contains(m.Id))
                .Select(p => p.FilialId)
                .ToListAsync();
        }
        catch
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<Program>> GetCoursesFullDataSetAsync(IEnumerable<Guid> ids)
    {
        try
        {
            // Loads each course's tickets with their questions, plus its modules, so callers get
            // full entities rather than a projection.
            Func<IQueryable<Program>, IIncludableQueryable<Program, object>> x = source => source
                .Include(q => q.Tickets)
                .ThenInclude(q => q.Questions)
                .Include(q => q.Modules);
            return await BuildQuery2(m => ids.Contains(m.Id), null, x, true).ToListAsync();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// FirstOrDefaultAsync yields null when no course has the id, despite the non-nullable return
    /// type.
    /// </summary>
    public async Task<QmCourseTable> GetCourseAsync(Guid id)
    {
        try
        {
            return await BuildQuery(m => m.Id == id)
                .Select(m => new QmCourseTable(m.Id, m.Num, m.Name, m.TestingRegulationId,
                    m.TestingRegulation.Name, m.Internal, m.IncludeInControlAll, m.AvailableForLearning,
                    m.ShowProtocol, m.RequiredTesting, m.IntermediateAttestation, m.IntermediateAttestationBall,
                    m.DepartmentId, m.Department.Name,
                    m.FilialId, m.Filial.Name, m.UserHasChanged, m.DateOfChange, m.Modules.Count(), m.Tickets.Count()))
                .FirstOrDefaultAsync();
        }
        catch
        {
            throw;
        }
    }

}
