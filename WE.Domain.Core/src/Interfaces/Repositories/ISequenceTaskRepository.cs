/*
 * Declares SequenceTask access on top of IReferenceFilialRepository<SequenceTask>, reading query
 * models singly, by id list or paged.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of SequenceTask records.
/// </summary>
public interface ISequenceTaskRepository : IReferenceFilialRepository<SequenceTask>
{
    /// <summary>
    /// Both predicate and orderBy are nullable.
    /// </summary>
    Task<IReadOnlyList<QmSequenceTaskTable>> GetSequenceTasksAsync(Expression<Func<SequenceTask, bool>>? predicate, Func<IQueryable<SequenceTask>, IOrderedQueryable<SequenceTask>>? orderBy, int skip, int take);
    /// <summary>
    /// The result type is nullable.
    /// </summary>
    Task<QmSequenceTask?> GetSequenceTaskAsync(Guid id);
    Task<IReadOnlyList<QmSequenceTask>> GetSequenceTasksAsync(IEnumerable<Guid> ids);
}
