/*
 * Adds answer queries scoped by question or by document to the base contract. It also adds
 * per-question numbering and counting, and a paged, filtered, ordered listing.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Answer records.
/// </summary>
public interface IAnswerRepository : IBaseRepository<Answer>
{
    /// <summary>
    /// The only synchronous member this interface declares itself.
    /// </summary>
    Question GetQuestionByAnswerId(Guid id);
    Task<int> GetNextNumberAsync(Guid questionId);
    Task<IReadOnlyList<Answer>> GetQuestionAnswersAsync(Guid questionId);
    /// <summary>
    /// Question-keyed overload beside the inherited predicate-based CountAsync.
    /// </summary>
    Task<int> CountAsync(Guid questionId);
    Task<IReadOnlyList<Answer>> GetAnswersByDocumentIdAsync(Guid documentId);
    Task<IReadOnlyList<Answer>> GetAnswersAsync(System.Linq.Expressions.Expression<Func<Answer, bool>> predicate, Func<IQueryable<Answer>, IOrderedQueryable<Answer>> orderBy, int skip, int take);
}
