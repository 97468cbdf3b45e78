/*
 * Reads and updates User records through Entity Framework Core queries that start from the
 * inherited BuildQuery, mostly looking a user up by login. Nearly every lookup goes through
 * BuildQueryByUserName, which matches logins case-insensitively, and then projects only the
 * columns a caller needs into a query model. GetRightsToEditFilialDataAsync decides write access
 * to a data area by comparing the user's own area with the requested one and, when needed, walking
 * the parent links of all filials. The ticket methods read a ticket by its key and use
 * Z.EntityFramework.Plus batch updates to write tickets without loading the entities.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <summary>
/// BuildQuery and _dbContext come from ReferenceFilialRepository&lt;User&gt;; every query here
/// starts from BuildQuery except the filial tree load, which reads _dbContext.Filials directly.
/// </summary>
internal sealed class UserRepository : ReferenceFilialRepository<User>, IUserRepository 
{
    public UserRepository(WeContext dbContext) : base(dbContext)
    {
    }

    #region - private methods -

    /// <summary>
    /// Only the incoming name is trimmed, while the stored login is only lowercased: input " Ivan "
    /// becomes "ivan" and matches a stored "IVAN", but not a stored " ivan". Users whose login is
    /// null or whitespace never match.
    /// </summary>
    private IQueryable<User> BuildQueryByUserName(string userName)
    {
        return BuildQuery(m => !string.IsNullOrWhiteSpace(m.Login) && m.Login.ToLower() == userName.Trim().ToLower());
    }

    #endregion
    #region -- public methods --

    public async Task<User?> GetAsync(string userName)
    {
        try
        {
            // A blank name returns null without a database round trip; the same guard opens most
            // of the lookups below.
            if (string.IsNullOrWhiteSpace(userName))
            {
                return default;
            }

            return await BuildQueryByUserName(userName).FirstOrDefaultAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<Guid> GetIdByLoginAsync(string userName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return Guid.Empty;
            }

            // Selecting Id makes FirstOrDefaultAsync return Guid.Empty when no user matches, so
            // callers cannot tell a missing user from the empty-name case.
            return await BuildQueryByUserName(userName).Select(m => m.Id).FirstOrDefaultAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<Guid?> GetFilialIdAsync(string userName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return default;
            }

            // Null comes back both when no user matches and when the matching user has no
            // FilialId.
            return await BuildQueryByUserName(userName).Select(m => m.FilialId).FirstOrDefaultAsync();

        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>Область данных для записи: выбранная, а без выбора - область пользователя.</summary>
    public async Task<Guid?> GetFilialIdForWriteAsync(string userName, Guid? filialId) => filialId ?? await GetFilialIdAsync(userName);

    public async Task<bool> UserExist(string userName)
    {
        try
        {
            // Only null and "" throw here; a whitespace name like "  " trims to "" in
            // BuildQueryByUserName, matches no login and yields false.
            if (string.IsNullOrEmpty(userName))
            {
                throw new Exception("Логин не должен быть пустым");
            }

            var id = await BuildQueryByUserName(userName).Select(m => m.Id).FirstOrDefaultAsync();
            // Guid.Empty is the default FirstOrDefaultAsync gives for a missing row, so it stands
            // for "not found".
            if (id == Guid.Empty)
            {
                return false;
            }

            return true;
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<QmUserRoles?> GetRolesAsync(string userName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return null;
            }

            return await BuildQueryByUserName(userName)
                .Select(m => new QmUserRoles(m.Id, m.Roles))
                .FirstOrDefaultAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<QmUserRights?> GetRightsToEditSystemDataAsync(string userName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return default;
            }

            // The result carries the userName argument as passed, not the stored Login, together
            // with the IsCurrent flag of the user's filial.
            return await BuildQueryByUserName(userName)
                .Select(m => new QmUserRights(m.Id, m.Name, userName, m.FilialId, m.Filial.IsCurrent))
                .FirstOrDefaultAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<QmUserRights?> GetRightsToEditFilialDataAsync(string userName, Guid? filialId)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return null;
            }

            var user = await BuildQueryByUserName(userName).Select(m => new QmUserRights(m.Id, m.Name, userName, m.FilialId))
                .FirstOrDefaultAsync();

            if (user == null)
            {
                return null;
            }

            // Открыто для корня 
            if (filialId != null && filialId == ReferenceKeys.DataArea.Root)
            {
                // This returns before Allowed is evaluated, so a request for the Root area keeps
                // whatever Allowed value the QmUserRights constructor set.
                return user;
            }

            // Allowed is true when no area is requested, when the user belongs to the Ia area, or
            // when both areas are equal. Example: a user in X asking for X gets true; the same
            // user asking for Y falls through.
            user.Allowed = filialId == null || user.FilialId == ReferenceKeys.DataArea.Ia || filialId == user.FilialId;
            // A user without an area who asks for a different one is returned with Allowed false,
            // without any tree search.
            if (user.Allowed || user.FilialId == null)
            {
                return user;
            }

            // Every filial is loaded as an (Id, ParentId) pair into memory so the descendant
            // search can run without further queries.
            var filials = await _dbContext.Filials.Select(m => new KeyValuePair<Guid, Guid?>(m.Id, m.ParentId)).ToListAsync();

            // Both .Value calls hold here: filialId is non-null because a null request already set
            // Allowed to true, and user.FilialId was checked just above.
            user.Allowed = CheckUserRights(filials, user.FilialId.Value, filialId.Value);
            return user;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Используем рекурсию. Применять осторожно. Если в данных есть циклические ссылки, то метод зависнет 
    /// </summary>
    private bool CheckUserRights(IReadOnlyList<KeyValuePair<Guid, Guid?>> filials, Guid userFilialId, Guid checkFilialId)
    {
        // The search goes downward, each pass taking the filials whose parent is userFilialId.
        // Example: with B under A and C under B, checking A against C finds B, which is not C,
        // then recurses on B and finds C, returning true; a user is therefore allowed in any
        // descendant of their own area but never in an ancestor.
        foreach (var filial in filials.Where(m => userFilialId.Equals(m.Value)))
        {
            if (filial.Key == checkFilialId)
            {
                return true;
            }

            if (CheckUserRights(filials, filial.Key, checkFilialId))
            {
                return true;
            }
        }

        return false;
    }

    public async Task<IReadOnlyList<string>> GetUsersNameAsync()
    {
        try
        {
            // IsNullOrEmpty is used rather than the whitespace test, so a login made of spaces is
            // kept and comes back as "" after Trim.
            return await BuildQuery(m => !string.IsNullOrEmpty(m.Login))
            .Select(m => m.Login.Trim().ToLower())
            .ToListAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<QmUserEmail>> GetUsersProfileBaseAsync(IEnumerable<Guid> ids)
    {
        try
        {
            // The ids sequence is captured in the expression and evaluated as part of the database
            // query; results are ordered by Name.
            Expression<Func<User, bool>> predicate = m => ids.Contains(m.Id);
            Func<IQueryable<User>, IOrderedQueryable<User>> func = x => x.OrderBy(u => u.Name);

            return await BuildQuery(predicate, func).Select(m => new QmUserEmail(m.Id, m.Name, m.Login, m.Email)).ToListAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<QmUserProfile?> GetUserProfileAsync(string userName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return default;
            }

            return await BuildQueryByUserName(userName)
            .Select(m => new QmUserProfile(m.Id, m.Num, m.Name, m.Login, m.Password, m.Email, m.FilialId, m.Filial.Name,
            m.DepartmentId, m.Department.Name, m.DepartmentCurator, m.PostId, m.Post.Name, m.Roles, m.Ticket,
            m.GlobalId, m.UserHasChanged, m.DateOfChange))
            .FirstOrDefaultAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<QmUserSecurity?> GetUserAuthenticationDataAsync(string userName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return default;
            }

            return await BuildQueryByUserName(userName)
                .Select(m => new QmUserSecurity(m.Id, m.Name, m.Login, m.Password, m.Roles, m.Ticket))
                .FirstOrDefaultAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<QmUserSecurity>?> GetUsersAuthenticationDataAsync()
    {
        try
        {
            // Only users whose Ticket is not null are returned.
            return await BuildQuery(x => x.Ticket != null).Select(m =>
                new QmUserSecurity(m.Id, m.Name, m.Login, m.Password, m.Roles, m.Ticket)).ToListAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<User>> GetUsersHaveTicketAsync()
    {
        try
        {
            return await BuildQuery(x => x.Ticket != null).ToListAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<QmUserName?> GetUserProfileBaseAsync(string userName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return null;
            }

            return await BuildQueryByUserName(userName)
            .Select(m => new QmUserName(m.Id, m.Name, m.Login))
            .FirstOrDefaultAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<QmUserProfile?> GetUserProfileAsync(Guid id)
    {
        try
        {
            // Unlike the login overload there is no guard: an unknown or empty Guid simply yields
            // null.
            return await BuildQuery(m => m.Id == id)
            .Select(m => new QmUserProfile(m.Id, m.Num, m.Name, m.Login, m.Password, m.Email, m.FilialId, m.Filial.Name, m.DepartmentId, m.Department.Name, m.DepartmentCurator, m.PostId,
            m.Post.Name, m.Roles, m.Ticket, m.GlobalId, m.UserHasChanged, m.DateOfChange))
            .FirstOrDefaultAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<QmUserProfile>> GetUsersAsync(Expression<Func<User, bool>>? predicate = null, Func<IQueryable<User>, IOrderedQueryable<User>>? orderBy = null, int? skip = null, int? take = null)
    {
        try
        {
            // The arguments go straight to BuildQuery, so a null predicate, order, skip or take is
            // handled there; the third argument is always null.
            return await BuildQuery(predicate, orderBy, null, skip: skip, take: take).Select(m => new QmUserProfile(m.Id, m.Num, m.Name, m.Login, m.Password,
            m.Email, m.FilialId, m.Filial.Name, m.DepartmentId, m.Department.Name, m.DepartmentCurator, m.PostId,
            m.Post.Name, m.Roles, m.Ticket, m.GlobalId, m.UserHasChanged, m.DateOfChange)).ToListAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }
    public async Task<IReadOnlyList<QmUserEmail>> GetCuratorSubscribeOnEventsAsync(IEnumerable<Guid> departmentIds)
    {
        try
        {
            // Curators are chosen by the DepartmentCurator flag within the given departments; the
            // HasValue check drops users without a department before Value is read.
            return await BuildQuery(m => m.DepartmentId.HasValue && departmentIds.Contains(m.DepartmentId.Value) && m.DepartmentCurator)
            .Select(m => new QmUserEmail(m.Id, m.Name, m.Login, m.Email)).ToListAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<QmUserEmail>> GetUsersSubscribeOnEventAsync(NotificationEvent alertEvent, Guid? filialId, Roles roles)
    {
        try
        {
            // Starting from an always-true predicate lets the optional filters be ANDed on one by
            // one.
            Expression<Func<User, bool>> predicate = PredicateBuilder.True<User>();
            
            // A user qualifies when at least one subscription's template has the requested event,
            // compared as int values.
            predicate = predicate.And(m => m.Subscriptions.Count(x => (int)x.AlertTemplate.Event == (int)alertEvent) != 0);
            if (roles != 0)
            {
                // Role flags are combined with a bitwise AND, so a roles argument holding two
                // flags matches users who hold either of them; a roles value of 0 skips role
                // filtering entirely.
                predicate = predicate.And(m => (int)((int)m.Roles & (int)roles) != 0);
            }

            if (filialId != null)
            {
                predicate = predicate.And(x => x.FilialId == filialId.Value);
            }

            return await BuildQuery(predicate).Select(m => new QmUserEmail(m.Id, m.Name, m.Login, m.Email)).ToListAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<QmUserEmail>> GetUsersSubscribeOnEventAsync(NotificationEvent alertEvent, IEnumerable<Guid> userIds)
    {
        try
        {
            Expression<Func<User, bool>> predicate = PredicateBuilder.True<User>();
            predicate = predicate.And(m => m.Subscriptions.Count(x => (int)x.AlertTemplate.Event == (int)alertEvent) != 0);
            // An empty userIds sequence adds no id filter, so every subscriber to the event is
            // returned rather than none.
            if (userIds.Count() != 0)
            {
                predicate = predicate.And(m => userIds.Contains(m.Id));
            }

            return await BuildQuery(predicate).Select(m => new QmUserEmail(m.Id, m.Name, m.Login, m.Email)).ToListAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<User?> GetUserByTicketKeyAsync(string key)
    {
        try
        {
            // The whole User entity is returned for the first row whose TicketKey equals key.
            return await BuildQuery(m => m.TicketKey == key, null, null, false).FirstOrDefaultAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task UpdateTicketByKeyAsync(string key, byte[] ticket)
    {
        try
        {
            // UpdateAsync from Z.EntityFramework.Plus writes Ticket to every row with this key
            // directly in the database, without loading the entities or going through SaveChanges,
            // so User instances already tracked by the context are not refreshed.
            await BuildQuery(m => m.TicketKey == key, null, null, false).UpdateAsync(x => new User() { Ticket = ticket });
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task UpdateTicketByLoginAsync(string login, string key, byte[] ticket)
    {
        try
        {
            // Rows are matched by lowercased login against the trimmed input, as in
            // BuildQueryByUserName but without its whitespace check, and both TicketKey and Ticket
            // are set on every matching row.
            await BuildQuery(m => m.Login.ToLower() == login.Trim().ToLower(), null, null, false).UpdateAsync(x => new User()
            {
                TicketKey = key,
                Ticket = ticket
            });
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<byte[]?> GetTicketByKeyAsync(string key)
    {
        try
        {
            // Null comes back both when no row has the key and when the matching row's Ticket is
            // null.
            return await BuildQuery(x => x.TicketKey == key).Select(x => x.Ticket).FirstOrDefaultAsync();
        }
        catch (Exception)
        {
            throw;
        }
    }

    #endregion
}
