/*
 * Copies a module as a new record under a new name. CopyModuleAsync builds the copy's details from
 * the source module, the current filial and the user, then passes them with the source id to the
 * module repository. Any failure is written to the system log and rethrown.
 */
using AutoMapper;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Services.Contracts;
using WE.Services.Extensions;
using WE.Services.Mapper;
using System;
using System.Threading.Tasks;

namespace WE.Services;

internal sealed partial class DesignerService
{
    #region Local methods

    /// <summary>
    /// The copy takes the current filial's identifiers, the user's name, the source version, and
    /// the source name followed by " копия". A module named Base becomes "Base копия".
    /// </summary>
    private QmModuleDetail CreateQmModuleDetail(ModuleDto module, string userName) => new()
    {
        FilialId = filial.CurrentFilialId,
        FilialInternal = filial.CurrentFilialInternal,
        UserName = userName,
        ModuleName = $"{module.Name} копия",
        ModuleVersion = module.SysVersion
    };

    #endregion

    /// <summary>Процедура копирования модуля в рамках одного филиала</summary>
    /// <param name="module">Модуль для копирования</param>
    /// <param name="userName">Имя пользователя, который копирует модуль</param>
    public async Task CopyModuleAsync(ModuleDto module, string userName)
    {
        try
        {
            var module2Copy = CreateQmModuleDetail(module, userName);
            await _repositoryManager.ModuleRepository.CopyModuleAsync(module.Id, module2Copy);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.System, OperationType.Unknown,
                DebugLevel.Error, $"Копирование модуля {module.Name} ({module.Id})", ex);
            throw;
        }
    }
}
