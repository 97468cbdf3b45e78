/*
 * Administrative operations on user accounts and their authentication tickets: bulk role changes,
 * forced and voluntary logout, ticket storage and lookup, and license-limited login. A user counts
 * as online when the serialized ticket stored on the record holds an expiry that has not yet
 * passed in UTC. Online status blocks role edits and repeat logins, and the same status is counted
 * per role to enforce license limits. Each bulk operation loads the records, checks that they
 * share one non-root filial and that the sender may edit it, then changes the entities and saves
 * them in one batch. Public methods write a FATAL system log entry and rethrow on failure.
 */
namespace WE.Services
{
    using WE.Domain.Interfaces;
    using WE.Common.Security;
    using WE.Domain.Core.Entities;
    using WE.Domain.Core.Enums;
    using WE.Domain.Core.Keys;
    using WE.Domain.Core.QueryModels;
    using WE.Domain.Core.ValueObjects;
    using WE.Domain.Interfaces.Repositories.Manager;
    using WE.Services.Contracts.Base;
    using WE.Services.Interfaces.Business;
    using WE.Services.Interfaces.License;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Contracts;

    internal sealed partial class AdminService : IAdminService
    {
        /// <summary>
        /// Bulk update users roles
        /// </summary>
        /// <param name="ids">users keys</param>
        /// <param name="roles">user roles</param>
        /// <param name="userName">key of request sender</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task UpdateUsersRolesAsync(Guid[] ids, IEnumerable<int> roles, string userName)
        {
            try
            {
                if (ids.Length == 0)
                {
                    throw new Exception("Полученный список ключей пуст");
                }

                // Lookup by key can return fewer users than requested keys. If it returns none,
                // the grouping below counts zero groups and the single-filial check throws.
                IReadOnlyList<User> dbUsers = await this._repositoryManager.UserRepository.GetAsync(ids);

                // Counting distinct FilialId values enforces that all selected users belong to one
                // filial. For example, users in filials A, A and B give 2 groups and the request
                // is rejected; a null FilialId forms its own group.
                int dbFilialIdCount = dbUsers.GroupBy(m => m.FilialId).Count();

                if (dbFilialIdCount != 1)
                {
                    throw new Exception("Операция множественного обновления ролей доступна для записей, относящихся к одной структурной единице");
                }

                // After the single-group check, the first user's filial stands for the whole
                // batch.
                Guid? dbFilialId = dbUsers[0].FilialId;

                if (dbFilialId is null || dbFilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование параметров учётных записей корневой области данных запрещено");
                }

                // Rights are checked against the target filial, not the sender's own one, so
                // editing another filial's users depends on what the repository grants.
                QmUserRights? senderRights = await this._repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbFilialId);

                if (senderRights is null || senderRights.Allowed is false)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // The new roles replace the existing ones rather than being merged with them. A
                // null or empty roles sequence leaves 0, so all roles are cleared.
                Roles updatedRoles = 0;

                if (roles is not null)
                {
                    foreach (int role in roles)
                    {
                        // Each integer is OR-ed in as a flag, so the values 1 and 4 give (Roles)5,
                        // and duplicate values have no further effect.
                        updatedRoles |= (Roles)role;
                    }
                }

                foreach (User dbUser in dbUsers)
                {
                    AuthenticationTicket? ticket = AuthenticationTicket.Deserialize(dbUser.Ticket);

                    // A single online user aborts the whole batch before anything is saved,
                    // because entities are only changed in memory until UpdateAsync.
                    if (ticket is not null && ticket.Expires.HasValue && ticket.Expires.Value >= DateTime.UtcNow)
                    {
                        throw new Exception("Редактирование параметров учётных записей со статусом «онлайн» запрещено.");
                    }

                    // The sender's profile name is passed along with the roles, presumably so the
                    // entity can record who made the change.
                    dbUser.Update(updatedRoles, senderRights.ProfileName);
                }
                // All changed users are saved in one call, after every user has passed the online
                // check.
                await this._repositoryManager.UserRepository.UpdateAsync(dbUsers);
            }
            catch (Exception ex)
            {
                await this._repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Client, OperationType.Update, DebugLevel.FATAL, "Обновление ролей пользователей", ex, userName);
                throw;
            }
        }



        /// <summary>
        /// Renew ticket for single user by user key and new expired value.
        /// </summary>
        /// <param name="key">string represents user key</param>
        /// <param name="ticket">Cryptographic auth ticket</param>
        /// <param name="expires">new expired value</param>
        /// <returns></returns>
        public async Task RenewUserTicketAsync(string key, byte[]? ticket, DateTime? expires)
        {
            try
            {
                // Missing input makes the method return silently instead of throwing, so callers
                // cannot tell a skipped renewal from a done one.
                if (string.IsNullOrEmpty(key) || ticket is null || ticket.Length == 0)
                {
                    return;
                }

                // The raw ticket bytes are wrapped with the new expiry, and the serialized wrapper
                // replaces the stored value for the user found by ticket key.
                AuthenticationTicket aTicket = new(expires: expires, ticket);

                // Update value
                await this._repositoryManager.UserRepository.UpdateTicketByKeyAsync(key, AuthenticationTicket.Serialize(aTicket));
            }
            catch (Exception ex)
            {
                await this._repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Client, OperationType.Update, DebugLevel.FATAL, "Обновление пользовательского билета проверки подлинности", ex);
                throw;
            }
        }

        /// <summary>
        /// Store ticket for single user by user login, user key and expired value.
        /// </summary>
        /// <param name="login">string represents user login</param>
        /// <param name="key"> string represents  user key from ticket</param>
        /// <param name="ticket">Cryptographic auth ticket</param>
        /// <param name="expires">new expired value</param>
        /// <returns></returns>
        public async Task StoreUserTicketAsync(string login, string key, byte[]? ticket, DateTime? expires)
        {
            try
            {
                // The method returns silently if any of login, key or ticket is empty. Otherwise
                // the user is found by login and the key is stored with the ticket, so later calls
                // can find this user by key.
                if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(key) || ticket is null || ticket.Length == 0)
                {
                    return;
                }

                AuthenticationTicket aTicket = new(expires: expires, ticket);

                // Update value
                await this._repositoryManager.UserRepository.UpdateTicketByLoginAsync(login, key, AuthenticationTicket.Serialize(aTicket));
            }
            catch (Exception ex)
            {
                await this._repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Client, OperationType.Update, DebugLevel.FATAL, "Обновление пользовательского билета проверки подлинности", ex);
                throw;
            }
        }

        /// <summary>
        /// Retrieve user ticket by given ticket key
        /// </summary>
        /// <param name="key">key that points to the ticket to be retrieved</param>
        /// <returns>set of asn1 sequence bytes</returns>
        public async Task<byte[]?> RetrieveUserTicketAsync(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                {
                    return null;
                }

                // The stored value is the serialized wrapper, so only the inner ticket bytes are
                // returned and the expiry is dropped.
                AuthenticationTicket? ticket = AuthenticationTicket.Deserialize(await this._repositoryManager.UserRepository.GetTicketByKeyAsync(key));

                // An unknown key, an undeserializable value and a zero-length ticket all give
                // null, so callers see one "no ticket" result.
                if (ticket is null || ticket.Ticket.Length == 0)
                {
                    return null;
                }

                return ticket.Ticket;
            }
            catch (Exception ex)
            {
                await this._repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Client, OperationType.Read, DebugLevel.FATAL, "Получение пользовательского билета проверки подлинности", ex);
                throw;
            }
        }




        /// <summary>
        /// Bulk delete users authentication ticket
        /// </summary>
        /// <param name="ids">users keys</param>
        /// <param name="userName">key of request sender</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task UsersLogoutAsync(Guid[] ids, string userName)
        {
            try
            {
                if (ids.Length == 0)
                {
                    throw new Exception("Полученный список ключей пуст");
                }

                IReadOnlyList<User> dbUsers = await this._repositoryManager.UserRepository.GetAsync(ids);

                // This is the same single-filial and rights check as in the bulk role update; an
                // empty lookup result also fails here.
                int dbFilialIdCount = dbUsers.GroupBy(m => m.FilialId).Count();

                if (dbFilialIdCount != 1)
                {
                    throw new Exception("Операция множественного обновления ролей доступна для записей, относящихся к одной структурной единице");
                }

                Guid? dbFilialId = dbUsers[0].FilialId;

                if (dbFilialId is null || dbFilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование параметров учётных записей корневой области данных запрещено");
                }

                QmUserRights? senderRights = await this._repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbFilialId);

                if (senderRights is null || senderRights.Allowed is false)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Asking only for one's own session is an error. In a larger batch the sender is
                // skipped quietly by the loop below instead.
                if (ids.Length == 1 && ids[0] == senderRights.Id)
                {
                    throw new Exception("Невозможно завершить собственную сессию");
                }

                foreach (User dbUser in dbUsers)
                {
                    if (dbUser.Id == senderRights.Id)
                    {
                        continue;
                    }

                    // Removing the ticket is what ends the session, because online status is
                    // derived only from the stored ticket's expiry.
                    dbUser.DeleteTicket(senderRights.ProfileName);
                }

                await this._repositoryManager.UserRepository.UpdateAsync(dbUsers);
            }
            catch (Exception ex)
            {
                await this._repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Client, OperationType.Update, DebugLevel.FATAL, "Завершение активных сессий", ex, userName);
                throw;
            }
        }
        
        /// <summary>
        /// Only checks whether the login may proceed and returns without changing any state; each
        /// refusal is an exception.
        /// </summary>
        public async Task UserLoginAsync(string login, string password, string currentDirectory)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(login))
                {
                    throw new Exception("Имя пользователя не может быть пустым");
                }

                QmUserSecurity? data = await this._repositoryManager.UserRepository.GetUserAuthenticationDataAsync(login);
                if (data is null)
                {
                    throw new Exception("Неверное имя пользователя или пароль");
                }

                // The stored password is decrypted and compared with the supplied plain text; an
                // unknown login and a wrong password give the same message.
                if (DES.Decrypt(data.Password) != password)
                {
                    throw new Exception("Неверное имя пользователя или пароль");
                }

                AuthenticationTicket? ticket = AuthenticationTicket.Deserialize(data.Ticket);

                // login control
                if (ticket is not null && ticket.Expires.HasValue && ticket.Expires.Value >= DateTime.UtcNow)
                {
                    throw new Exception("Данный пользователь уже авторизован на сайте. Доступ закрыт");
                }



                LicenseDto? license = this._licenseService.GetLicense(currentDirectory);
                if (license is null)
                {
                    throw new Exception("Лицензионный файл отсутствует или имеет недопустимый формат");
                }

                // Counts are taken before this user is online, hence the >= comparisons below.
                // With a listener limit of 10 and 10 listeners online, a new listener is refused.
                int[] onlineUserRoles = await this.GetOnlineUserRoles();

                // Roles control
                if ((data.Roles & Roles.Listener) != 0 && onlineUserRoles[(int)AuthRolesIndicies.Listener] >= license.Listener ||
                    (data.Roles & Roles.Attestable) != 0 && onlineUserRoles[(int)AuthRolesIndicies.Attestable] >= license.Attestable ||
                    (data.Roles & Roles.Methodist) != 0 && onlineUserRoles[(int)AuthRolesIndicies.Method] >= license.Method)
                {
                    throw new Exception("Исчерпаны все доступные лицензии. Доступ закрыт");
                }

            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Client, OperationType.Read, DebugLevel.FATAL, "Вход пользователя в систему " + login, ex);
                throw;
            }
        }


        /// <summary>
        /// Counts online users per role by scanning all users' authentication data. A user holding
        /// several roles is counted once in each matching role.
        /// </summary>
        private async Task<int[]> GetOnlineUserRoles()
        {
            try
            {
                var users = await this._repositoryManager.UserRepository.GetUsersAuthenticationDataAsync();
                if (users.Count == 0)
                {
                    // With no users at all, a zeroed three-element array is returned, the same
                    // shape as the normal result.
                    return new int[3];
                }

                int listenerCount = 0;
                int attestableCount = 0;
                int methodCount = 0;

                foreach (var user in users)
                {
                    AuthenticationTicket? ticket = AuthenticationTicket.Deserialize(user.Ticket);

                    // A ticket counts only when it has an expiry that has not passed; tickets
                    // without an expiry are treated as offline.
                    if (ticket is null || ticket.Expires.HasValue is false || ticket.Expires.Value < DateTime.UtcNow)
                    {
                        continue;
                    }

                    if ((user.Roles & Roles.Methodist) != 0)
                    {
                        methodCount++;
                    }
                    if ((user.Roles & Roles.Listener) != 0)
                    {
                        listenerCount++;
                    }
                    if ((user.Roles & Roles.Attestable) != 0)
                    {
                        attestableCount++;
                    }
                }

                // An array initializer with an explicit size needs that size to be a constant
                // equal to the element count, so AuthRolesIndiciesLength is 3. The elements are
                // listener, attestable, methodist, and the index values used to read the array
                // must follow that order.
                return new int[(int)AuthRolesIndicies.AuthRolesIndiciesLength]
                {
                    listenerCount,
                    attestableCount,
                    methodCount
                };
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Logs out every ticket holder, not just the excess users, when the license is missing or
        /// exceeded.
        /// </summary>
        public async Task LogoutUsersIfLicenseViolated(string currentDirectory)
        {
            try
            {
                // Any failure while reading the license or counting users also sets this flag, so
                // an error leads to the full logout rather than skipping it.
                bool logoutAll = false;

                try
                {
                    LicenseDto? license = this._licenseService.GetLicense(currentDirectory);

                    if (license is null)
                    {
                        logoutAll = true;
                    }

                    if (logoutAll is false)
                    {
                        int[] onlineUserRoles = await this.GetOnlineUserRoles();

                        // The null-forgiving operator holds because this branch is reached only
                        // when the license was found. Here > is used, unlike >= at login, because
                        // the current online users are already counted: 11 online listeners
                        // against a limit of 10 triggers the logout.
                        if (onlineUserRoles[(int)AuthRolesIndicies.Listener] > license!.Listener ||
                            onlineUserRoles[(int)AuthRolesIndicies.Attestable] > license.Attestable ||
                            onlineUserRoles[(int)AuthRolesIndicies.Method] > license.Method)
                        {
                            logoutAll = true;
                        }
                    }
                }
                catch
                {
                    logoutAll = true;
                }

                if (logoutAll is false)
                {
                    return;
                }

                // Only users that currently hold a ticket are loaded, so expired but stored
                // tickets are cleared too.
                IReadOnlyList<User> users = await this._repositoryManager.UserRepository.GetUsersHaveTicketAsync();

                if (users.Count > 0)
                {
                    foreach (User user in users)
                    {
                        // No profile name is passed, since no requesting user is involved in this
                        // system-triggered logout.
                        user.DeleteTicket();
                    }

                    await this._repositoryManager.UserRepository.UpdateAsync(users);
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Delete ticket for user by ticket user key
        /// </summary>
        /// <param name="key">string</param>
        /// <returns></returns>
        public async Task UserLogoutAsync(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                {
                    return;
                }

                // An empty key or a key matching no user is ignored, so a repeated logout with the
                // same key does nothing.
                User? dbUser = await this._repositoryManager.UserRepository.GetUserByTicketKeyAsync(key);
                if (dbUser is null)
                {
                    return;
                }

                dbUser.DeleteTicket();
                // The ticket is removed and saved before the session log entry, so a failure in
                // session logging still leaves the user logged out.
                _ = await this._repositoryManager.UserRepository.UpdateAsync(dbUser);

                await this._repositoryManager.SessionLogRepository.SessionLogoutAsync(dbUser.Login);
            }
            catch (Exception ex)
            {
                await this._repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Client, OperationType.Update, DebugLevel.FATAL, "Выход пользователя из системы", ex);
                throw;
            }
        }



    }
}
