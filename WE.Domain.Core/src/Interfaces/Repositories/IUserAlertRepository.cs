/*
 * Adds per-user alert operations to the log store, keyed by user name: the unread count, up to a
 * given number of unread alerts (25 if omitted), and a page of alert rows chosen by predicate,
 * ordering, skip and take. It also has a call that takes a set of alert ids and a viewed flag.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of UserAlert records.
/// </summary>
public interface IUserAlertRepository : ILogRepository<UserAlert>
{
    Task<int> GetUnreadCountAsync(string userName);
    Task ReadAsync(IEnumerable<Guid> ids, Boolean viewed);
    Task<IReadOnlyList<QmUserAlert>> GetUnreadAsync(string userName, Int32 сount = 25);
    Task<IReadOnlyList<QmUserAlertTable>> GetAlertsAsync(System.Linq.Expressions.Expression<Func<UserAlert, Boolean>> predicate, Func<IQueryable<UserAlert>, IOrderedQueryable<UserAlert>> orderBy, Int32 skip, Int32 take);
}
