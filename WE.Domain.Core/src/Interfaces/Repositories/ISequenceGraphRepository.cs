/*
 * Declares SequenceGraph access. It covers bulk add and delete, an existence check for a sequence
 * option and answer pair, paged reads, and an id lookup.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of SequenceGraph records.
/// </summary>
public interface ISequenceGraphRepository : IBaseRepository<SequenceGraph>
{
    /// <summary>
    /// Deletes by a sequence of option ids.
    /// </summary>
    Task DeleteByOptionIdsAsync(IEnumerable<Guid> ids);
    Task<bool> IsExistsAnswerInGraphAsync(Guid sequenceOptionId, Guid sequenceAnswerId);
    /// <summary>
    /// Takes the graphs to add together with a userHasChanged string.
    /// </summary>
    Task AddSequenceGraphsAsync(IEnumerable<SequenceGraph> graphs, string userHasChanged);
    Task<IReadOnlyList<QmSequenceGraph>> GetSequenceAnswerInGraphRecordsAsync(Expression<Func<SequenceGraph, bool>> predicate, Func<IQueryable<SequenceGraph>, IOrderedQueryable<SequenceGraph>> orderBy, int skip, int take);
    /// <summary>
    /// Both ids are nullable, and the result is an array of ids.
    /// </summary>
    Task<Guid[]> GetSequenceGraphIdsAsync(Guid? sequenceOptionId, Guid? sequenceTestItemId);
}
