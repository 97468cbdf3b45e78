/*
 * Declares GradeStatistic access: a bulk delete keyed by module ids and a lookup by user id and
 * module id.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of GradeStatistic records.
/// </summary>
public interface IGradeStatisticRepository : IBaseRepository<GradeStatistic>
{
    Task DeleteGradeStatisticAsync(IEnumerable<Guid> moduleIds);
    /// <summary>
    /// The result type is not nullable.
    /// </summary>
    Task<GradeStatistic> GetAsync(Guid userid, Guid moduleid);
}
