/*
 * Extends the UserSubscription base repository with one query mapping a user id to an array of
 * ids.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of UserSubscription records.
/// </summary>
public interface IUserSubscriptionRepository : IBaseRepository<UserSubscription>
{
    Task<Guid[]> GetUserSubscriptionIdsAsync(Guid userId);
}
