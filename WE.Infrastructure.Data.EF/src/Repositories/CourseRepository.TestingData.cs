/*
 * Loads one course's testing settings as a read-only query model, projecting course, testing
 * regulation and filial fields through a single query.
 */
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed partial class CourseRepository : ReferenceFilialRepository<Domain.Core.Entities.Program>, ICourseRepository
{
    public async Task<QmCourseTestingData?> GetCourseTestingDataAsync(Guid id)
    {
        // Returns null when no course matches the id. Component types from the course's modules
        // are de-duplicated, and only the ticket count is read, not the tickets themselves.
        return await BuildQuery(m => m.Id == id).Select(m => new QmCourseTestingData(m.Id, m.Name, m.RequiredTesting, m.IntermediateAttestation, m.TestingRegulationId, m.TestingRegulation.Name, m.TestingRegulation.HideRemainingTime, m.TestingRegulation.NextTesting, m.FilialId, m.Filial.Name,
            m.Modules.Select(x => x.Module.ComponentType).Distinct().ToList(), m.Tickets.Count())).FirstOrDefaultAsync();
    }
}
