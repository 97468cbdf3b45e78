/*
 * Updates an existing user account after a chain of checks. The checks are: required fields are
 * present, the target filial is not the root data area, the curator flag has a department, the
 * caller may edit that filial's data, the record exists and its login is unchanged. Only after all
 * of them pass are the stored entity's fields overwritten and saved through the user repository.
 * Any exception raised on the way is written to the system log under the administration subsystem
 * with the caller's name, then rethrown.
 */
using AutoMapper;
using WE.Common.Extensions;
using WE.Common.Security;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using System.Linq.Expressions;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;

namespace WE.Services
{
    /// <summary>
    /// Сервис администратора (разграничение прав пользователей)
    /// </summary>
    internal sealed partial class AdminService : IAdminService
    {
        /// <summary>
        /// Обновление учетной записи пользователя
        /// </summary>
        /// <param name="data">Обновляемые данные</param>
        /// <param name="userName">Имя пользователя (права доступа для редактирования и сведения в журнал)</param>
        public async Task UpdateUserAsync(UserProfileSecurityDto data, string userName)
        {
            try
            {
                // Name, login and filial are mandatory, and an empty string is rejected the same
                // way as null.
                if (data is null || string.IsNullOrEmpty(data.Name) || string.IsNullOrEmpty(data.Login) || data.FilialId is null)
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }
                // The root data area is closed to account edits whatever the caller's rights are,
                // so this check comes before the rights lookup.
                if (data.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование параметров учётной записи пользователя корневой области данных запрещено");
                }
                // The curator flag requires a department, so a request that clears the department
                // while keeping the flag is refused instead of being saved.
                if (data.DepartmentId is null && data.DepartmentCurator)
                {
                    throw new Exception("Невозможно удалить подразделение при наличии признака «Проверяющий»");
                }

                // Rights are looked up for the filial named in the incoming data, which is the
                // filial the account is given by the update below.
                var rightsToEdit = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, data.FilialId);
                if (rightsToEdit is null || !rightsToEdit.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                var element = await _repositoryManager.UserRepository.GetAsync(data.Id);
                if (element is null)
                {
                    throw new Exception("Запись не найдена");
                }

                // The comparison ignores letter case, so "Ivanov" against "ivanov" passes, while
                // any other difference in the login is refused.
                if (element.Login.ToLower() != data.Login.ToLower())
                {
                    throw new Exception("У вас недостаточно прав для смены логина");
                }
                // The password from the DTO goes through DES.Encrypt before it reaches the entity,
                // and all editable fields are handed to Update in one call.
                element.Update(data.Name, DES.Encrypt(data.Password), data.Email, data.DepartmentId, data.PostId, data.FilialId,
                data.ProfileName);

                await _repositoryManager.UserRepository.UpdateAsync(element);
            }
            catch (Exception ex)
            {
                // The failure is logged before the rethrow, so it is recorded even though the
                // caller still receives the exception.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Update,
                    DebugLevel.Release,
                    $"Обновление учётной записи пользователя {data.Id}",
                    ex,
                    userName);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }
    }
}
