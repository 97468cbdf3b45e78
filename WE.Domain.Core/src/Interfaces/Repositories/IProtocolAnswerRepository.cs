/*
 * Declares ProtocolAnswer access on top of IReferenceRepository<ProtocolAnswer>, with a read per
 * question and a paged predicate query.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ProtocolAnswer records.
/// </summary>
public interface IProtocolAnswerRepository : IReferenceRepository<ProtocolAnswer>
{
    /// <summary>
    /// Returns entities in a mutable IList, keyed by question id.
    /// </summary>
    Task<IList<ProtocolAnswer>> GetAnswersByQuestionIdAsync(Guid questionId);
    /// <summary>
    /// orderBy may be null.
    /// </summary>
    Task<IReadOnlyList<QmProtocolAnswer>> GetProtocolAnswersAsync(Expression<Func<ProtocolAnswer, bool>> predicate, Func<IQueryable<ProtocolAnswer>, IOrderedQueryable<ProtocolAnswer>>? orderBy, int skip, int take);
}
