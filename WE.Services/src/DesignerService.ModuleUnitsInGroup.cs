/*
 * Builds the designer's table of a learning module's components in one group and lets their
 * item-in-test count be changed. GetModuleUnitsInGroupAsync asks the module for its component
 * type, loads that type's entities from the matching repository and maps them to
 * ModuleComponentDto. It then filters, sorts and pages the whole list in memory.
 * UpdateItemsInTestAsync checks the module's data area and the user's rights, updates every
 * matching component entity of the module's type, then marks the module itself as changed. Both
 * methods write any failure to the system log and rethrow it.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
    #region Методы получения объектов в группе (таблица)

    /// <summary>
    /// Получить список учебных модулей в группе
    /// </summary>
    public async Task<DataTableResponseDto<ModuleComponentDto>> GetModuleUnitsInGroupAsync(SearchTableDto search, Guid moduleId, string grpName)
    {
        // Every exception in the body, including the unknown-type one below, is logged as a read
        // error and then rethrown.
        try
        {
            //получаем тип компонентов учебного модуля
            var moduleComponentsType = await _repositoryManager.ModuleRepository.GetComponentTypeAsync(moduleId);

            //список дто
            List<ModuleComponentDto> models = new();

            //получаем список компонентов группы и склеиваем их в таблицу по их типу
            switch (moduleComponentsType)
            {
                // Only these four component types are handled, and each has its own repository;
                // any new type needs a case here and a mapping to ModuleComponentDto in
                // ServiceMapper.
                case ComponentType.Theory:
                    var documentsList = await _repositoryManager.ModuleDocumentRepository.GetModuleDocumentsInGroupAsync(moduleId, grpName);
                    models = ServiceMapper.Mapper.Map<List<ModuleComponentDto>>(documentsList);
                    break;

                case ComponentType.Training:
                    var trainingsList = await _repositoryManager.ModuleTrainingRepository.GetModuleTrainingsInGroupAsync(moduleId, grpName);
                    models = ServiceMapper.Mapper.Map<List<ModuleComponentDto>>(trainingsList);
                    break;

                case ComponentType.SequenceTask:
                    var sequenceTaskList = await _repositoryManager.ModuleSequenceTaskRepository.GetModuleSequenceTasksInGroupAsync(moduleId, grpName);
                    models = ServiceMapper.Mapper.Map<List<ModuleComponentDto>>(sequenceTaskList);
                    break;

                case ComponentType.CalculationTask:
                    var programmableTasksList = await _repositoryManager.ModuleProgrammableTaskRepository.GetModuleProgrammableTasksInGroupAsync(moduleId, grpName);
                    models = ServiceMapper.Mapper.Map<List<ModuleComponentDto>>(programmableTasksList);
                    break;

                // Because this branch throws, models always holds a mapped list once the switch
                // ends.
                default:
                    throw new Exception("Не удалось определить тип компонентов модуля");
            }


            #region Фильтр

            //фильтр, если есть строка поиска не равная пустоте
            if (!string.IsNullOrEmpty(search.search_data))
            {
                // This trims and lowercases the caller's DTO in place. A whitespace-only string
                // becomes empty here, and Contains("") then matches every row.
                search.search_data = search.search_data.ToLower().Trim();
                // An unknown search_param leaves the list unfiltered.
                switch (search.search_param)
                {
                    // Matching is on substrings of the number's text, so "12" finds 12, 112 and
                    // 120. Rows without a number can still match by name.
                    case 0: //по номеру, имени (если в имени может быть цифра, то по имени тоже)
                        models = models.Where(m => (m.Num.HasValue && m.Num.ToString().Contains(search.search_data)) || (m.Name.ToLower().Contains(search.search_data))).ToList();
                        break;

                    case 1: //по объёму текста
                        // Non-numeric input skips the volume filter entirely, so all rows stay.
                        if (int.TryParse(search.search_data, out int num))
                        {
                            //наименьший объур текста, валидный для выборки
                            int minTotalItemCount = 0;
                            //назначение такого делта t объёма текста для выборки, чтобы критерий соответствовал запросу
                            int DELTA = 0;

                            // The tolerance window widens as the requested volume grows. Zero and
                            // negative numbers also land in this first band.
                            if (num <= 5)
                            {
                                minTotalItemCount = 0;
                                DELTA = 5;
                            }
                            else if (num > 5 && num <= 100)
                            {
                                minTotalItemCount = 1;
                                DELTA = 10;
                            }
                            else if (num > 100 && num <= 200)
                            {
                                minTotalItemCount = 10;
                                DELTA = 50;
                            }
                            else if (num > 200 && num <= 500)
                            {
                                minTotalItemCount = 100;
                                DELTA = 200;
                            }
                            else if (num > 500 && num <= 1000)
                            {
                                minTotalItemCount = 200;
                                DELTA = 400;
                            }
                            else if (num > 1000 && num <= 2000)
                            {
                                minTotalItemCount = 500;
                                DELTA = 1000;
                            }
                            else if (num > 2000 && num <= 5000)
                            {
                                minTotalItemCount = 1000;
                                DELTA = 3000;
                            }
                            else if (num > 5000)
                            {
                                minTotalItemCount = 2000;
                                DELTA = 5000;
                            }

                            // A row passes when its count lies in [num - DELTA, num + DELTA] and
                            // is not below minTotalItemCount. For num = 150 this gives 100..200,
                            // and the minimum of 10 has no effect. For num = 250 the window is
                            // 50..450, but the minimum raises the lower edge to 100.
                            models = models.Where(m => m.TotalItemCount >= minTotalItemCount && (m.TotalItemCount >= num - DELTA && m.TotalItemCount <= num + DELTA)).ToList();
                        }
                        break;

                    case 2: //по имени
                        models = models.Where(m => m.Name.ToLower().Contains(search.search_data)).ToList();
                        break;

                    // Rows with no data-area name are dropped rather than compared.
                    case 3: //по имени филиала, на котором был нопосредствнно отредактирован компонент
                        models = models.Where(m => !string.IsNullOrEmpty(m.FilialName) && m.FilialName.ToLower().Contains(search.search_data)).ToList();
                        break;

                    case 4: //по пользователю, который непосредственно редактировал компонент
                        models = models.Where(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data)).ToList();
                        break;
                }
            }

            //по диапазону дат внесенных изменений
            DateTime date;
            DateTime? dtStart = null;
            // An unparsable date string is treated as absent, so that side of the range is open.
            if (!string.IsNullOrEmpty(search.dt_start) && DateTime.TryParse(search.dt_start, out date))
                dtStart = date;

            DateTime? dtEnd = null;
            if (!string.IsNullOrEmpty(search.dt_end) && DateTime.TryParse(search.dt_end, out date))
                dtEnd = date;

            // Both bounds are inclusive. With only one bound set, the filter is one-sided. With
            // neither set, no date filtering happens.
            if (dtStart.HasValue && dtEnd.HasValue)
                models = models.Where(x => x.DateOfChange.CompareTo(dtStart.Value) >= 0 && x.DateOfChange.CompareTo(dtEnd.Value) <= 0).ToList();
            else if (dtStart.HasValue && !dtEnd.HasValue)
                models = models.Where(x => x.DateOfChange.CompareTo(dtStart.Value) >= 0).ToList();
            else if (dtEnd.HasValue && !dtStart.HasValue)
                models = models.Where(x => x.DateOfChange.CompareTo(dtEnd.Value) <= 0).ToList();


            #endregion

            #region Пагинация и сортировка через Linq

            //кол-во записей после фильтровки
            int count = models.Count();

            //расчитываем количество страниц
            int total_pages = (count > 0) ? (int)Math.Ceiling((double)count / (double)search.rows) : 0;

            //если сортировка по возрастанию...
            if (search.sord == "asc")
            {
                // Any sord other than "asc", including null, falls to the descending branch below.
                // Null Num values and null strings sort first in ascending order under the default
                // comparers.
                switch (search.sidx)
                {
                    case "num":
                        models = models.OrderBy(m => m.Num).ToList();
                        break;

                    case "name":
                        models = models.OrderBy(m => m.Name).ToList();
                        break;

                    case "filialName":
                        models = models.OrderBy(m => m.FilialName).ToList();
                        break;

                    case "internal":
                        models = models.OrderBy(m => m.Internal).ToList();
                        break;

                    case "totalItemCount":
                        models = models.OrderBy(m => m.TotalItemCount).ToList();
                        break;

                    case "itemsInTest":
                        models = models.OrderBy(m => m.ItemsInTest).ToList();
                        break;

                    case "userHasChanged":
                        models = models.OrderBy(m => m.UserHasChanged).ToList();
                        break;

                    case "dateOfChange":
                        models = models.OrderBy(m => m.DateOfChange).ToList();
                        break;

                    // An unknown or missing sidx sorts by change date.
                    default:
                        models = models.OrderBy(m => m.DateOfChange).ToList();
                        break;
                }
            }
            else //если сортировка по убыванию...
            {
                // These cases mirror the ascending ones, so a new sortable column must be added to
                // both switches.
                switch (search.sidx)
                {
                    case "num":
                        models = models.OrderByDescending(m => m.Num).ToList();
                        break;

                    case "name":
                        models = models.OrderByDescending(m => m.Name).ToList();
                        break;

                    case "filialName":
                        models = models.OrderByDescending(m => m.FilialName).ToList();
                        break;

                    case "internal":
                        models = models.OrderByDescending(m => m.Internal).ToList();
                        break;

                    case "totalItemCount":
                        models = models.OrderByDescending(m => m.TotalItemCount).ToList();
                        break;

                    case "itemsInTest":
                        models = models.OrderByDescending(m => m.ItemsInTest).ToList();
                        break;

                    case "userHasChanged":
                        models = models.OrderByDescending(m => m.UserHasChanged).ToList();
                        break;

                    case "dateOfChange":
                        models = models.OrderByDescending(m => m.DateOfChange).ToList();
                        break;

                    default:
                        models = models.OrderByDescending(m => m.DateOfChange).ToList();
                        break;
                }
            }

            //вытаскиваем записи за конкретную страницу
            models = models.Skip((search.page - 1) * search.rows).Take(search.rows).ToList();

            //дто для JQuery GRID
            return new DataTableResponseDto<ModuleComponentDto>(total_pages, search.page, count, models);

            #endregion
        }
        catch (Exception ex)
        {
            // If the logging call itself throws, that exception replaces the original one.
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.WESERVICE_PRODUCTWEB,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение списка компонентов группы",
                ex
            );
            // A bare throw keeps the original stack trace for the caller.
            throw;
        }
    }


    #endregion

    #region Методы обновления объектов в группе

    /// <summary>
    /// Обновить кол-во элементов в тесте
    /// </summary>
    public async Task UpdateItemsInTestAsync(Guid id, Guid moduleid, string grp, int count, string userName)
    {
        // Validation failures below are thrown inside this try, so they are also logged under the
        // user's name before reaching the caller.
        try
        {
            //получаем учебный модуль
            var dbModule = await _repositoryManager.ModuleRepository.GetAsync(moduleid);

            //если такой не найден
            if (dbModule == null)
                throw new Exception("Запись не найдена");

            //недопустимо для корневой области данных
            if (dbModule.FilialId == null || dbModule.FilialId == Guid.Empty)
                throw new Exception("Не удалось определить принадлежность учебного модуля к области данных");
            // This is checked only after the null and empty checks, so a module with no data area
            // gets the ownership message, not this one.
            if (dbModule.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Редактирование объёма контроля для компонентов учебного модуля корневой области данных запрещено");

            //получаем данные о пользователе (регионе и подразделениях)
            var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbModule.FilialId);

            //если пользователь не найден в AD или не имеет прав на чтение данных из филиала-области данных учебного модуля
            if (user == null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");


            //определяем тип компонентов внутри учебного модуля
            switch (dbModule.ComponentType)
            {
                // Each branch loads all entities matching the component id, module and group, sets
                // the new count on each, and saves them as one batch. If none match, the loop does
                // nothing and the batch is empty.
                case ComponentType.Theory:
                    //получаем учебный документ
                    var modDocument = await _repositoryManager.ModuleDocumentRepository.GetModuleDocumentsAsync(id, moduleid, grp);

                    //обновляем и ставим имя пользователя без домена
                    foreach (var item in modDocument)
                        item.Update(count, user.ProfileName);

                    //обновляем  базу данных
                    await _repositoryManager.ModuleDocumentRepository.UpdateAsync(modDocument);
                    // The same load, update and save steps repeat for each type; only the
                    // repository differs.
                    break;

                case ComponentType.Training:
                    //получаем учебный видеоролик
                    var modTraining = await _repositoryManager.ModuleTrainingRepository.GetModuleTrainingsAsync(id, moduleid, grp);

                    //обновляем и ставим имя пользователя без домена
                    foreach (var item in modTraining)
                        item.Update(count, user.ProfileName);

                    //обновляем  базу данных
                    await _repositoryManager.ModuleTrainingRepository.UpdateAsync(modTraining);
                    break;

                case ComponentType.SequenceTask:
                    //получаем учебную симуляцию
                    var modSequenceTask = await _repositoryManager.ModuleSequenceTaskRepository.GetModuleSequenceTasksAsync(id, moduleid, grp);

                    //обновляем и ставим имя пользователя без домена
                    foreach (var item in modSequenceTask)
                        item.Update(count, user.ProfileName);

                    //обновляем  базу данных
                    await _repositoryManager.ModuleSequenceTaskRepository.UpdateAsync(modSequenceTask);
                    break;

                case ComponentType.CalculationTask:
                    //получаем учебную интерактивность
                    var modProgrammbaleTask = await _repositoryManager.ModuleProgrammableTaskRepository.GetModuleProgrammableTasksAsync(id, moduleid, grp);

                    //обновляем и ставим имя пользователя без домена
                    foreach (var item in modProgrammbaleTask)
                        item.Update(count, user.ProfileName);

                    //обновляем  базу данных
                    await _repositoryManager.ModuleProgrammableTaskRepository.UpdateAsync(modProgrammbaleTask);
                    break;

                default:
                    // Throwing here also skips the module update after the switch.
                    throw new Exception("Не удалось определить тип компонентов модуля");
            }

            //обнволение модуля, чтобы пометить, что к нему внесли изменения
            dbModule.Update(user.ProfileName);
            await _repositoryManager.ModuleRepository.UpdateAsync(dbModule);
        }
        catch (Exception ex)
        {
            // The log entry carries the component id and the user name so the failing update can
            // be traced.
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.WESERVICE_PRODUCTWEB,
                OperationType.Update,
                DebugLevel.ERROR,
                $"Обновление количества элементов в тесте {id}",
                ex,
                userName
            );
            // Rethrown so the caller sees the failure even though it has already been logged.
            throw;
        }
    }

    #endregion
}
