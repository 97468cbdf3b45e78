/*
 * Builds the paged table of a module's learning units, choosing the kind of unit from the module's
 * component type. Training tasks and sequence tasks follow the same path. A filter expression is
 * built from the module id, the search text and the date range, and a sort function from the
 * column and direction. The filter is used to count rows, then one page is fetched with filter,
 * sort, skip and take and mapped to ModuleComponentDto. The search text on the shared
 * SearchTableDto is normalized in place, and the count and the page use the same filter, so totals
 * and rows agree.
 */
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Mapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace WE.Services;

internal sealed partial class DesignerService
{
    /// <summary>Получить таблицу единиц обучения</summary>
    /// <param name="search">Параметры поиска таблицы</param>
    /// <param name="moduleId">Модуль</param>
    public async Task<DataTableResponseDto<ModuleComponentDto>> GetModuleLearningUnitsAsync(SearchTableDto search, Guid moduleId)
    {
        try
        {
            // The component type is requested before the switch and awaited in its head. A type
            // with no case here falls to default, and its exception is logged and rethrown by the
            // catch below like any other failure.
            var componentType = _repositoryManager.ModuleRepository.GetComponentTypeAsync(moduleId);
            switch (await componentType)
            {
                // Each component type maps to one handler whose table is returned as is.
                case ComponentType.Theory:
                    return await GetModuleDocumentUnitsAsync(search, moduleId);

                case ComponentType.Training:
                    return await GetModuleTrainingUnitsAsync(search, moduleId);

                case ComponentType.SequenceTask:
                    return await GetModuleSequenceTaskUnitsAsync(search, moduleId);

                case ComponentType.CalculationTask:
                    return await GetModuleProgrammableTaskUnitsAsync(search, moduleId);

                default: throw new Exception("Не удалось определить тип компонентов модуля");
            }
        }
        catch (Exception ex)
        {
            // The training and sequence-task builders rethrow without logging, so their failures
            // are logged once, here.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.System, OperationType.Other, DebugLevel.ERROR,
                $"Получение списка компонентов модуля", ex);
            throw;
        }
    }

    #region ModuleTrainingUnits

    /// <summary>Получить таблицу учебных задач</summary>
    /// <param name="search">Параметры поиска таблицы</param>
    /// <param name="moduleId">Модуль</param>
    private Expression<Func<ModuleTraining, bool>> GetModuleTrainingUnitsSearchPredicate(SearchTableDto search, Guid moduleId)
    {
        try
        {
            // Starts from an always-true expression so each filter can be AND-ed on. The module
            // filter is always applied, so units of other modules never appear, whatever the
            // search.
            var predicate = PredicateBuilder.True<ModuleTraining>();
            predicate = predicate.And(m => m.ModuleId == moduleId);
            // Text filters apply only when search text is given. Null or empty text leaves only
            // the module and date filters.
            if (!string.IsNullOrEmpty(search.search_data))
            {
                // The text is lowercased and trimmed on the caller's SearchTableDto itself. The
                // lambdas below read search.search_data, so they compare against the normalized
                // value. Repeating this step gives the same value.
                search.search_data = search.search_data.ToLower().Trim();
                // A search_param outside 0 to 4 adds no text filter.
                switch (search.search_param)
                {
                    case 0: //по всем колонкам
                        // && binds tighter than ||, so a unit matches when the text of its number
                        // contains the search text, or when its lowercased name does. The number
                        // match is a substring match, so "12" matches 12, 112 and 120.
                        predicate = predicate.And(m => m.Training.Num!.HasValue && m.Training.Num.ToString()!.Contains(search.search_data)
                            || m.Training.Name.ToLower().Contains(search.search_data));
                        break;

                    case 1: //по номер
                        // Only text that parses as a whole number filters by exact Num. Text that
                        // does not parse adds no filter, so every unit of the module within the
                        // date range matches.
                        if (int.TryParse(search.search_data, out var num))
                            predicate = predicate.And(m => m.Training.Num!.HasValue && m.Training.Num == num);
                        break;

                    case 2: //по наименованию
                        predicate = predicate.And(m => m.Training.Name.ToLower().Contains(search.search_data));
                        break;

                    case 3: //по филиалу
                        // Units without a filial are excluded, and the filial name is compared in
                        // lower case, like the search text.
                        predicate = predicate.And(m => m.Training.FilialId!.HasValue
                            && m.Training.Filial!.Name.ToLower().Contains(search.search_data));
                        break;

                    case 4: //по пользователю
                        // Matches on the unit's own UserHasChanged and skips units where it is
                        // null or empty.
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                        break;
                }
            }

            // The date range on DateOfChange is AND-ed last, so it narrows the result of every
            // text filter above.
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);
            return predicate;
        }
        catch
        {
            throw;
        }
    }

    private Func<IQueryable<ModuleTraining>, IOrderedQueryable<ModuleTraining>> GetModuleTrainingUnitsOrderPredicate(SearchTableDto search)
    {
        try
        {
            // Any sord other than the exact, case-sensitive "asc", including null, sorts
            // descending. An unknown or missing sidx falls to the default order by the module's
            // DateOfChange.
            Func<IQueryable<ModuleTraining>, IOrderedQueryable<ModuleTraining>>? orderBy = null;
            if (search.sord == "asc")
            {
                switch (search.sidx)
                {
                    case "num": orderBy = q => q.OrderBy(m => m.Training.Num); break;
                    case "name": orderBy = q => q.OrderBy(m => m.Training.Name); break;
                    case "filialName": orderBy = q => q.OrderBy(m => m.Training.Filial!.Name); break;
                    case "internal": orderBy = q => q.OrderBy(m => m.Training.Internal); break;
                    case "totalItemCount": orderBy = q => q.OrderBy(m => m.Module.DateOfChange); break;
                    // This sorts by the unit's own UserHasChanged, the same field the user search
                    // filters on.
                    case "userHasChanged": orderBy = q => q.OrderBy(m => m.UserHasChanged); break;
                    default: orderBy = q => q.OrderBy(m => m.Module.DateOfChange); break;
                }
            }
            else
            {
                switch (search.sidx)
                {
                    case "num": orderBy = q => q.OrderByDescending(m => m.Training.Num); break;
                    case "name": orderBy = q => q.OrderByDescending(m => m.Training.Name); break;
                    case "filialName": orderBy = q => q.OrderByDescending(m => m.Training.Filial!.Name); break;
                    case "internal": orderBy = q => q.OrderByDescending(m => m.Training.Internal); break;
                    case "totalItemCount": orderBy = q => q.OrderByDescending(m => m.Module.DateOfChange); break;
                    case "userHasChanged": orderBy = q => q.OrderByDescending(m => m.UserHasChanged); break;
                    default: orderBy = q => q.OrderByDescending(m => m.Module.DateOfChange); break;
                }
            }
            // Every branch assigns orderBy, so the returned value is never null despite the
            // nullable declaration.
            return orderBy;
        }
        catch
        {
            throw;
        }
    }

    private async Task<DataTableResponseDto<ModuleComponentDto>> GetModuleTrainingUnitsAsync(SearchTableDto search, Guid moduleId)
    {
        try
        {
            // The filter and sort are built once and shared by the count and the page query, so
            // the totals and the rows describe the same set.
            var predicate = GetModuleTrainingUnitsSearchPredicate(search, moduleId);
            var orderBy = GetModuleTrainingUnitsOrderPredicate(search);
            var totalRecords = await _repositoryManager.ModuleTrainingRepository.CountAsync(predicate);
            // Pages round up: 25 matching units with 10 rows per page give 2.5, so 3 pages. No
            // matches give 0 pages.
            var totalPages = totalRecords == 0 ? 0 : (int)Math.Ceiling(totalRecords / (double)search.rows);
            var moduleTrainings = await _repositoryManager.ModuleTrainingRepository
                .GetModuleTrainingsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
            var moduleTrainingsDto = ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(moduleTrainings);
            // The requested page number is returned unchanged alongside the computed totals.
            return new DataTableResponseDto<ModuleComponentDto>(totalPages, search.page, totalRecords, moduleTrainingsDto);
        }
        catch
        {
            throw;
        }
    }

    #endregion

    #region ModuleSequenceTaskUnits

    /// <summary>Получить таблицу плановых последовательностей</summary>
    /// <param name="search">Параметры поиска таблицы</param>
    /// <param name="moduleId">Модуль</param>
    private Expression<Func<ModuleSequenceTask, bool>> GetModuleSequenceTaskUnitsSearchPredicate(SearchTableDto search, Guid moduleId)
    {
        try
        {
            // Built the same way as the training-task filter, but reading the fields of
            // SequenceTask instead of Training. Keep the two in step when a search column changes.
            var predicate = PredicateBuilder.True<ModuleSequenceTask>();
            predicate = predicate.And(m => m.ModuleId == moduleId);
            if (!string.IsNullOrEmpty(search.search_data))
            {
                search.search_data = search.search_data.ToLower().Trim();
                switch (search.search_param)
                {
                    case 0: //по всем колонкам
                        predicate = predicate.And(m => m.SequenceTask.Num!.HasValue && m.SequenceTask.Num.ToString()!.Contains(search.search_data)
                            || m.SequenceTask.Name.ToLower().Contains(search.search_data));
                        break;

                    case 1: //по номер
                        if (int.TryParse(search.search_data, out var num))
                            predicate = predicate.And(m => m.SequenceTask.Num!.HasValue && m.SequenceTask.Num == num);
                        break;

                    case 2: //по наименованию
                        predicate = predicate.And(m => m.SequenceTask.Name.ToLower().Contains(search.search_data));
                        break;

                    case 3: //по филиалу
                        predicate = predicate.And(m => m.SequenceTask.FilialId!.HasValue
                            && m.SequenceTask.Filial!.Name.ToLower().Contains(search.search_data));
                        break;

                    case 4: //по пользователю
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                        break;
                }
            }

            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);
            return predicate;
        }
        catch
        {
            throw;
        }
    }

    private Func<IQueryable<ModuleSequenceTask>, IOrderedQueryable<ModuleSequenceTask>> GetModuleSequenceTaskUnitsOrderPredicate(SearchTableDto search)
    {
        try
        {
            Func<IQueryable<ModuleSequenceTask>, IOrderedQueryable<ModuleSequenceTask>>? orderBy = null;
            // Mirrors the training-task ordering over SequenceTask fields, with the same fallback
            // to descending order and to the default column.
            if (search.sord == "asc")
            {
                switch (search.sidx)
                {
                    case "num": orderBy = q => q.OrderBy(m => m.SequenceTask.Num); break;
                    case "name": orderBy = q => q.OrderBy(m => m.SequenceTask.Name); break;
                    case "filialName": orderBy = q => q.OrderBy(m => m.SequenceTask.Filial!.Name); break;
                    case "internal": orderBy = q => q.OrderBy(m => m.SequenceTask.Internal); break;
                    case "totalItemCount": orderBy = q => q.OrderBy(m => m.Module.DateOfChange); break;
                    case "userHasChanged": orderBy = q => q.OrderBy(m => m.UserHasChanged); break;
                    default: orderBy = q => q.OrderBy(m => m.Module.DateOfChange); break;
                }
            }
            else
            {
                switch (search.sidx)
                {
                    case "num": orderBy = q => q.OrderByDescending(m => m.SequenceTask.Num); break;
                    case "name": orderBy = q => q.OrderByDescending(m => m.SequenceTask.Name); break;
                    case "filialName": orderBy = q => q.OrderByDescending(m => m.SequenceTask.Filial!.Name); break;
                    case "internal": orderBy = q => q.OrderByDescending(m => m.SequenceTask.Internal); break;
                    case "totalItemCount": orderBy = q => q.OrderByDescending(m => m.Module.DateOfChange); break;
                    case "userHasChanged": orderBy = q => q.OrderByDescending(m => m.UserHasChanged); break;
                    default: orderBy = q => q.OrderByDescending(m => m.Module.DateOfChange); break;
                }
            }
            return orderBy;
        }
        catch
        {
            throw;
        }
    }

    private async Task<DataTableResponseDto<ModuleComponentDto>> GetModuleSequenceTaskUnitsAsync(SearchTableDto search, Guid moduleId)
    {
        try
        {
            var predicate = GetModuleSequenceTaskUnitsSearchPredicate(search, moduleId);
            var orderBy = GetModuleSequenceTaskUnitsOrderPredicate(search);
            // The count runs before the page fetch with the same filter. Page count and skip are
            // computed exactly as for training tasks.
            var totalRecords = await _repositoryManager.ModuleSequenceTaskRepository.CountAsync(predicate);
            var totalPages = totalRecords == 0 ? 0 : (int)Math.Ceiling(totalRecords / (double)search.rows);
            var moduleSequenceTasks = await _repositoryManager.ModuleSequenceTaskRepository
                .GetModuleSequenceTasksAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
            var moduleSequenceTasksDto = ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(moduleSequenceTasks);
            return new DataTableResponseDto<ModuleComponentDto>(totalPages, search.page, totalRecords, moduleSequenceTasksDto);
        }
        catch
        {
            throw;
        }
    }

    #endregion
}
