/*
 * Declares TestingRegulation access on top of IReferenceFilialRepository<TestingRegulation>,
 * reading query models singly, by id list, or paged through a predicate and ordering function.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of TestingRegulation records.
/// </summary>
public interface ITestingRegulationRepository : IReferenceFilialRepository<TestingRegulation>
{
    Task<QmTestingRegulation> GetTestingRegulationAsync(Guid id);
    Task<IReadOnlyList<QmTestingRegulationTable>> GetTestingRegulationsAsync(Expression<Func<TestingRegulation, bool>> predicate, Func<IQueryable<TestingRegulation>, IOrderedQueryable<TestingRegulation>> orderBy, int skip, int take);
    /// <summary>
    /// Overload keyed by an id sequence instead of a predicate.
    /// </summary>
    Task<IReadOnlyList<QmTestingRegulation>> GetTestingRegulationsAsync(IEnumerable<Guid> ids);
}
