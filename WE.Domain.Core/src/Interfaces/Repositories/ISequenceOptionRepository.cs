/*
 * Declares SequenceOption access. It offers asynchronous reads by id, id list and predicate,
 * synchronous file data and full entity reads, numbering per sequence task, and a lookup from an
 * option id to its SequenceTask.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of SequenceOption records.
/// </summary>
public interface ISequenceOptionRepository : IBaseRepository<SequenceOption>
{
    /// <summary>
    /// Keyed by the sequence task id, not an option id.
    /// </summary>
    Task<int> GetNextNumberAsync(Guid sequenceTaskId);
    QmFile GetSequenceOptionFileData(Guid id);
    Task<IReadOnlyList<QmSequenceOption>> GetSequenceOptionsAsync(Expression<Func<SequenceOption, bool>> predicate, Func<IQueryable<SequenceOption>, IOrderedQueryable<SequenceOption>> orderBy, int skip, int take);
    Task<QmSequenceOption> GetSequenceOptionAsync(Guid id);
    Task<IReadOnlyList<QmSequenceOption>> GetSequenceOptionsAsync(IEnumerable<Guid> Ids);
    Task<SequenceTask> GetSequenceTaskByOptionIdAsync(Guid optionId);
    /// <summary>
    /// Synchronous, returning entities for the given id sequence.
    /// </summary>
    IReadOnlyList<SequenceOption> GetSequenceOptionsFullDataSet(IEnumerable<Guid> ids);
}
