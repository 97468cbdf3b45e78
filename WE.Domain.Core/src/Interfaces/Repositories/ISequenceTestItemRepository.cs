/*
 * Declares SequenceTestItem access on top of IReferenceRepository<SequenceTestItem>. Numbering,
 * number-to-id lookup and key name searches take a sequence task id. Paired lookups take a
 * sequence option id together with a test item id.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of SequenceTestItem records.
/// </summary>
public interface ISequenceTestItemRepository : IReferenceRepository<SequenceTestItem>
{
    /// <summary>
    /// term defaults to an empty string.
    /// </summary>
    Task<IReadOnlyList<QmName>> GetKeyNamesAsync(Guid sequenceId, string term = "");
    Task<SequenceTask> GetSequenceTaskAsync(Guid testItemId);
    Task<int> GetNextNumberAsync(Guid sequenceTaskId);
    /// <summary>
    /// Returns a non-nullable Guid for the given task id and number.
    /// </summary>
    Task<Guid> GetIdByNumberAsync(Guid sequenceTaskId, int Number);
    Task<IReadOnlyList<QmSequenceTestItemTable>> GetSequenceTestItemsAsync(Expression<Func<SequenceTestItem, bool>> predicate, Func<IQueryable<SequenceTestItem>, IOrderedQueryable<SequenceTestItem>> orderBy, int skip, int take);
    /// <summary>
    /// Takes a sequence option id and a test item id.
    /// </summary>
    Task<QmSequenceTestItemAndGraph> GetSequenceTestItemAndGraphAsync(Guid sequenceOptionId, Guid sequenceTestItemId);
    Task<QmSequenceTestItem> GetSequenceTestItemAsync(Guid id);
    Task<IReadOnlyList<SequenceTestItem>> GetSequenceTestItemsFullDataSetAsync(IEnumerable<Guid> ids);
}
