/*
 * Reads alert templates through the inherited BuildQuery helper: one template for a notification
 * event, a filtered page of templates, or a per-user subscription view. The subscription view
 * filters by shared role flags and sorts in the database, then groups the flat rows by category in
 * memory.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class AlertTemplateRepository : BaseRepository<AlertTemplate>, IAlertTemplateRepository
    {
        #region Constructor

        public AlertTemplateRepository(WeContext dbContext) : base(dbContext) { }

        #endregion

        #region IAlertTemplateRepository

        public async Task<QmAlertTemplate?> GetAsync(NotificationEvent alertEvent)
        {
            try
            {
                // Projects only the Id and the two template texts, and returns null when no
                // template has this event.
                return await BuildQuery(m => (int)m.Event == (int)alertEvent, default, default, true).Select(x => new QmAlertTemplate(x.Id, x.DefaultTemplate, x.UserTemplate)).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<AlertTemplate>> GetAlertTemplatesAsync(Expression<Func<AlertTemplate, bool>> predicate, Func<IQueryable<AlertTemplate>, IOrderedQueryable<AlertTemplate>> orderBy, int skip, int take)
        {
            try
            {
                // Skip and take go straight to BuildQuery, so paging follows its handling.
                return await BuildQuery(predicate, orderBy, default, true, skip, take).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmUserSubscriptionCategory>> GetUserSubscriptionsAsync(Guid userId, Roles userRoles)
        {
            try
            {
                // Roles are tested as flags: template 0b0101 with user 0b0100 gives 0b0100 and is
                // kept, while user 0b0010 gives 0 and is dropped.
                var result = await BuildQuery(m => (int)(m.Roles & userRoles) != 0, default, default, true)
                    .OrderBy(m => m.Category)
                    .ThenBy(m => m.Event)
                    .Select(x => new
                    {
                        x.Category,
                        x.Event,
                        x.Id,
                        IsSubscript = x.UserSubscriptions.Count(m => m.UserId == userId) != 0
                    })
                    .ToListAsync();

                // GroupBy keeps first-seen key order and element order, so categories and their
                // events keep the database sort.
                return result.GroupBy(m => m.Category).Select(x => new QmUserSubscriptionCategory(x.Key, x.Select(m => new QmUserSubscriptionEvent(m.Id, m.Event, m.IsSubscript)).ToList())).ToList();
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
