/*
 * Returns distinct module names for autocomplete. The caller's filial is taken from the user
 * repository and turned into a view-rights predicate. The module repository then returns key/name
 * pairs that match the search term under that predicate. Failures are logged as a read in the
 * configuring subsystem and rethrown.
 */
using AutoMapper;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using System.Threading.Tasks;
using WE.Services.Mapper;
using WE.Services.Contracts;
using WE.Domain.Core.QueryModels;
using System;
using System.Collections.Generic;
using System.Linq;
using WE.Domain.Core.Entities;
using System.Linq.Expressions;
using WE.Domain.Core.Keys;
using WE.Domain.Core.Enums;
using WE.Common.Extensions;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Получение записей для автозаполнения наименования учебного модуля
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetModuleAutocompleteRecordsAsync(SearchTableDto search, string userName)
        {
            try
            {
                var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
                var predicate = GetModuleViewRightPredicate(null, userFilialId);
                var result = await _repositoryManager.ModuleRepository.GetKeyNamesAsync(predicate, search.term);
                // Distinct collapses modules that share a name, so two modules both named "Safety"
                // give a single suggestion.
                return new EntityResponseDto<IReadOnlyList<string>>(result.Select(m => m.Name).Distinct().ToList());
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Сonfiguring, OperationType.Reading,
                    DebugLevel.Error, $"Получение записей для автозаполнения наименования учебного модуля", ex, userName);
                throw;
            }
        }
    }
}
