/*
 * Reads testing regulations from the EF context as read-only query models, by one id, by a set of
 * ids, or as a filtered, ordered page. Each method starts from the inherited BuildQuery and ends
 * in a Select projection, so EF Core turns the mapping into SQL that fetches only the listed
 * columns and the joined filial name.
 */
using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore;

using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <summary>
/// Shares its query building with ReferenceFilialRepository and adds only the projections into the
/// Qm models.
/// </summary>
internal sealed class TestingRegulationRepository : ReferenceFilialRepository<TestingRegulation>, ITestingRegulationRepository
{
    public TestingRegulationRepository(WeContext dbContext) : base(dbContext)
    { }

    public async Task<QmTestingRegulation> GetTestingRegulationAsync(Guid id)
    {
        // FirstOrDefaultAsync yields null when no row matches the id. The full model also carries
        // the scoring thresholds and test-run settings that the list projections leave out.
        QmTestingRegulation? result = await BuildQuery(m => m.Id == id)
            .Select(m => new QmTestingRegulation(
                m.Id,
                m.Num,
                m.Name,
                m.Internal,
                m.EvaluationType,
                m.AssessmentType,
                m.TestTime,
                m.NextTesting,
                m.Commission,
                m.ShowHint,
                m.Excellent,
                m.Good,
                m.Satisfactorily,
                m.BoostFactor,
                m.NotFullAnswer,
                m.FinishIfUnsatisfactory,
                m.SetMaxPoint,
                m.HideRemainingTime,
                m.RspType,
                m.ExamRecording,
                m.FilialId,
                m.Filial!.Name,
                m.UserHasChanged!,
                m.DateOfChange
            )).FirstOrDefaultAsync();

        return result;
    }

    public async Task<IReadOnlyList<QmTestingRegulationTable>> GetTestingRegulationsAsync(
        Expression<Func<TestingRegulation, bool>> predicate,
        Func<IQueryable<TestingRegulation>, IOrderedQueryable<TestingRegulation>> orderBy, int skip, int take
    )
    {
        // The predicate, ordering and skip/take are handed on to BuildQuery. Programs.Count is
        // computed in the same SQL query as a count subquery, not by loading the programs.
        List<QmTestingRegulationTable>? result = await BuildQuery(predicate, orderBy, skip: skip, take: take)
            .Select(m => new QmTestingRegulationTable(
                m.Id,
                m.Num,
                m.Name,
                m.Internal,
                m.EvaluationType,
                m.TestTime,
                m.NextTesting,
                m.FilialId,
                m.Filial!.Name,
                m.UserHasChanged!,
                m.DateOfChange,
                m.Programs.Count
            )).ToListAsync();

        return result;
    }

    public async Task<IReadOnlyList<QmTestingRegulation>> GetTestingRegulationsAsync(IEnumerable<Guid> ids)
    {
        // EF Core translates ids.Contains into an IN list, so an empty ids sequence returns an
        // empty list.
        List<QmTestingRegulation>? result = await BuildQuery(m => ids.Contains(m.Id))
            .Select(m => new QmTestingRegulation(
                m.Id,
                m.Num,
                m.Name,
                m.Internal,
                m.EvaluationType,
                m.TestTime,
                m.NextTesting,
                m.FilialId,
                m.Filial!.Name,
                m.UserHasChanged!,
                m.DateOfChange
            )).ToListAsync();

        return result;
    }
}
