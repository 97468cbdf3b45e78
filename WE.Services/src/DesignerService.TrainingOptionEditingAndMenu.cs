/*
 * Edits, copies and strips files from training options, exports a page of options to a report
 * file, and lists, searches and fetches the additional menu elements of a training's schema. Write
 * methods share one sequence: check the input, load the owning training, refuse a missing data
 * area or the root one, check the caller's edit rights for that filial, then change the entities,
 * save them, stamp the training with the user's profile name and map the training to a DTO. List
 * methods build a filter and a sort from the SearchTableDto through the private helpers and page
 * with a skip of (page - 1) * rows. Each public method writes its exception to the system log at
 * debug level and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using AutoMapper;

using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;

namespace WE.Services
{
    /// <summary>
    /// Сервис, отвечающий за проектирование
    /// </summary>
    internal sealed partial class DesignerService : IDesignerService
    {
        #region Методы

        public async Task<TrainingDto> UpdateTrainingOptionAsync(TrainingOptionDto option, string userName)
        {
            try
            {
                // Num is required, and the penalty must be strictly positive, so a value of 0 is
                // rejected the same as a negative one.
                if (option?.Num == null)
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                if (option.AllowablePenalty <= 0)
                    throw new ArgumentException("Допустимый штраф должен быть больше 0");
                // File checks run only when bytes are sent; a null or empty FileData skips them
                // and is passed on to Update as it is.
                if (option.FileData != null && option.FileData.Length > 0)
                {
                    // The limit is in bytes: 5,000,000 passes and 5,000,001 fails. The extension
                    // comparison is exact and case-sensitive, so ".pdf" is accepted but ".PDF" is
                    // not.
                    if (option.FileData.Length > 5000000)
                        throw new Exception("Превышен максимальный размер файла 5Мб");
                    if (string.IsNullOrEmpty(option.Extension))
                        throw new Exception("Не удалось определить расширение файла");
                    if (option.Extension != ".pdf"
                        && option.Extension != ".jpeg"
                        && option.Extension != ".jpg"
                        && option.Extension != ".png")
                        throw new Exception("Неверное расширение файла " + option.Extension);
                }

                // The stored option is looked up by Id, and its stored TrainingId must match the
                // incoming one, so an update cannot move an option to another training.
                var dbTrainingOption = _repositoryManager.TrainingOptionRepository.Get(option.Id);
                if (dbTrainingOption == null)
                    throw new Exception("Запись не найдена");
                if (option.TrainingId != dbTrainingOption.TrainingId)
                    throw new Exception("Полученная модель имеет некорректный формат");
                var dbTraining = await _repositoryManager.TrainingRepository.GetAsync(dbTrainingOption.TrainingId);
                if (dbTraining == null || dbTraining.FilialId == null || dbTraining.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта тренировки к области данных");
                // Options of the root data area cannot be edited here, whatever rights the user
                // holds.
                if (dbTraining.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Редактирование варианта задания типа «Тренировка» корневой области данных запрещено");
                // Rights are checked against the filial of the training, not of the option,
                // because the option carries no filial of its own.
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbTraining.FilialId);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The option is saved before the training is touched, and the training's Update
                // then records the same profile name as the one who changed it.
                dbTrainingOption.Update(option.Num, option.AllowablePenalty, option.NotScriptedPenalty, option.FileData, option.Extension, user.ProfileName);
                await _repositoryManager.TrainingOptionRepository.UpdateAsync(dbTrainingOption);
                dbTraining.Update(user.ProfileName);
                await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);

                // The caller receives the parent training rather than the option, so one response
                // serves every option operation in this class.
                return ServiceMapper.Mapper.Map<TrainingDto>(dbTraining);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Update, DebugLevel.DEBUG, $"Обновление варианта задания типа «Тренировка» {option?.Id}", e, userName);
                throw;
            }
        }

        public async Task<SimpleResponseDto<int>> GetNextTrainingOptionNumberAsync(Guid trainingId)
        {
            try
            {
                // The next number is worked out by the repository for this training; the method
                // only wraps it in a response object.
                return new SimpleResponseDto<int>(await _repositoryManager.TrainingOptionRepository.GetNextNumberAsync(trainingId));
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.DEBUG, "Получение следующего номера варианта тренировки", e);
                throw;
            }
        }

        public async Task<TrainingDto> CopyTrainingOptionAsync(TrainingOptionDto option, string currentUserLogin)
        {
            try
            {
                // Both TrainingId and Num are required; an empty Guid counts as missing just like
                // null.
                if (option?.TrainingId == null || option.TrainingId == Guid.Empty ||
                    option.Num == null)
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

                if (option.AllowablePenalty <= 0)
                    throw new ArgumentException("Допустимый штраф должен быть больше 0");

                var dbTraining = await _repositoryManager.TrainingRepository.GetAsync(option.TrainingId);
                if (dbTraining == null || dbTraining.FilialId == null || dbTraining.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта тренировки к области данных");
                if (dbTraining.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Создание копии варианта задания типа «Тренировка» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, dbTraining.FilialId);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // option.Id names the source option to copy. Its full data set, with graphs and
                // schema states, is loaded so they can be cloned.
                var dbTrainingOptions = _repositoryManager.TrainingOptionRepository.GetTrainingOptionsFullDataSet(new[] { option.Id });
                if (dbTrainingOptions.Count == 0)
                    throw new Exception("Запись не найдена");
                // The source must belong to the training named in the request; otherwise the copy
                // would be filed under a training that does not own its graphs.
                if (dbTrainingOptions[0].TrainingId != dbTraining.Id)
                    throw new Exception("Полученная модель имеет некорректный формат");

                // A newly sent file replaces the source file on the copy and is checked by the
                // same rules as in UpdateTrainingOptionAsync.
                if (option.FileData != null && option.FileData.Length > 0)
                {
                    if (option.FileData.Length > 5000000)
                        throw new Exception("Превышен максимальный размер файла 5Мб");
                    if (string.IsNullOrEmpty(option.Extension))
                        throw new Exception("Не удалось определить расширение файла");
                    if (option.Extension != ".pdf"
                        && option.Extension != ".jpeg"
                        && option.Extension != ".jpg"
                        && option.Extension != ".png")
                        throw new Exception("Неверное расширение файла " + option.Extension);
                }
                else
                {
                    // With no new file, the copy takes over the source's bytes and extension by
                    // writing them into the incoming DTO.
                    option.FileData = dbTrainingOptions[0].FileData;
                    option.Extension = dbTrainingOptions[0].FileExtension;
                }

                // Num, penalties and file come from the request, not from the source, so the copy
                // can be given a new number in one call.
                var copy = new TrainingOption(option.Num, option.AllowablePenalty, option.NotScriptedPenalty, option.TrainingId, option.FileData, option.Extension, user.ProfileName);
                // Graphs are rebuilt with copy.Id as their owner, read right after the constructor
                // runs. The schema link, Num and ParentNum are kept, so the parent-child numbering
                // of the source tree carries over unchanged.
                foreach (var graph in dbTrainingOptions[0].Graphs)
                    copy.Graphs.Add(new TrainingGraph(graph.TrainingSchemaId, copy.Id, graph.Name, graph.Num, graph.ParentNum, graph.Penalty, graph.Comment, user.ProfileName));
                // Schema states are cloned the same way, keeping the schema link and every state
                // field while pointing them at the copy.
                foreach (var state in dbTrainingOptions[0].SchemaStates)
                    copy.SchemaStates.Add(new TrainingSchemaState(state.TrainingSchemaId, copy.Id, state.Install, state.Onoff, state.Opertok, state.Poster, state.State, user.ProfileName));
                // The copy, together with its graphs and states, goes to the repository in a
                // single AddAsync before the training is stamped.
                await _repositoryManager.TrainingOptionRepository.AddAsync(copy);

                dbTraining.Update(user.ProfileName);
                await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);

                return ServiceMapper.Mapper.Map<TrainingDto>(dbTraining);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Update, DebugLevel.DEBUG, "Создание копии варианта тренировки", e, currentUserLogin);
                throw;
            }
        }

        public async Task<TrainingDto> DeleteTrainingOptionFilesAsync(Guid[] ids, string currentUserLogin)
        {
            try
            {
                // An empty key list is rejected, because the training is found through the first
                // key.
                if (ids.Length == 0)
                    throw new ArgumentException("Полученный список ключей пуст");

                // The owning training is resolved from ids[0] alone. Every other key is then
                // checked against it.
                var dbTraining = await _repositoryManager.TrainingOptionRepository.GetTrainingAsync(ids[0]);
                if (dbTraining == null || dbTraining.FilialId == null || dbTraining.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта к области данных");
                if (dbTraining.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Редактирование варианта задания типа «Тренировка» корневой области данных запрещено");
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, dbTraining.FilialId);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                var dbTrainingOptions = _repositoryManager.TrainingOptionRepository.Get(ids);
                // If any loaded option belongs to another training, the whole batch is refused and
                // no file is removed.
                if (dbTrainingOptions.Any(x => x.TrainingId != dbTraining.Id))
                    throw new Exception("Полученный список содержит варианты разных тренировок");
                // When none of the keys match a stored option, no option is saved, but the
                // training is still stamped and returned.
                if (dbTrainingOptions.Count > 0)
                {
                    // Each option's file is removed through its own DeleteFile with the user's
                    // profile name, then all of them are saved in one batch update.
                    foreach (var dbTrainingOption in dbTrainingOptions)
                        dbTrainingOption.DeleteFile(user.ProfileName);
                    await _repositoryManager.TrainingOptionRepository.UpdateAsync(dbTrainingOptions);
                }

                dbTraining.Update(user.ProfileName);
                await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);

                return ServiceMapper.Mapper.Map<TrainingDto>(dbTraining);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Delete, DebugLevel.DEBUG, "Удаление файлов вариантов тренировки", e, currentUserLogin);
                throw;
            }
        }

        public async Task<FileDto> GetTrainingOptionReportAsync(SearchTableDto search, Guid trainingId, string format, string template)
        {
            try
            {
                // The export uses the same filter, sort and paging as a table page. With page 3
                // and 20 rows it skips 40 records and takes 20, so only the visible page is
                // exported, not the whole list.
                var predicate = GetTrainingOptionSeachPredicate(search, trainingId);
                var orderBy = GetTrainingOptionOrderPredicate(search);
                // The training name is passed to the report builder together with the rows, format
                // and template chosen by the caller.
                string trainName = await _repositoryManager.TrainingRepository.GetNameAsync(trainingId);
                var result = await _repositoryManager.TrainingOptionRepository.GetTrainingOptionsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
                byte[] fileBytes = _reportGenerator.BuildTrainingOptionReport(ServiceMapper.Mapper.Map<IReadOnlyList<TrainingOptionTableDto>>(result), trainName, format, template);
                return new FileDto("Варианты тренировки", format, fileBytes);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.DEBUG, "Экспорт справочника вариантов тренировки", e);
                throw;
            }
        }

        /// <summary>
        /// The file is fetched synchronously by option key. The returned FileDto carries the
        /// record's Id, a fixed title, and the stored extension and bytes.
        /// </summary>
        public FileDto GetTrainingOptionFile(Guid id)
        {
            try
            {
                var result = _repositoryManager.TrainingOptionRepository.GetTrainingOptionFileData(id);
                // A missing record becomes a "not found" exception, which the catch block logs and
                // rethrows.
                if (result == null)
                    throw new Exception("Запись не найдена");
                return new FileDto(result.Id, "Файл варианта тренировки", result.Extension, result.Data);
            }
            catch (Exception e)
            {
                _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.DEBUG, "Получение файла варианта тренировки", e);
                throw;
            }
        }

        /// <summary>
        /// Получить предикат для поиска записей «Обобщённая операция»
        /// </summary>
        /// <param name="search">Поисковый запрос</param>
        /// <param name="trainingId">Ключ тренировки</param>
        private System.Linq.Expressions.Expression<Func<TrainingSchema, bool>> GetAdditionalMenuElementSearchPredicate(SearchTableDto search, Guid trainingId)
        {
            try
            {
                // The filter starts as always-true and is narrowed to this training's schema
                // elements of the AdditionalMenu type before any text search is applied.
                var predicate = PredicateBuilder.True<TrainingSchema>();
                predicate = predicate.And(m => m.TrainingId == trainingId && m.ElementType == SchemaElementType.AdditionalMenu);
                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // search_data is lower-cased and trimmed on the caller's object itself. The
                    // lambdas below read it from that object, so they compare against the
                    // normalised text.
                    search.search_data = search.search_data.ToLower().Trim();
                    // search_param 0 searches by name and 1 by author. Any other value adds no
                    // text filter, so only the training, type and date conditions remain.
                    switch (search.search_param)
                    {
                        case 0: //по имени обобщённой операции
                            predicate = predicate.And(m => !string.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(search.search_data));
                            break;
                        case 1: //по автору
                            predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                    }
                }

                // The DateOfChange range from dt_start and dt_end is added last and applies to
                // every search mode.
                return predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить предикат для сортировки записей «Обобщённая операция»
        /// </summary>
        /// <param name="search">Поисковый запрос</param>
        private Func<IQueryable<TrainingSchema>, IOrderedQueryable<TrainingSchema>> GetAdditionalMenuElementOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<TrainingSchema>, IOrderedQueryable<TrainingSchema>> orderBy = null;

                // Only the exact string "asc" sorts ascending; "desc", null or anything else sorts
                // descending. For example, sord "desc" with sidx "name" gives OrderByDescending by
                // Name.
                if (search.sord == "asc")
                {
                    switch (search.sidx)
                    {
                        case "name":
                            orderBy = x => x.OrderBy(m => m.Name);
                            break;
                        case "userHasChanged":
                            orderBy = x => x.OrderBy(m => m.UserHasChanged);
                            break;
                        // An unknown or empty sidx falls back to DateOfChange in both directions.
                        default:
                            orderBy = x => x.OrderBy(m => m.DateOfChange);
                            break;
                    }
                }
                else
                {
                    switch (search.sidx)
                    {
                        case "name":
                            orderBy = x => x.OrderByDescending(m => m.Name);
                            break;
                        case "userHasChanged":
                            orderBy = x => x.OrderByDescending(m => m.UserHasChanged);
                            break;
                        default:
                            orderBy = x => x.OrderByDescending(m => m.DateOfChange);
                            break;
                    }
                }
                return orderBy;
            }
            catch
            {
                throw;
            }
        }

        public async Task<DataTableResponseDto<TrainingAdditionalMenuDto>> GetAdditionalMenuElementsAsync(SearchTableDto search, Guid trainingId)
        {
            try
            {
                var predicate = GetAdditionalMenuElementSearchPredicate(search, trainingId);
                var orderBy = GetAdditionalMenuElementOrderPredicate(search);
                // The count uses the same filter as the page, so the totals match the rows
                // returned.
                var totalRecords = await _repositoryManager.TrainingSchemaRepository.CountAsync(predicate);
                // Pages are rounded up: 45 records at 20 rows give Ceiling(2.25) = 3 pages, and 0
                // records give 0 pages.
                var totalPages = totalRecords > 0 ? (int)Math.Ceiling((double)totalRecords / search.rows) : 0;
                var elements = await _repositoryManager.TrainingSchemaRepository.GetAdditionalMenuElementsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
                return new DataTableResponseDto<TrainingAdditionalMenuDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<TrainingAdditionalMenuDto>>(elements));
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.DEBUG, "Получение списка обобщённых операции", e);
                throw;
            }
        }

        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetAdditionalMenuAutocompleteRecordsAsync(SearchTableDto search, Guid trainingId)
        {
            try
            {
                // Unlike the table filter, the term is copied locally, and search.search_data is
                // left untouched.
                var term = "";
                if (!string.IsNullOrWhiteSpace(search.search_data))
                    term = search.search_data.ToLower().Trim();
                System.Linq.Expressions.Expression<Func<TrainingSchema, string>> selector = x => x.Name;
                var predicate = PredicateBuilder.True<TrainingSchema>();
                predicate = predicate.And(m => m.TrainingId == trainingId && m.ElementType == SchemaElementType.AdditionalMenu);
                // Name is the default column both for the value returned and for sorting. Author
                // mode swaps both to UserHasChanged.
                Func<IQueryable<TrainingSchema>, IOrderedQueryable<TrainingSchema>> order = x => x.OrderBy(m => m.Name);
                switch (search.search_param)
                {
                    case 0: //по имени
                        // With a blank term, Contains("") matches every element that has a
                        // non-empty name, so the list of suggestions still fills up.
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(term));
                        break;
                    case 1: //по автору
                        selector = x => x.UserHasChanged;
                        order = x => x.OrderBy(m => m.UserHasChanged);
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);
                // At most 15 distinct values of the selected column are returned, in the chosen
                // order.
                var elements = await _repositoryManager.TrainingSchemaRepository.GetUniqueElementsAsync(predicate, order, selector, 15);
                return new EntityResponseDto<IReadOnlyList<string>>(elements);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.DEBUG, "Получение записей автозавершения при поиске обобщённых операции", e);
                throw;
            }
        }

        public async Task<EntityResponseDto<TrainingAdditionalMenuDto>> GetAdditionalMenuElementAsync(Guid id)
        {
            try
            {
                // A null result becomes a "not found" exception; the log entry records the
                // requested id before the exception is rethrown.
                var result = await _repositoryManager.TrainingSchemaRepository.GetAdditionalMenuElementAsync(id);
                if (result == null)
                    throw new Exception("Запись не найдена");
                return new EntityResponseDto<TrainingAdditionalMenuDto>(ServiceMapper.Mapper.Map<TrainingAdditionalMenuDto>(result));
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.DEBUG, $"Получение обобщённой операции {id}", e);
                throw;
            }
        }
        #endregion Методы
    }
}
