/*
 * Declares TicketQuestion access with a filial lookup, numbering per ticket and a paged predicate
 * query.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of TicketQuestion records.
/// </summary>
public interface ITicketQuestionRepository : IBaseRepository<TicketQuestion>
{
    /// <summary>
    /// The result type is nullable.
    /// </summary>
    Task<Guid?> GetFilialIdAsync(Guid id);
    /// <summary>
    /// Keyed by the ticket id, not a ticket question id.
    /// </summary>
    Task<int> GetNextNumberAsync(Guid ticketId);
    Task<IReadOnlyList<QmTicketQuestionTable>> GetTicketQuestionsAsync(Expression<Func<TicketQuestion, bool>> predicate, Func<IQueryable<TicketQuestion>, IOrderedQueryable<TicketQuestion>> orderBy, int skip, int take);
}
