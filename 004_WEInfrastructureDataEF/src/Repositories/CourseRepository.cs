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
    /// Skip and take are passed to BuildQuery for paging; null for either of them leaves that limit
    /// out. The module and ticket counts are computed in SQL, not by loading the collections.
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
    /// There is one entry per matching course, not per requested id. Courses without a branch give
    /// null, and several courses on the same branch give repeated values.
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

    /// <summary>
    /// The full Program entities are returned with tickets, their questions and modules loaded, so
    /// callers can walk these navigations without further queries.
    /// </summary>
    public async Task<IReadOnlyList<Program>> GetCoursesFullDataSetAsync(IEnumerable<Guid> ids)
    {
        try
        {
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
    /// Returns the default value when no course has this id.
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
