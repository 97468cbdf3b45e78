/*
 * Declares Ticket access with a filial lookup, numbering per program, single and paged reads, and
 * full entity sets by id.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Ticket records.
/// </summary>
public interface ITicketRepository : IBaseRepository<Ticket>
{
    Task<Guid?> GetFilialIdAsync(Guid ticketId);
    /// <summary>
    /// Keyed by program id.
    /// </summary>
    Task<int> GetNextNumberAsync(Guid programId);
    Task<QmTicket> GetTicketAsync(Guid id);
    /// <summary>
    /// Synchronous, keyed by program id, returning a QmTicketTestingData.
    /// </summary>
    QmTicketTestingData GetRandomTicket(Guid programId);
    Task<IReadOnlyList<QmTicketTable>> GetTicketsAsync(Expression<Func<Ticket, bool>> predicate, Func<IQueryable<Ticket>, IOrderedQueryable<Ticket>> orderBy, int skip, int take);
    /// <summary>
    /// Returns entities for the given id sequence.
    /// </summary>
    Task<IReadOnlyList<Ticket>> GetTicketsFullDataSetAsync(IEnumerable<Guid> ids);
}
