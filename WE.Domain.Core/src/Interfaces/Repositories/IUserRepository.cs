/*
 * Covers user data keyed mostly by login name, on top of IReferenceFilialRepository: id and filial
 * id, roles, and rights to edit system or filial data. It also gives profiles, authentication
 * data, user names and subscribers to notification events, and keeps a ticket as a byte array
 * under a key. Many of the reads return nullable results.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of User records.
/// </summary>
public interface IUserRepository : IReferenceFilialRepository<User>
{
    Task<Guid> GetIdByLoginAsync(string userName);
    Task<Guid?> GetFilialIdAsync(string userName);
    /// <summary>
    /// Takes a filial id that may itself be null alongside the login, as
    /// GetRightsToEditFilialDataAsync does.
    /// </summary>
    Task<Guid?> GetFilialIdForWriteAsync(string userName, Guid? filialId);
    Task<bool> UserExist(string userName);
    Task<QmUserRoles?> GetRolesAsync(string userName);
    Task<QmUserRights?> GetRightsToEditSystemDataAsync(string userName);
    Task<QmUserRights?> GetRightsToEditFilialDataAsync(string userName, Guid? filialId);
    Task<IReadOnlyList<string>> GetUsersNameAsync();
    Task<IReadOnlyList<QmUserEmail>> GetUsersProfileBaseAsync(IEnumerable<Guid> ids);
    Task<QmUserProfile?> GetUserProfileAsync(string userName);
    Task<QmUserSecurity?> GetUserAuthenticationDataAsync(string userName);
    /// <summary>
    /// Here the list itself may be null, whereas the single-user form makes its one item nullable.
    /// </summary>
    Task<IReadOnlyList<QmUserSecurity>?> GetUsersAuthenticationDataAsync();
    Task<IReadOnlyList<User>> GetUsersHaveTicketAsync();
    Task<QmUserName?> GetUserProfileBaseAsync(string userName);
    Task<QmUserProfile?> GetUserProfileAsync(Guid id);
    /// <summary>
    /// All four filters default to null, so the method can be called with no arguments.
    /// </summary>
    Task<IReadOnlyList<QmUserProfile>> GetUsersAsync(Expression<Func<User, bool>>? predicate = null, Func<IQueryable<User>, IOrderedQueryable<User>>? orderBy = null, int? skip = null, int? take = null);
    Task<IReadOnlyList<QmUserEmail>> GetCuratorSubscribeOnEventsAsync(IEnumerable<Guid> departmentIds);
    Task<IReadOnlyList<QmUserEmail>> GetUsersSubscribeOnEventAsync(NotificationEvent alertEvent, Guid? filialId, Roles roles);
    Task<User?> GetUserByTicketKeyAsync(string key);
    /// <summary>
    /// Ticket bytes can be written by key alone or, in the next method, by login together with a
    /// key.
    /// </summary>
    Task UpdateTicketByKeyAsync(string key, byte[] ticket);
    Task UpdateTicketByLoginAsync(string login, string key, byte[] ticket);
    Task<byte[]?> GetTicketByKeyAsync(string key);
}
