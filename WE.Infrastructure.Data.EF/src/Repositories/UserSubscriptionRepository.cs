/*
 * Reads UserSubscription rows through the inherited query builder and returns the ids of every
 * subscription that belongs to one user.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Domain.Interfaces.Repositories.SystemSettings;
using WE.Infrastructure.Data.EF.Contexts;
using System.Data;
using WE.Domain.Core.Entities.Settings;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class UserSubscriptionRepository : BaseRepository<UserSubscription>, IUserSubscriptionRepository
    {
        public UserSubscriptionRepository(WeContext dbContext)
            : base(dbContext)
        {
        }

        public async Task<Guid[]> GetUserSubscriptionIdsAsync(Guid userId)
        {
            try
            {
                // The query returns only the Id column, and an empty array when the user has no
                // subscriptions.
                return await BuildQuery(m => m.UserId == userId)
                                    .Select(m => m.Id)
                                    .ToArrayAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
