/*
 * Declares SequenceAnswer access. It covers reads by answer id, a lookup from an answer id to its
 * SequenceTestItem, numbering per test item and a paged predicate query. System types are written
 * fully qualified throughout.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of SequenceAnswer records.
/// </summary>
public interface ISequenceAnswerRepository : IBaseRepository<SequenceAnswer>
{
    /// <summary>
    /// Returns the SequenceTestItem entity for the given answer id.
    /// </summary>
    Task<SequenceTestItem> GetSequenceTestItemByAnswerIdAsync(System.Guid answerId);
    /// <summary>
    /// Keyed by the test item id, not an answer id.
    /// </summary>
    Task<int> GetNextNumberAsync(System.Guid sequenceTestItemId);
    Task<QmSequenceAnswer> GetSequenceAnswerAsync(System.Guid id);
    Task<IReadOnlyList<QmSequenceAnswer>> GetSequenceAnswersAsync(Expression<System.Func<SequenceAnswer, bool>> predicate, System.Func<IQueryable<SequenceAnswer>, IOrderedQueryable<SequenceAnswer>> orderBy, int skip, int take);
}
