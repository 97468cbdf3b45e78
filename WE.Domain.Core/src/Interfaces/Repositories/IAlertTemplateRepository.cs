/*
 * Adds three things to the base contract: a template lookup by notification event, a paged listing
 * with filter and ordering, and a user's subscription categories given that user's roles.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of AlertTemplate records.
/// </summary>
public interface IAlertTemplateRepository : IBaseRepository<AlertTemplate>
{
    /// <summary>
    /// Returns a query model rather than the entity, declared nullable.
    /// </summary>
    Task<QmAlertTemplate?> GetAsync(NotificationEvent alertEvent);
    Task<IReadOnlyList<AlertTemplate>> GetAlertTemplatesAsync(Expression<Func<AlertTemplate, bool>> predicate, Func<IQueryable<AlertTemplate>, IOrderedQueryable<AlertTemplate>> orderBy, int skip, int take);
    Task<IReadOnlyList<QmUserSubscriptionCategory>> GetUserSubscriptionsAsync(Guid userId, Roles userRoles);
}
