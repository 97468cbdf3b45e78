/*
 * Builds and runs queries over the training-module directory, and creates, edits and deletes its
 * entries on behalf of a named user. GetModuleSearchPredicate turns the table search parameters
 * and the user's data area into one filter expression. GetModuleOrderPredicate turns the sort
 * column and direction into an ordering function. The list and export methods both use the pair,
 * with the same page slice. Create, update and delete refuse to act in the root data area and
 * check edit rights for the module's data area first. Every public method writes a failure to the
 * system log and rethrows the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;

namespace WE.Services;

/// <summary>
/// Сервис бизнес-логики контроллера
/// </summary>
internal sealed partial class DesignerService : IDesignerService
{
    #region Реализация IDesignerService

    #region Работа с учебными модулями

    #region Вспомогательные методы

    /// <summary>
    /// Получение выражения фильтрации записей справочника учебных модулей
    /// </summary>
    /// <param name="search">Параметры среза записей таблицы веб-приложения</param>
    /// <param name="userFilialId">Область данных пользователя</param>
    private Expression<Func<Module, bool>> GetModuleSearchPredicate(SearchTableDto search, Guid? userFilialId)
    {
        try
        {
            // The view-rights predicate for the requested and the user's data area is the starting
            // point, and each later condition is combined with it through And.
            var predicate = GetModuleViewRightPredicate(search.filialid, userFilialId);

            if (!string.IsNullOrEmpty(search.search_data))
            {
                // The text is lowered and trimmed in the caller's search object itself, and the
                // lambdas below read search.search_data from that object, so they compare against
                // the normalized value.
                search.search_data = search.search_data.ToLower().Trim();
                // search_param picks the field: 0 number or name, 1 exact number, 2 name, 3 owning
                // program name, 4 last editor; any other value adds no text condition.
                switch (search.search_param)
                {
                    case 0:
                        // Because && binds tighter than ||, this reads as (number present and its
                        // text contains the input) or name contains it, so input "12" matches
                        // number 112 as well as the name "Module 12".
                        predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(search.search_data) ||
                                                       m.Name.ToLower().Contains(search.search_data));
                        break;

                    case 1:
                        // Non-numeric input such as "abc" adds no condition at all, so the number
                        // search then returns every row allowed by the other filters.
                        if (int.TryParse(search.search_data, out var num))
                        {
                            predicate = predicate.And(m => m.Num.HasValue && m.Num == num);
                        }
                        break;
                    case 2:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
                        break;
                    case 3:
                        // Only program links flagged Owner take part, so a module matches when the
                        // name of its owning program contains the text, not the name of any
                        // program that merely includes it.
                        predicate = predicate.And(m => m.Programs.Where(x => x.Owner && x.Program.Name.ToLower().Contains(search.search_data)).Count() != 0);
                        break;
                    case 4:
                        // Modules with no recorded editor are excluded before the name comparison.
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                        break;
                }
            }

            // The change-date range is applied after the text filter and whatever search_param was
            // chosen.
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            return predicate;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Получение предиката сортировки записей справочника учебных модулей
    /// </summary>
    /// <param name="search">Параметры среза записей таблицы веб-приложения</param>
    private Func<IQueryable<Module>, IOrderedQueryable<Module>> GetModuleOrderPredicate(SearchTableDto search)
    {
        try
        {
            Func<IQueryable<Module>, IOrderedQueryable<Module>>? order = null;

            // Only the exact string "asc" gives ascending order; any other value, null included,
            // falls to the descending branch, and each branch has a default, so the returned
            // function is never null.
            if (search.sord == "asc")
            {
                switch (search.sidx)
                {
                    case "num":
                        order = q => q.OrderBy(x => x.Num);
                        break;

                    case "name":
                        order = q => q.OrderBy(x => x.Name);
                        break;

                    case "filialName":
                        order = q => q.OrderBy(x => x.Filial!.Name);
                        break;

                    case "internal":
                        order = q => q.OrderBy(x => x.Internal);
                        break;

                    case "showProtocol":
                        order = q => q.OrderBy(x => x.ShowProtocol);
                        break;

                    case "includeInControlAll":
                        order = q => q.OrderBy(x => x.IncludeInControlAll);
                        break;

                    case "saveMaximumRating":
                        order = q => q.OrderBy(x => x.SaveMaximumRating);
                        break;

                    case "componentName":
                        order = q => q.OrderBy(x => x.ComponentType);
                        break;

                    case "courseCount":
                        // Counts only links where this module is owned by the program, not every
                        // program that includes it.
                        order = q => q.OrderBy(x => x.Programs.Where(x => x.Owner).Count());
                        break;

                    case "testItemCount":
                        // The item count is the sum of the module's documents, trainings, sequence
                        // tasks and programmable tasks.
                        order = q => q.OrderBy(x => x.Documents.Count + x.Trainings.Count + x.SequenceTasks.Count + x.ProgrammableTasks.Count);
                        break;

                    case "publisherName":
                        // Sorts by the name of the first owning program; a module without an owner
                        // sorts on a null name.
                        order = q => q.OrderBy(x => x.Programs.Where(x => x.Owner).Select(x => x.Program.Name).FirstOrDefault());
                        break;

                    case "userHasChanged":
                        order = q => q.OrderBy(x => x.UserHasChanged);
                        break;
                    default:
                        // An unknown or empty column name sorts by change date.
                        order = q => q.OrderBy(x => x.DateOfChange);
                        break;
                }
            }
            else
            {
                // Mirrors the ascending switch column for column, with OrderByDescending.
                switch (search.sidx)
                {
                    case "num":
                        order = q => q.OrderByDescending(x => x.Num);
                        break;

                    case "name":
                        order = q => q.OrderByDescending(x => x.Name);
                        break;

                    case "filialName":
                        order = q => q.OrderByDescending(x => x.Filial!.Name);
                        break;

                    case "internal":
                        order = q => q.OrderByDescending(x => x.Internal);
                        break;

                    case "showProtocol":
                        order = q => q.OrderByDescending(x => x.ShowProtocol);
                        break;

                    case "includeInControlAll":
                        order = q => q.OrderByDescending(x => x.IncludeInControlAll);
                        break;

                    case "saveMaximumRating":
                        order = q => q.OrderByDescending(x => x.SaveMaximumRating);
                        break;

                    case "componentName":
                        order = q => q.OrderByDescending(x => x.ComponentType);
                        break;

                    case "courseCount":
                        order = q => q.OrderByDescending(x => x.Programs.Where(x => x.Owner).Count());
                        break;

                    case "testItemCount":
                        order = q => q.OrderByDescending(x => x.Documents.Count + x.Trainings.Count + x.SequenceTasks.Count + x.ProgrammableTasks.Count);
                        break;

                    case "publisherName":
                        order = q => q.OrderByDescending(x => x.Programs.Where(x => x.Owner).Select(x => x.Program.Name).FirstOrDefault());
                        break;

                    case "userHasChanged":
                        order = q => q.OrderByDescending(x => x.UserHasChanged);
                        break;
                    default:
                        order = q => q.OrderByDescending(x => x.DateOfChange);
                        break;
                }
            }

            return order;
        }
        catch
        {
            throw;
        }
    }

    #endregion

    public async Task<DataTableResponseDto<ModuleTableDto>> GetModulesAsync(SearchTableDto search, string userName)
    {
        try
        {
            // The user's data area narrows which modules the predicate allows to be viewed.
            var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

            var predicate = GetModuleSearchPredicate(search, userFilialId);
            var orderBy = GetModuleOrderPredicate(search);

            // The total is counted with the same filter but without paging, so it covers every
            // matching row.
            var totalRecords = await _repositoryManager.ModuleRepository.CountAsync(predicate);
            // Pages are rounded up: 45 records with 20 rows per page give ceil(2.25) = 3; no
            // records give 0 pages.
            var totalPages = totalRecords != 0
                ? (int)Math.Ceiling((double)totalRecords / search.rows)
                : 0;

            // page is 1-based: page 3 with 20 rows skips 40 records and takes the next 20.
            var models = await _repositoryManager.ModuleRepository.GetModulesAsync(
                predicate,
                orderBy,
                (search.page - 1) * search.rows,
                search.rows);

            // The response carries the page count, the current page, the unpaged total and the
            // mapped rows of this page.
            return new DataTableResponseDto<ModuleTableDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<ModuleTableDto>>(models));
        }
        catch(Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.INFO,
                "Получение списка учебных модулей", ex);
            throw;
        }
    }

    public async Task<EntityResponseDto<ModuleDto>> GetModuleAsync(Guid id)
    {
        try
        {
            var model = await _repositoryManager.ModuleRepository.GetModuleAsync(id);
            // A missing record is raised as an exception so that the catch below logs it like any
            // other failure.
            if (model == null) throw new Exception("Запись не найдена");            

            return new EntityResponseDto<ModuleDto>(ServiceMapper.Mapper.Map<ModuleDto>(model));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.INFO,
                $"Получение учебного модуля {id}", ex);
            throw;
        }
    }

    public async Task<IReadOnlyList<ModuleDto>> DeleteModulesAsync(Guid[] ids, string userName)
    {
        try
        {
            // An empty key array is rejected before any database access.
            if (ids.Length == 0) throw new ArgumentException("Полученный список ключей пуст");            

            var modules = await _repositoryManager.ModuleRepository.GetModulesAsync(ids);
            if (modules.Count == 0) throw new Exception("Записи не найдены");            

            // All loaded modules must share one FilialId (modules without one form a single
            // group), because the rights check below is made for one data area only.
            if (modules.GroupBy(m => m.FilialId).Count() != 1)
            {
                throw new Exception("Операция множественного удаления доступна для записей, относящихся к одной области данных");
            }

            var modulesFilialId = modules[0].FilialId;

            // The data area is taken from the first module, which stands for the whole set after
            // the grouping check.
            if (modulesFilialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Удаление учебных модулей корневой области данных запрещено");
            }

            // Missing rights information and a refused right both end the operation before
            // anything is deleted.
            var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, modulesFilialId);
            if (user == null || !user.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            await _repositoryManager.ModuleRepository.DeleteAsync(ids);

            // The entities loaded before deletion are mapped and returned, so the caller receives
            // the records that were removed.
            return ServiceMapper.Mapper.Map<IReadOnlyList<ModuleDto>>(modules);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Delete, DebugLevel.INFO,
                "Удаление учебных модулей", ex, userName);
            throw;
        }
    }
    
    public async Task AddModuleAsync(ModuleDto module, string userName)
    {
        try
        {
            // A null model or an empty name is refused with an ArgumentException.
            if (module == null || string.IsNullOrEmpty(module.Name))
            {
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            }            

            // An explicit root area is refused before the rights query; the check is repeated
            // below because a null area is filled from the user's own area, which may itself be
            // root.
            if (module.FilialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Создание нового учебного модуля в корневой области данных запрещено");
            }

            // FilialId may still be null here and is passed to the rights query unchanged.
            var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, module.FilialId);
            if (user == null || !user.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            if (!module.FilialId.HasValue)
            {                
                module.FilialId = user.FilialId;
                if (module.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание нового учебного модуля в корневой области данных запрещено");
                }
            }

            // The "internal only" flag may be set only inside the user's own area: a user of area
            // A creating an internal module in area B is refused.
            if (user.FilialId != module.FilialId && module.Internal)
            {
                throw new Exception("У вас недостаточно прав для установки признака «Доступен только внутри области данных»");
            }

            // The user's profile name is stored as the author of the change.
            var newObj = new Module(
                module.Num,
                module.Name,
                module.Internal,
                module.IncludeInControlAll,
                module.ShowProtocol,
                module.SaveMaximumRating,
                module.IntermediateAttestation,
                module.ComponentType,
                module.FilialId,
                user.ProfileName);

            // The module is stored before the program link that refers to newObj.Id.
            await _repositoryManager.ModuleRepository.AddAsync(newObj);
            if (module.PublisherId.HasValue)
            {
                // The link to the publishing program is added as owner at the program's next free
                // position; idx++ passes the current value.
                var idx = await _repositoryManager.CourseModuleRepository.GetNextNumberAsync(module.PublisherId.Value);
                await _repositoryManager.CourseModuleRepository.AddAsync(new ProgramModule(module.PublisherId.Value, newObj.Id, true, idx++, user.ProfileName));
            }
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Create, DebugLevel.INFO,
                "Создание нового учебного модуля", ex, userName);
            throw;
        }
    }

    public async Task UpdateModuleAsync(ModuleDto module, string userName)
    {
        try
        {
            if (module == null || string.IsNullOrEmpty(module.Name))
            {
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            }

            // Access is judged against the stored record, not the DTO, and the stored FilialId is
            // passed back to Update, so an edit cannot move a module to another data area.
            var dbModule = await _repositoryManager.ModuleRepository.GetAsync(module.Id);
            if (dbModule == null) throw new Exception("Запись не найдена");            

            if (dbModule.FilialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Редактирование учебного модуля корневой области данных запрещено");
            }

            var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbModule.FilialId);
            if (user == null || !user.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // Same own-area rule for the internal flag as on creation, measured against the stored
            // data area.
            if (user.FilialId != dbModule.FilialId && module.Internal)
            {
                throw new Exception("У вас недостаточно прав для редактирования признака «Доступен только внутри области данных»");
            }

            // Changing the component type first deletes the content of the old type: questions and
            // documents for theory, trainings, sequence tasks or programmable tasks for the
            // others; any other old type deletes nothing.
            if (module.ComponentType != dbModule.ComponentType)
            {
                switch (dbModule.ComponentType)
                {
                    case ComponentType.Theory:
                        await _repositoryManager.ModuleQuestionRepository.DeleteByModuleIdAsync(module.Id);
                        await _repositoryManager.ModuleDocumentRepository.DeleteByModuleIdAsync(module.Id);
                        break;
                    case ComponentType.Training:
                        await _repositoryManager.ModuleTrainingRepository.DeleteByModuleIdAsync(module.Id);
                        break;
                    case ComponentType.SequenceTask:
                        await _repositoryManager.ModuleSequenceTaskRepository.DeleteByModuleIdAsync(module.Id);
                        break;
                    case ComponentType.CalculationTask:
                        await _repositoryManager.ModuleProgrammableTaskRepository.DeleteByModuleIdAsync(module.Id);
                        break;
                }
            }

            dbModule.Update(
                module.Num,
                module.Name,
                module.Internal,
                module.IncludeInControlAll,
                module.ShowProtocol,
                module.SaveMaximumRating,
                module.IntermediateAttestation,
                module.ComponentType,
                dbModule.FilialId,
                user.ProfileName);
            await _repositoryManager.ModuleRepository.UpdateAsync(dbModule);

            // Ownership is reassigned over all program links: the link to PublisherId becomes
            // owner and every other link loses it, so a null PublisherId leaves the module with no
            // owner; add stays true when no link to PublisherId exists.
            var add = true;
            var programs = await _repositoryManager.CourseModuleRepository.GetModuleCoursesAsync(module.Id);
            foreach (var cm in programs)
            {
                if (cm.ProgramId == module.PublisherId)
                {
                    add = false;
                    if (!cm.Owner) cm.Owner = true;
                }
                else if (cm.Owner) cm.Owner = false;
            }
            // All loaded links are written back, including those whose Owner flag did not change.
            await _repositoryManager.CourseModuleRepository.UpdateAsync(programs);

            // When the new publisher had no link yet, one is appended as owner at that program's
            // next position.
            if (add && module.PublisherId.HasValue)
            {
                var idx = await _repositoryManager.CourseModuleRepository.GetNextNumberAsync(module.PublisherId.Value);
                await _repositoryManager.CourseModuleRepository.AddAsync(new ProgramModule(module.PublisherId.Value, module.Id, true, idx++, user.ProfileName));
            }
        }
        catch (Exception ex)
        {
            // module?.Id is used because the model may be the null one rejected above.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Update, DebugLevel.INFO,
                $"Обновление учебного модуля {module?.Id}", ex, userName);
            throw;
        }
    }

    public async Task<SimpleResponseDto<int>> GetNextModuleNumberAsync(Guid? filialId)
    {
        try
        {
            // The next number is requested for the given data area, which may be null.
            return new SimpleResponseDto<int>(await _repositoryManager.ModuleRepository.GetNextNumberAsync(filialId));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.INFO,
                "Получение следующего номера учебного модуля", ex);
            throw;
        }
    }

    public async Task<FileDto> GetModuleReportAsync(SearchTableDto search, string userName, string format, string template)
    {
        try
        {
            var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

            var predicate = GetModuleSearchPredicate(search, userFilialId);
            var orderBy = GetModuleOrderPredicate(search);

            // The export uses the same filter, order and page slice as the table, so the file
            // holds only the rows of the current page.
            var models = await _repositoryManager.ModuleRepository.GetModulesAsync(
                predicate,
                 orderBy,
                (search.page - 1) * search.rows,
                search.rows);

            // Format and template are passed through unchanged to the report generator, and the
            // file gets a fixed title with the requested format.
            var data = _reportGenerator.BuildModuleReport(ServiceMapper.Mapper.Map<IReadOnlyList<ModuleTableDto>>(models), format, template);
            return new FileDto("Учебные модули", format, data);
        }
        catch(Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.INFO,
                "Экспорт справочника учебных модулей", ex);
            throw;
        }
    }

    #endregion

    #endregion    
}
