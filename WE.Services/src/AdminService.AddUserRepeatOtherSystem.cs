/*
 * Implements three admin operations on the partial AdminService, each going through the repository
 * manager. It creates a user account after validation and permission checks, projects the filials
 * returned for a user into tree rows, and lists the e-mail addresses of a group's users, filtered
 * and limited by a search model. User creation logs any failure to the system log and rethrows it;
 * the other two methods return success wrappers and let exceptions propagate.
 */
using AutoMapper;
using WE.Common.Models;
using WE.Common.Security;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Exceptions;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Core.QueryModels.Base;
using WE.Domain.Interfaces.Manager;
using WE.Domain.Interfaces.Services;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.Interfaces.Business;

namespace WE.Services
{
    internal sealed partial class AdminService : IAdminService
    {
        public async Task AddUserAsync(string userName, UserProfileSecurityDto data)
        {
            try
            {
                // Checks run in order: required fields, root data area, curator without
                // department, duplicate login, then edit rights, so the first failing rule decides
                // the message.
                if (data is null || string.IsNullOrEmpty(data.Name) || string.IsNullOrEmpty(data.Login))
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                if (data.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Создание новой учётной записи пользователя в корневой области данных запрещено");

                if (data.DepartmentId is null && data.DepartmentCurator)
                    throw new Exception("Невозможно установить признак «Проверяющий» при отсутствии подразделения у пользователя");

                if (await _repositoryManager.UserRepository.UserExist(data.Login))
                    throw new Exception("Пользователь с таким логином уже существует");

                // The rights result also supplies the fallback filial and the profile name used
                // below; a null result or an Allowed value other than true is treated as denied.
                var válidationModel = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, data.FilialId);
                if (válidationModel?.Allowed != true)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Any incoming Roles value is discarded and rebuilt by OR-ing RoleValues, so
                // values 1 and 4 give (Roles)5; a null list leaves none.
                data.Roles = Roles.none;
                if (data.RoleValues is not null)
                    foreach (int role in data.RoleValues)
                        data.Roles |= (Roles)role;

                // The root check above tests only the supplied value, so a null filial is replaced
                // here by the filial from the rights check.
                if (data.FilialId is null)
                    data.FilialId = válidationModel.FilialId;

                // The password is DES-encrypted before being stored.
                await _repositoryManager.UserRepository.AddAsync(new(data.Id, data.Num, data.Name, data.Login, DES.Encrypt(data.Password), data.Email, data.Roles, data.FilialId, data.DepartmentId, data.DepartmentCurator, data.PostId, ProfileName: válidationModel.ProfileName));
            }
            catch (Exception exeption)
            {
                // Every exception, including the validation ones above, is logged with the
                // caller's name, and the bare throw keeps the original stack trace.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Server, OperationType.Add, DebugLevel.Error, "Создание новой учётной записи пользователя", exeption, userName);
                throw;
            }
        }

        public async Task<DataTableResponseDto<FilialTreeDto>> GetFilialTreeItemsAsync(string userName, string? filter = null)
        {
            var treeItems = new List<FilialTreeDto>();
            IReadOnlyList<QmFilial> items = await _repositoryManager.UserRepository.GetFilialsAsync(userName, filter);
            // A null Languages becomes an empty array. Expanded is true only when exactly two
            // items list this item as parent: 2 children gives 2 - 1 == 1, while 1 or 3 give
            // false.
            foreach (var item in items)
                treeItems.Add(new()
                {
                    Id = item.Id.ToString(),
                    Parent = item.Parent,
                    Num = item.Num,
                    Name = item.Name,
                    Level = item.Level,
                    GroupCode = item.GroupCode,
                    FactAddress = item.FactAddress,
                    PostAddress = item.PostAddress,
                    Phone = item.Phone,
                    Languages = item.Languages is null ? Array.Empty<Guid>() : item.Languages.Select(l => l.LanguageID),
                    UseFiscal = item.UseFiscal,
                    UseOrganizations = item.UseOrganizations,
                    CreateDerived = item.CreateDerived,
                    ParentUseFiscal = item.ParentUseFiscal,
                    Child = item.HasChild,
                    Expanded = items.Where(i => i.Parent == item.Id).Count() - 1 == 1
                });

            return DataTableResponseDto<FilialTreeDto>.Success(treeItems);
        }

        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetGroupUsersProfileNamesAsync(Guid groupId, SearchTableDto search)
        {
            // Guid.Empty skips the group lookup and is passed unchanged to GetUsersByGroup.
            if (groupId != Guid.Empty)
            {
                var group = await _repositoryManager.UserGroupRepository.FirstOrDefaultAsync(g => g.Id == groupId, null, true);
                // A missing or non-Regular group yields an empty success rather than an error.
                if (group is null || group.Type != UserGroupType.Regular)
                    return EntityResponseDto<IReadOnlyList<string>>.Success(new List<string>());
            }

            IQueryable<User> query = _repositoryManager.UserRepository.GetUsersByGroup(groupId)
                .Select(u => new User() { Id = u.Id, Email = u.Email });

            // Filtering runs before taking, so the limit counts only matching users.
            query = query.WhereSearch(search);
            query = query.TakeSearch(search);

            return EntityResponseDto<IReadOnlyList<string>>.Success(await query.Select(u => u.Email).ToArrayAsync());
        }
    }
}
