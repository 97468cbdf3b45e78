/*
 * Serves designer operations on options and test items of sequence-type tasks: copying an option
 * with its transition graphs, clearing option files, fetching an option file, and listing, paging,
 * autocompleting and reading a task's test items. The write methods follow one order: validate
 * input, resolve the owning task's data area, refuse the root area, check the caller's edit rights
 * in that area, change the data, then stamp the task with the user's profile name and save it.
 * Each public method passes any exception to the system log repository at TRACE level and rethrows
 * it. The table listing builds its filter and sort in two private helpers and runs a count query
 * before fetching the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Linq.Expressions;
using WE.Common.Extensions;
using WE.Services.Contracts;
using WE.Domain.Core.Enums;
using WE.Services.Mapper;

using WE.Services.Interfaces;
using WE.Services.Interfaces.Business;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Keys;
using DataArea = WE.Domain.Core.Keys.ReferenceKeys.DataArea;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Domain.Interfaces.Repositories.Manager;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        #region последовательность варианта задания

        /// <summary>
        /// Creates a new option under option.SequenceTaskId from the DTO's number, scores and first
        /// item, and copies the graphs of the stored option whose key is option.Id. Returns the
        /// owning task, mapped after its change stamp is saved.
        /// </summary>
        public async Task<SequenceTaskDto> CopySequenceOptionAsync(SequenceOptionDto option, string currentUserLogin)
        {
            try
            {
                // Task key, number and first test item are required before any lookup is made.
                if (option is null || option.SequenceTaskId == Guid.Empty || option.Num is null || option.FirstTestItemId is null)
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                // Together with the next check this keeps AllowablePenalty above 0 and no higher
                // than MaximumScore; for example 5 with a maximum of 10 passes, while 0 or 11 is
                // rejected.
                if (option.AllowablePenalty <= 0)
                    throw new ArgumentException("Допустимый штраф должен быть больше 0");
                if (option.AllowablePenalty > option.MaximumScore)
                    throw new ArgumentException("Допустимый штраф должен превышать максимальный балл");

                // The task's data area, not the source option's, decides which edit rights are
                // checked.
                var dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(option.SequenceTaskId);
                // Covers both a missing task and a task with no data area.
                if (dbSequenceTask?.FilialId == null || dbSequenceTask.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта задания типа «Последовательность» к области данных");

                // Options of tasks in the root data area cannot be copied.
                if (dbSequenceTask.FilialId == DataArea.Root)
                    throw new Exception("Создание копии варианта задания типа «Последовательность» корневой области данных запрещено");

                // Rights are granted per data area; user.ProfileName then stamps everything
                // created or changed below.
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, dbSequenceTask.FilialId);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Loads the source option with its graphs; only the first element is used from
                // here on.
                var sequenceOptions = _repositoryManager.SequenceOptionRepository.GetSequenceOptionsFullDataSet(new[] { option.Id });
                if (sequenceOptions.Count == 0)
                    throw new Exception("Запись не найдена");

                // The source option must belong to the task receiving the copy, so the rights
                // checked above cover it and the copied graphs link only this task's items.
                if (sequenceOptions[0].SequenceTaskId != dbSequenceTask.Id)
                    throw new Exception("Полученная модель имеет некорректный формат");

                // A new upload replaces the source file and must be at most 5,000,000 bytes with a
                // .pdf, .jpeg, .jpg or .png extension; the extension comparison is exact.
                if (option.FileData != null && option.FileData.Length != 0)
                {
                    if (option.FileData.Length > 5000000)
                        throw new Exception("Превышен максимальный размер файла 5Мб");
                    if (string.IsNullOrEmpty(option.Extension))
                        throw new Exception("Не удалось определить расширение файла");
                    if (option.Extension != ".pdf" && option.Extension != ".jpeg" && option.Extension != ".jpg" && option.Extension != ".png")
                        throw new Exception($"Неверное расширение файла {option.Extension}");
                }
                else
                {
                    // Without an upload, the copy takes the source option's file and extension,
                    // which may themselves be empty.
                    option.FileData = sequenceOptions[0].FileData;
                    option.Extension = sequenceOptions[0].FileExtension;
                }

                // The graph copies below take newSequenceOptions.Id as their owner key, so that
                // key must already be set once this constructor returns.
                var newSequenceOptions = new SequenceOption(option.Num, option.AllowablePenalty, option.MaximumScore, option.SequenceTaskId,
                    option.FirstTestItemId, option.FileData, option.Extension, user.ProfileName);

                // Each graph keeps its answer, next test item, operand, score and message, so the
                // copy branches to the same test items as the source.
                foreach (var graph in sequenceOptions[0].Graphs)
                    newSequenceOptions.Graphs.Add(new SequenceGraph(newSequenceOptions.Id, graph.SequenceAnswerId, graph.NextTestItemId, graph.Operand,
                        graph.Ball, graph.Message, user.ProfileName));
                // The option is stored only after all of its copied graphs are attached to it.
                await _repositoryManager.SequenceOptionRepository.AddAsync(newSequenceOptions);

                // Stamping and saving the task records who last changed it, and the returned DTO
                // reflects that stamp.
                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }

            catch (Exception error)
            {
                // Failures, including the validation errors above, are logged as create operations
                // and rethrown with their original stack.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.RemoteAccess,
                    OperationType.Create, DebugLevel.TRACE, "Создание копии варианта задания типа «Последовательность»", error, currentUserLogin);
                throw;                
            }
        }

        /// <summary>
        /// Clears the stored files of the given options and stamps the task of the first key as
        /// changed, returning that task mapped to a DTO.
        /// </summary>
        public async Task<SequenceTaskDto> DeleteSequenceOptionFilesAsync(Guid[] ids, string currentUserLogin)
        {
            try
            {
                // An empty array is rejected; a null array fails on Length and is still logged by
                // the catch below.
                if (ids.Length == 0)
                    throw new ArgumentException("Полученный список ключей пуст");

                // The data area and edit rights come from the task of the first key; the tasks
                // of the other keys are checked below.
                var dbSequenceTask = await _repositoryManager.SequenceOptionRepository.GetSequenceTaskByOptionIdAsync(ids[0]);
                if (dbSequenceTask?.FilialId == null || dbSequenceTask.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта последовательности к области данных");

                if (dbSequenceTask.FilialId == DataArea.Root)
                    throw new Exception("Редактирование варианта задания типа «Последовательность» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, dbSequenceTask.FilialId);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // A further key is checked only when its task sits in a different data area from
                // the first key's: that area must not be root, and the caller needs edit rights
                // there too. For keys [a, b] with b in another area, a second rights query runs
                // for b.
                foreach (var id in ids.Skip(1))
                {
                    var optionTask = await _repositoryManager.SequenceOptionRepository.GetSequenceTaskByOptionIdAsync(id);
                    if (optionTask?.FilialId == null || optionTask.FilialId == dbSequenceTask.FilialId)
                        continue;
                    if (optionTask.FilialId == DataArea.Root)
                        throw new Exception("Редактирование варианта задания типа «Последовательность» корневой области данных запрещено");
                    var optionRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, optionTask.FilialId);
                    if (optionRights == null || !optionRights.Allowed)
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // When Get finds no options, nothing is saved for them, but the task below is
                // still stamped.
                var dbSequenceOptions = _repositoryManager.SequenceOptionRepository.Get(ids);
                if (dbSequenceOptions.Count != 0)
                {
                    // The file is cleared on each option, and all of them are saved in a single
                    // UpdateAsync call.
                    foreach (var item in dbSequenceOptions)
                        item.DeleteFile(user.ProfileName);

                    await _repositoryManager.SequenceOptionRepository.UpdateAsync(dbSequenceOptions);
                }

                // Only the first key's task is stamped, even when the keys belong to several
                // tasks.
                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }

            catch (Exception error)
            {
                // Logged as an update operation under the caller's login.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.RemoteAccess,
                    OperationType.Update, DebugLevel.TRACE, "Удаление файлов вариантов задания типа «Последовательность»", error, currentUserLogin);
                throw;
            }
        }

        /// <summary>
        /// Reads one option's file with no rights check and wraps it in a FileDto under a fixed
        /// display name; a missing record raises an exception.
        /// </summary>
        public FileDto GetSequenceOptionFile(Guid id)
        {
            try
            {
                var qmFile = _repositoryManager.SequenceOptionRepository.GetSequenceOptionFileData(id);
                if (qmFile == null)
                    throw new Exception("Запись не найдена");

                return new FileDto(qmFile.Id, "Файл варианта задания типа Последовательность", qmFile.Extension, qmFile.Data);
            }

            catch (Exception error)
            {
                // Logged as a read operation with no user login.
                _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.RemoteAccess,
                    OperationType.Read, DebugLevel.TRACE, "Получение файла варианта задания типа «Последовательность»", error);
                throw;                
            }
        }

        #endregion

        #region тестовые задания последовательности

        /// <summary>
        /// Returns key and name pairs of the task's test items filtered by term, for pick lists;
        /// the default empty term goes to the repository unchanged.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetSequenceTestItemsAsync(Guid sequenceTaskId, string term = "")
        {
            try
            {
                var qmNames = await _repositoryManager.SequenceTestItemRepository.GetKeyNamesAsync(sequenceTaskId, term);

                return new EntityResponseDto<IReadOnlyList<TextDto>>(ServiceMapper.Mapper.Map<List<TextDto>>(qmNames));
            }

            catch (Exception error)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.RemoteAccess,
                    OperationType.Read, DebugLevel.TRACE, "Получение списка тестовых заданий последовательности", error);
                throw;
            }
        }

        /// <summary>
        /// Builds the table filter: results are always limited to sequenceTaskId, then narrowed by
        /// search_param when search_data is non-empty. search_param 0 matches name or number text,
        /// 1 an exact number, 2 the name, and 3 the last editor's login; any other value adds
        /// nothing.
        /// </summary>
        private Expression<Func<SequenceTestItem, bool>> GetSequenceTestItemSearchPredicate(SearchTableDto search, Guid sequenceTaskId)
        {
            try
            {
                Expression<Func<SequenceTestItem, bool>> predicate = PredicateBuilder.True<SequenceTestItem>();
                predicate = predicate.And(m => m.SequenceTaskId == sequenceTaskId);

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // search_data is lowered and trimmed in place, so the lambdas below, which
                    // read it from search, compare against the normalized text, and the caller's
                    // DTO keeps the change.
                    search.search_data = search.search_data.ToLower().Trim();

                    switch (search.search_param)
                    {
                        case 0:
                            // For the input '12', both an item named 'step 12' and one numbered
                            // 112 match, because the number is compared as text.
                            predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data) || (m.Num != null && m.Num.ToString().Contains(search.search_data)));
                            break;

                        case 1:
                            // Non-numeric input such as 'abc' adds no number filter, so every item
                            // of the task passes.
                            if (int.TryParse(search.search_data, out int num))
                                predicate = predicate.And(m => m.Num != null && m.Num == num);
                            break;

                        case 2:
                            predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
                            break;

                        case 3:
                            // Items with no UserHasChanged value are excluded.
                            predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                    }
                }

                return predicate;
            }
            catch { throw; }
        }

        /// <summary>
        /// Maps the grid's sort column and direction to an ordering function. A sord of exactly
        /// 'asc' sorts ascending, and any other value, null included, sorts descending. An unknown
        /// or missing sidx falls back to Name, and testItemTypeName sorts by the TestItemType value
        /// itself.
        /// </summary>
        private Func<IQueryable<SequenceTestItem>, IOrderedQueryable<SequenceTestItem>> GetSequenceTestItemOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<SequenceTestItem>, IOrderedQueryable<SequenceTestItem>> orderBy = null;

                if (search.sord == "asc")
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = x => x.OrderBy(c => c.Num);
                            break;
                        case "name":
                            orderBy = x => x.OrderBy(c => c.Name);
                            break;
                        case "testItemTypeName":
                            orderBy = x => x.OrderBy(c => c.TestItemType);
                            break;
                        case "answerCount":
                            orderBy = x => x.OrderBy(c => c.Answers.Count);
                            break;
                        case "userHasChanged":
                            orderBy = x => x.OrderBy(c => c.UserHasChanged);
                            break;
                        default:
                            orderBy = x => x.OrderBy(c => c.Name);
                            break;
                    }

                else
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = x => x.OrderByDescending(c => c.Num);
                            break;
                        case "name":
                            orderBy = x => x.OrderByDescending(c => c.Name);
                            break;
                        case "testItemTypeName":
                            orderBy = x => x.OrderByDescending(c => c.TestItemType);
                            break;
                        case "answerCount":
                            orderBy = x => x.OrderByDescending(c => c.Answers.Count);
                            break;
                        case "userHasChanged":
                            orderBy = x => x.OrderByDescending(c => c.UserHasChanged);
                            break;
                        default:
                            orderBy = x => x.OrderByDescending(c => c.Name);
                            break;
                    }

                return orderBy;
            }
            catch { throw; }
        }

        /// <summary>
        /// Serves one page of the test item table; the count uses the same filter as the page
        /// query. For example, 45 records at 20 rows give Ceiling(2.25) = 3 pages, and page 3 skips
        /// (3 - 1) * 20 = 40 records and returns the last 5.
        /// </summary>
        public async Task<DataTableResponseDto<SequenceTestItemTableDto>> GetSequenceTestItemsAsync(SearchTableDto search, Guid sequenceTaskId)
        {
            try
            {
                Expression<Func<SequenceTestItem, bool>> predicate = GetSequenceTestItemSearchPredicate(search, sequenceTaskId);
                Func<IQueryable<SequenceTestItem>, IOrderedQueryable<SequenceTestItem>> orderBy = GetSequenceTestItemOrderPredicate(search);

                int totalRecords = await _repositoryManager.SequenceTestItemRepository.CountAsync(predicate);
                // Zero records give zero pages without dividing.
                int totalPages = totalRecords != 0 ? (int)Math.Ceiling(totalRecords / (double)search.rows) : 0;

                var sequenceTests = await _repositoryManager.SequenceTestItemRepository.GetSequenceTestItemsAsync(predicate, orderBy,
                    (search.page - 1) * search.rows, search.rows);

                return new DataTableResponseDto<SequenceTestItemTableDto>(
                    totalPages,
                    search.page,
                    totalRecords,
                    ServiceMapper.Mapper.Map<IReadOnlyList<SequenceTestItemTableDto>>(sequenceTests));
            }

            catch (Exception error)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.RemoteAccess,
                    OperationType.Read, DebugLevel.TRACE, "Получение списка тестовых заданий последовательности", error);
                throw;
            }
        }

        /// <summary>
        /// Returns up to 15 distinct strings to suggest while typing in the search box.
        /// search_param picks both the field matched and the field returned: names for 0 and 2,
        /// numbers as text for 1, and editor logins for 3. Any other value keeps the name field
        /// with no text filter.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetSequenceTestItemAutocompleteRecordsAsync(SearchTableDto search, Guid sequenceTaskId)
        {
            try
            {
                string term = "";
                // A blank search leaves term empty, and Contains with an empty string matches
                // every non-null value, so suggestions then come from the whole task.
                if (!string.IsNullOrWhiteSpace(search.search_data))
                    term = search.search_data.ToLower().Trim();

                Expression<Func<SequenceTestItem, string>> selectorFields = x => x.Name;
                Expression<Func<SequenceTestItem, bool>> predicate = PredicateBuilder.True<SequenceTestItem>();
                predicate = predicate.And(m => m.SequenceTaskId == sequenceTaskId);

                Func<IQueryable<SequenceTestItem>, IOrderedQueryable<SequenceTestItem>> orderBy =
                    x => x.OrderBy(m => m.Name);

                switch (search.search_param)
                {
                    case 0:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term) || (m.Num != null && m.Num.ToString().Contains(term)));
                        break;

                    case 1:
                        // The number is matched here as a substring, unlike the exact match in the
                        // table filter, so typing '1' suggests 1, 10 and 21.
                        selectorFields = x => x.Num.ToString();
                        orderBy = x => x.OrderBy(m => m.Num);
                        predicate = predicate.And(m => m.Num != null && m.Num.ToString().Contains(term));
                        break;

                    case 2:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                        break;

                    case 3:
                        selectorFields = x => x.UserHasChanged;
                        orderBy = x => x.OrderBy(m => m.UserHasChanged);
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }

                // The DateOfChange range from dt_start and dt_end is applied for every
                // search_param.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                var uniqueElements = await _repositoryManager.SequenceTestItemRepository
                    .GetUniqueElementsAsync(predicate, orderBy, selectorFields, 15);

                return new EntityResponseDto<IReadOnlyList<string>>(uniqueElements);
            }

            catch (Exception error)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.RemoteAccess,
                    OperationType.Read, DebugLevel.TRACE, "Получение записей автозавершения при поиске тестовых заданий последовательности", error);
                throw;
            }
        }

        /// <summary>
        /// Loads one test item by key and maps it; an unknown key raises an exception that is
        /// logged together with the key and then rethrown.
        /// </summary>
        public async Task<EntityResponseDto<SequenceTestItemDto>> GetSequenceTestItemAsync(Guid id)
        {
            try
            {
                var qmSequenceTestItem = await _repositoryManager.SequenceTestItemRepository.GetSequenceTestItemAsync(id);
                if (qmSequenceTestItem == null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<SequenceTestItemDto>(ServiceMapper.Mapper.Map<SequenceTestItemDto>(qmSequenceTestItem));
            }

            catch (Exception error)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.RemoteAccess,
                    OperationType.Read, DebugLevel.TRACE, $"Получение тестового задания последовательности {id}", error);
                throw;
            }
        }

        #endregion
    }
}
