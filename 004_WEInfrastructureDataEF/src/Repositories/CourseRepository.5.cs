using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Interfaces.Repositories;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.QueryModels;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed partial class CourseRepository : ReferenceFilialRepository<Program>, ICourseRepository
{
    /// <summary>
    /// The id sequence is translated into an IN filter. An empty sequence gives an empty list, and
    /// ids with no matching course are omitted.
    /// </summary>
    public async Task<IReadOnlyList<QmCourse>> GetByIdsAsync(IEnumerable<Guid> ids)
    {
        return await BuildQuery(m => ids.Contains(m.Id)).Select(m => new QmCourse
        {
            Id = m.Id,
            Name = m.Name,
            DateOfStart = m.DateOfStart
        }).ToListAsync();
    }

    /// <summary>
    /// predicate and orderBy may be null, and skip and take bound the page. Module and ticket
    /// counts are computed within the same query, so no navigation collections are loaded.
    /// </summary>
    public async Task<IReadOnlyList<QmCourseTable>> GetListAsync(Expression<Func<Program, bool>>? predicate,
        Func<IQueryable<Program>, IOrderedQueryable<Program>>? orderBy, int? skip, int? take)
    {
        return await BuildQuery(predicate, orderBy, null, true, skip, take).Select(m => new QmCourseTable(
            m.Id,
            m.Num,
            m.Name,

            m.TestingRegulationId,
            m.TestingRegulation!.Name,

            m.Internal,
            m.IncludeInControlAll,
            m.AvailableForLearning,
            m.ShowProtocol,
            m.RequiredTesting,
            m.IntermediateAttestation,
            m.IntermediateAttestationBall,

            m.DepartmentId,
            m.Department!.Name,

            m.FilialId,
            m.Filial!.Name,

            m.UserHasChanged,
            m.DateOfChange,

            m.Modules.Count(),
            m.Tickets.Count()
        )).ToListAsync();
    }

    /// <summary>
    /// Returns null when no course has this id, despite the non-nullable signature.
    /// </summary>
    public async Task<QmCourseTrainingData> GetTrainingDataAsync(Guid id)
    {
        return await BuildQuery(m => m.Id == id).Select(m =>
                new QmCourseTrainingData(m.Id, m.RequiredTesting, m.IntermediateAttestation, m.AvailableForLearning,
                    m.IntermediateAttestationBall))
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// FirstOrDefaultAsync yields null when no course matches the id, even though the return type
    /// is not marked nullable. The null-forgiving operators only quiet the compiler; inside the
    /// projection, a missing ReportConfiguration is handled by the query translation.
    /// </summary>
    public async Task<QmCourseTheoryReport> GetTheoryReportAsync(Guid id)
    {
        return await BuildQuery(m => m.Id == id).Select(m =>
                new QmCourseTheoryReport(m.Id, m.ReportConfiguration!.IsFontOfYears,
                    m.ReportConfiguration!.ShowCommissionMembers,
                    m.ReportConfiguration!.ShowStudentInSeparatedGroup, m.ReportConfiguration!.ShowTestingCertificate,
                    m.ReportConfiguration!.ShowTicketInReport))
            .FirstOrDefaultAsync();
    }
}
