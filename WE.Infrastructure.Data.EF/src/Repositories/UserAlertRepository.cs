/*
 * Reads and updates user alerts through the base repository's CountAsync and BuildQuery helpers,
 * projecting rows into query models instead of returning entities. ReadAsync sets the Viewed flag
 * with one bulk database update from Z.EntityFramework.Plus. Every method rethrows any exception
 * unchanged.
 */
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;
namespace WE.Infrastructure.Data.EF.Repositories;
/// <inheritdoc cref="IUserAlertRepository"/>
internal sealed class UserAlertRepository : LogRepository<UserAlert>, IUserAlertRepository
{
    public UserAlertRepository(WeContext dbContext) : base(dbContext)
    {
    }

    public async Task<int> CountAsync(Guid userId)
    {
        try
        {
            return await CountAsync(m => m.UserId.HasValue && m.UserId == userId);
        }
        catch
        {

            throw;
        }
    }

    public async Task<int> GetUnreadCountAsync(string userName)
    {
        try
        {
            // Login is lowercased before comparison, so userName is expected to be lowercase
            // already.
            return await CountAsync(m => m.UserId.HasValue && m.User.Login.ToLower() == userName && m.Viewed == false);
        }
        catch
        {

            throw;
        }
    }

    public async Task ReadAsync(IEnumerable<Guid> ids, Boolean viewed)
    {
        try
        {
            // An empty id list returns early, so no update is sent for it.
            if (ids.Count() == 0)
            {
                return;
            }

            // The update runs directly in the database, so UserAlert entities already loaded in
            // this context keep their old Viewed value.
            await BuildQuery(m => ids.Contains(m.Id), null, null, false).UpdateAsync(x => new UserAlert()
            {
                Viewed = viewed
            });


        }
        catch
        {

            throw;
        }
    }

    public async Task<IReadOnlyList<QmUserAlert>> GetUnreadAsync(string userName, Int32 сount = 25)
    {
        try
        {
            // Newest alerts come first by DateOfChange, capped at сount rows (25 by default).
            return await BuildQuery(m => m.UserId.HasValue && m.User.Login.ToLower() == userName && m.Viewed == false, m => m.OrderByDescending(m => m.DateOfChange), take: сount).Select(m => new QmUserAlert(m.Id, m.Event, m.Message, m.UserHasChanged, m.DateOfChange)).ToListAsync();
        }
        catch
        {
            throw;
        }
    }
    public async Task<IReadOnlyList<QmUserAlertTable>> GetAlertsAsync(System.Linq.Expressions.Expression<Func<UserAlert, Boolean>> predicate, Func<IQueryable<UserAlert>, IOrderedQueryable<UserAlert>> orderBy, Int32 skip, Int32 take)
    {
        try
        {
            // The caller supplies filtering, ordering and paging, and each row carries its
            // filial's name.
            return await BuildQuery(predicate, orderBy, skip: skip, take: take).Select(m => new QmUserAlertTable(m.Id, m.Event, m.Message, m.Viewed, m.Filial.Name, m.UserHasChanged, m.DateOfChange)).ToListAsync();
        }
        catch
        {

            throw;
        }
    }
}
