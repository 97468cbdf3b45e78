/*
 * Updates an existing user account from a profile DTO after checking the required fields, the
 * target data area, the account's online state and the caller's rights. Edit rights are checked
 * within the user's filial when it is unchanged; moving the user to another filial requires
 * system-wide rights. Roles are rebuilt from the submitted codes, the password is encrypted and
 * the entity is saved. Any failure is logged under the caller's name and rethrown.
 */
using AutoMapper;
using WE.Common.Security;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Core.ValueObjects;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.Interfaces.Business;

namespace WE.Services;

/// <inheritdoc />
internal sealed partial class AdminService : IAdminService
{
    /// <inheritdoc />
    public async Task UserUpdateAsync(UserProfileSecurityDto data, string userName)
    {
        try
        {
            // Name, Login and FilialId are mandatory, and the check runs before any repository
            // call.
            if (data == null || string.IsNullOrEmpty(data.Name) || string.IsNullOrEmpty(data.Login) || !data.FilialId.HasValue)
                throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

            // This checks the requested filial, not the one stored on the user.
            if (data.FilialId == ReferenceKeys.DataArea.Root) throw new Exception("Редактирование параметров учётной записи пользователя корневой области данных запрещено");
            if (!data.DepartmentId.HasValue && data.DepartmentCurator) throw new Exception("Невозможно установить признак «Проверяющий» при отсутствии подразделения у пользователя");

            var user = await _repositoryManager.UserRepository.GetAsync(data.Id);
            if (user == null) throw new Exception("Запись не найдена");

            var tickets = AuthenticationTicket.Deserialize(user.Ticket);
            // A ticket whose expiry is at or after the current UTC time marks the account as
            // online, so it is locked; a missing ticket or a null expiry lets the edit proceed.
            if (tickets is {Expires: not null} && tickets.Expires.Value >= DateTime.UtcNow) throw new Exception("Редактирование параметров учётных записей со статусом «онлайн» запрещено.");

            QmUserRights userRights = null;

            // The filial stored on the user is compared with the requested one to decide which
            // rights query applies.
            if (user.FilialId == data.FilialId) userRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, user.FilialId);
            else userRights = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);

            if (userRights == null || !userRights.Allowed) throw new Exception("У вас недостаточно прав для выполнения данной операции");
            // The comparison ignores case, so a change of case alone skips the uniqueness check.
            if (user.Login.ToLower() != data.Login.ToLower())
            {
                if (user.Login.ToLower() == "admin") throw new Exception("Невозможно изменить логин системной учетной записи");
                if (await _repositoryManager.UserRepository.UserExist(data.Login)) throw new Exception("Пользователь с таким логином уже существует");
            }

            // Any roles already on the DTO are discarded: User is always set, and each submitted
            // code is OR-ed in as a flag.
            data.Roles = Roles.User;
            if (data.RoleValues != null) foreach (var code in data.RoleValues) data.Roles |= (Roles) code;

            // The profile name comes from the rights query, not from the DTO.
            user.Update(
                data.Num,
                data.Name,
                data.Login,
                DES.Encrypt(data.Password),
                data.Email,
                data.Roles,
                data.FilialId,
                data.DepartmentId,
                data.DepartmentCurator,
                data.PostId,
                userRights.ProfileName);

            await _repositoryManager.UserRepository.UpdateAsync(user);
            user = null;
            userRights = null;
        }
        catch (Exception ex)
        {
            // data?.Id lets logging still run when data itself was null.
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ApplicationServer,
                OperationType.Update,
                DebugLevel.ERROR,
                $"Обновление учётной записи пользователя {data?.Id}",
                ex,
                userName);

            throw;
        }
    }
}
