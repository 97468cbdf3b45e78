/*
 * Serves the designer's list, search, autocomplete, single-read, create, update, delete, numbering
 * and export operations for the options of one sequence task. The list and export paths share two
 * private builders: one turns a SearchTableDto into a filter expression and the other turns it
 * into an ordering function, and both results go to the option repository. Each write operation
 * validates input, resolves the owning SequenceTask, refuses the root data area, checks the
 * caller's edit rights for the task's filial, then changes the data and touches and saves the
 * parent task, returning it mapped to a DTO. Every public method writes failures to the system log
 * and rethrows them.
 */
using AutoMapper;
using System.Linq.Expressions;
using WE.Common.Extensions;
using WE.Common.Helpers;
using WE.Common.Services;
using WE.Domain.Core;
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
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Builds the row filter, which is always limited to options of sequenceTaskId.
        /// search_param 0 adds an exact number match, 1 adds a case-insensitive substring match on
        /// UserHasChanged, and any other value adds no text condition. The date range on
        /// DateOfChange is applied in every case.
        /// </summary>
        private Expression<Func<SequenceOption, bool>> GetSequenceOptionSearchPredicate(SearchTableDto search, Guid sequenceTaskId)
        {
            try
            {
                Expression<Func<SequenceOption, bool>> expr = PredicateBuilder.True<SequenceOption>();
                expr = PredicateBuilder.And(expr, x => x.SequenceTaskId == sequenceTaskId);
                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // The lowercased, trimmed text is written back into the caller's
                    // SearchTableDto, so the normalized value is still there after the call.
                    search.search_data = search.search_data.ToLower().Trim();

                    switch (search.search_param)
                    {
                        case 0:
                            // Text that does not parse adds no number condition. For example,
                            // "abc" with search_param 0 returns every option of the task within
                            // the date range.
                            if (int.TryParse(search.search_data, out int num))
                                expr = PredicateBuilder.And(expr, x => x.Num != null && x.Num == num);
                            break;
                        case 1:
                            // The lambda reads search.search_data, which was already lowercased
                            // above, so comparing it with the lowercased UserHasChanged makes the
                            // match case-insensitive.
                            expr = PredicateBuilder.And(expr, x => !string.IsNullOrEmpty(x.UserHasChanged) && x.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                    }
                }
                // Runs after the text conditions, so the date bounds narrow the result whether or
                // not any search text was given.
                expr = expr.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);
                return expr;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Picks the sort column from sidx. Only the exact string "asc" sorts ascending; any other
        /// sord, including null or "ASC", takes the descending branch.
        /// </summary>
        private Func<IQueryable<SequenceOption>, IOrderedQueryable<SequenceOption>> GetSequenceOptionOrderPredicate(SearchTableDto search)
        {
            try
            {
                // The null start value never survives, because both switches below end in a
                // default case that assigns an ordering.
                Func<IQueryable<SequenceOption>, IOrderedQueryable<SequenceOption>> orderBy = null;
                if (search.sord == "asc")
                {
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = x => x.OrderBy(m => m.Num);
                            break;
                        case "allowablePenalty":
                            orderBy = x => x.OrderBy(m => m.AllowablePenalty);
                            break;
                        case "maximumScore":
                            orderBy = x => x.OrderBy(m => m.MaximumScore);
                            break;
                        // The "isHaveFile" column is sorted by FileExtension, which stands in for
                        // whether a file is attached.
                        case "isHaveFile":
                            orderBy = x => x.OrderBy(m => m.FileExtension);
                            break;
                        case "userHasChanged":
                            orderBy = x => x.OrderBy(m => m.UserHasChanged);
                            break;
                        // An unknown or missing sidx sorts by DateOfChange.
                        default:
                            orderBy = x => x.OrderBy(m => m.DateOfChange);
                            break;
                    }
                }
                else
                {
                    // Mirrors the ascending switch column for column, so a new sortable column has
                    // to be added to both switches.
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = x => x.OrderByDescending(m => m.Num);
                            break;
                        case "allowablePenalty":
                            orderBy = x => x.OrderByDescending(m => m.AllowablePenalty);
                            break;
                        case "maximumScore":
                            orderBy = x => x.OrderByDescending(m => m.MaximumScore);
                            break;
                        case "isHaveFile":
                            orderBy = x => x.OrderByDescending(m => m.FileExtension);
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

        /// <summary>
        /// Returns one page of options plus paging totals for a table view.
        /// </summary>
        public async Task<DataTableResponseDto<SequenceOptionDto>> GetSequenceOptionsAsync(SearchTableDto search, Guid sequenceTaskId)
        {
            try
            {
                Expression<Func<SequenceOption, bool>> predicate = GetSequenceOptionSearchPredicate(search, sequenceTaskId);
                Func<IQueryable<SequenceOption>, IOrderedQueryable<SequenceOption>> orderBy = GetSequenceOptionOrderPredicate(search);

                // The count uses the same predicate as the page query, so the total and the page
                // agree on which rows match.
                int totalRecords = await _repositoryManager.SequenceOptionRepository.CountAsync(predicate);
                // Zero matches gives zero pages without dividing. Otherwise the result rounds up:
                // 23 records with rows = 10 gives ceil(2.3) = 3 pages.
                int totalPages = totalRecords == 0 ? 0 : (int)Math.Ceiling(totalRecords / (double)search.rows);

                // page is 1-based. With page = 3 and rows = 10, the skip is (3 - 1) * 10 = 20, so
                // rows 21–30 come back.
                var modelList = await _repositoryManager.SequenceOptionRepository.GetSequenceOptionsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

                return new DataTableResponseDto<SequenceOptionDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<SequenceOptionDto>>(modelList));
            }
            catch (Exception ex)
            {
                // Logs the failure under the Designer subsystem as a read, then rethrows with
                // throw; so the original stack trace is kept.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR, "Получение списка вариантов задания типа «Последовательность»", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns up to 15 distinct suggestion strings for the search box. search_param decides
        /// which column is projected, filtered and sorted.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetSequenceOptionAutocompleteRecordsAsync(SearchTableDto search, Guid sequenceTaskId)
        {
            try
            {
                // The term stays empty for null or whitespace input, and Contains("") matches
                // every row. Unlike the list filter, this method does not write the normalized
                // text back into search.
                string term = "";
                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                // By default suggestions are option numbers as strings, ordered by Num. Any
                // search_param other than 0 or 1 keeps this projection and adds no text condition.
                Expression<Func<SequenceOption, string>> autocompleteExpression = x => x.Num.ToString();
                Expression<Func<SequenceOption, bool>> predicate = PredicateBuilder.True<SequenceOption>();
                predicate = PredicateBuilder.And(predicate, m => m.SequenceTaskId == sequenceTaskId);
                Func<IQueryable<SequenceOption>, IOrderedQueryable<SequenceOption>> orderCondition = x => x.OrderBy(m => m.Num);

                switch (search.search_param)
                {
                    case 0:
                        // Matches numbers as substrings, unlike the exact match in the list
                        // filter. For example, the term "1" suggests 1, 10 and 21.
                        predicate = PredicateBuilder.And(predicate, m => m.Num != null && m.Num.ToString().Contains(term));
                        break;
                    case 1:
                        // For search_param 1, the projection and the order both switch to
                        // UserHasChanged, so suggestions are editor names in name order.
                        autocompleteExpression = x => x.UserHasChanged;
                        orderCondition = x => x.OrderBy(m => m.UserHasChanged);
                        predicate = PredicateBuilder.And(predicate, m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // 15 is the cap on how many unique values come back.
                IReadOnlyList<string> dataList = await _repositoryManager.SequenceOptionRepository.GetUniqueElementsAsync(predicate, orderCondition, autocompleteExpression, 15);

                return new EntityResponseDto<IReadOnlyList<string>>(dataList);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR, "Получение записей автозавершения при поиске вариантов задания типа «Последовательность»", ex);
                throw;
            }
        }

        /// <summary>
        /// Loads one option by id. A missing record raises an exception, which the catch block logs
        /// and rethrows.
        /// </summary>
        public async Task<EntityResponseDto<SequenceOptionDto>> GetSequenceOptionAsync(Guid id)
        {
            try
            {
                var qmSequenceOption = await _repositoryManager.SequenceOptionRepository.GetSequenceOptionAsync(id);
                if (qmSequenceOption == null)
                {
                    throw new Exception("Запись не найдена");
                }

                return new EntityResponseDto<SequenceOptionDto>(ServiceMapper.Mapper.Map<SequenceOptionDto>(qmSequenceOption));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR, $"Получение варианта задания типа «Последовательность» {id}", ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes several options of one task and returns the parent task after it has been
        /// touched.
        /// </summary>
        public async Task<SequenceTaskDto> DeleteSequenceOptionsAsync(Guid[] ids, string userName)
        {
            try
            {
                // An empty array is rejected at the start, because ids[0] is used to find the
                // owning task.
                if (ids.Length == 0)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }
                // The owning task and its filial come from the first id only. The loop below
                // checks that the other ids share that task.
                SequenceTask? dbSequenceTask = await _repositoryManager.SequenceOptionRepository.GetSequenceTaskByOptionIdAsync(ids[0]);
                if (dbSequenceTask == null || dbSequenceTask.FilialId == null || dbSequenceTask.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность варианта последовательности к области данных");
                }
                SequenceOption? firstOption = _repositoryManager.SequenceOptionRepository.Get(ids[0]);
                if (firstOption == null)
                {
                    throw new Exception("Не удалось определить принадлежность варианта последовательности к области данных");
                }
                // Ids whose record no longer exists are skipped by this check. Any option that
                // belongs to a different task than the first one stops the whole deletion before
                // anything is removed.
                foreach (Guid id in ids)
                {
                    SequenceOption? dbOption = _repositoryManager.SequenceOptionRepository.Get(id);
                    if (dbOption != null && dbOption.SequenceTaskId != firstOption.SequenceTaskId)
                    {
                        throw new Exception("Удаляемые варианты относятся к разным заданиям типа «Последовательность»");
                    }
                }
                // Options under the root data area cannot be deleted, whatever rights the user
                // has.
                if (dbSequenceTask.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Удаление вариантов задания типа «Последовательность» корневой области данных запрещено");
                }
                // Rights are looked up for this user and the task's filial. A null result and a
                // denied result are treated the same way.
                QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
                // Graph records tied to these options are removed before the options themselves,
                // and only after every check above has passed.
                await _repositoryManager.SequenceGraphRepository.DeleteByOptionIdsAsync(ids);
                await _repositoryManager.SequenceOptionRepository.DeleteAsync(ids);
                // Passes the editor's profile name to the parent task's Update, then saves the
                // task, so that a change to its options also counts as a change to the task.
                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Delete, DebugLevel.ERROR, "Удаление вариантов задания типа «Последовательность»", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Creates an option. The maximum score is derived from the penalty instead of being taken
        /// from the DTO.
        /// </summary>
        public async Task<SequenceTaskDto> AddSequenceOptionAsync(SequenceOptionDto option, string userName)
        {
            try
            {
                // A new option needs a non-empty task id, a number and a first test item. The
                // option's own Id is not checked here.
                if (option == null || option.SequenceTaskId == Guid.Empty || option.Num == null || option.FirstTestItemId == null)
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }
                if (option.AllowablePenalty <= 0)
                {
                    throw new ArgumentException("Допустимый штраф должен быть больше 0");
                }
                // The maximum score defaults to 10 and is raised to the penalty when the penalty
                // is higher. A penalty of 4 gives a maximum of 10, and a penalty of 12 gives a
                // maximum of 12.
                double maximumScore = 10;
                if (option.AllowablePenalty > maximumScore)
                {
                    maximumScore = option.AllowablePenalty;
                }
                // File checks run only when file bytes are present, so an option without a file
                // skips them. The size limit is 5,000,000 bytes.
                if (option.FileData != null && option.FileData.Length > 0)
                {
                    if (option.FileData.Length > 5000000)
                    {
                        throw new Exception("Превышен максимальный размер файла 5Мб");
                    }
                    if (string.IsNullOrEmpty(option.Extension))
                    {
                        throw new Exception("Не удалось определить расширение файла");
                    }
                    // The extension comparison is exact and case-sensitive and includes the dot,
                    // so ".PDF" or "pdf" is rejected.
                    if (option.Extension != ".pdf" && option.Extension != ".jpeg" && option.Extension != ".jpg" && option.Extension != ".png")
                    {
                        throw new Exception($"Неверное расширение файла {option.Extension}");
                    }
                }
                // The task is found through the task id in the DTO, then checked for filial, root
                // area and rights in the same order as in the delete path.
                SequenceTask? dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(option.SequenceTaskId);
                if (dbSequenceTask == null || dbSequenceTask.FilialId == null || dbSequenceTask.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность варианта задания типа «Последовательность» к области данных");
                }
                if (dbSequenceTask.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание нового варианта задания типа «Последовательность» корневой области данных запрещено");
                }
                QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
                // The new option carries the maximum score computed above and the editor's profile
                // name.
                await _repositoryManager.SequenceOptionRepository.AddAsync(new SequenceOption(option.Num, option.AllowablePenalty, maximumScore, option.SequenceTaskId, option.FirstTestItemId, option.FileData, option.Extension, user.ProfileName));
                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Create, DebugLevel.ERROR, "Создание нового варианта задания типа «Последовательность»", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Updates an existing option. The maximum score is not recomputed; the stored value is
        /// kept.
        /// </summary>
        public async Task<SequenceTaskDto> UpdateSequenceOptionAsync(SequenceOptionDto option, string userName)
        {
            try
            {
                // No empty-task-id check is made here. Instead, the task id is compared with the
                // stored record further down.
                if (option == null || option.Num == null || option.FirstTestItemId == null)
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }
                if (option.AllowablePenalty <= 0)
                {
                    throw new ArgumentException("Допустимый штраф должен быть больше 0");
                }
                if (option.FileData != null && option.FileData.Length > 0)
                {
                    if (option.FileData.Length > 5000000)
                    {
                        throw new Exception("Превышен максимальный размер файла 5Мб");
                    }
                    if (string.IsNullOrEmpty(option.Extension))
                    {
                        throw new Exception("Не удалось определить расширение файла");
                    }
                    if (option.Extension != ".pdf" && option.Extension != ".jpeg" && option.Extension != ".jpg" && option.Extension != ".png")
                    {
                        throw new Exception($"Неверное расширение файла {option.Extension}");
                    }
                }
                // Looked up by option.Id. A missing record stops the update before any task or
                // rights lookup.
                SequenceOption? dbSequenceOption = _repositoryManager.SequenceOptionRepository.Get(option.Id);
                if (dbSequenceOption == null)
                {
                    throw new Exception("Запись не найдена");
                }
                // The penalty is checked against the stored maximum. With a stored maximum of 10,
                // a penalty of 12 is rejected here, even though creating an option with 12 would
                // succeed and set the maximum to 12.
                if (option.AllowablePenalty > dbSequenceOption.MaximumScore)
                {
                    throw new ArgumentException("Допустимый штраф не должен превышать максимальный балл");
                }
                // Stops an update from moving an option to a different task.
                if (option.SequenceTaskId != dbSequenceOption.SequenceTaskId)
                {
                    throw new Exception("Полученная модель имеет некорректный формат");
                }
                SequenceTask? dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(option.SequenceTaskId);
                if (dbSequenceTask == null || dbSequenceTask.FilialId == null || dbSequenceTask.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность варианта задания типа «Последовательность» к области данных");
                }
                if (dbSequenceTask.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование варианта задания типа «Последовательность» корневой области данных запрещено");
                }
                QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
                // Passes the option's fields and the editor's profile name to its Update and saves
                // it before the parent task is touched and saved.
                dbSequenceOption.Update(option.Num, option.AllowablePenalty, option.FirstTestItemId, option.FileData, option.Extension, user.ProfileName);
                await _repositoryManager.SequenceOptionRepository.UpdateAsync(dbSequenceOption);
                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }
            catch (Exception ex)
            {
                // option?.Id is used because this block also runs when option was null and failed
                // the first check.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Update, DebugLevel.ERROR, $"Обновление варианта задания типа «Последовательность» {option?.Id}", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Returns the next free option number for the task. The repository computes it; the number
        /// is not reserved.
        /// </summary>
        public async Task<SimpleResponseDto<int>> GetNextSequenceOptionNumberAsync(Guid sequenceTaskId)
        {
            try
            {
                int nextNumber = await _repositoryManager.SequenceOptionRepository.GetNextNumberAsync(sequenceTaskId);
                return new SimpleResponseDto<int>(nextNumber);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR, "Получение следующего номера варианта задания типа «Последовательность»", ex);
                throw;
            }
        }

        /// <summary>
        /// Exports options as a file in the requested format and template, titled with the task's
        /// name.
        /// </summary>
        public async Task<FileDto> GetSequenceOptionReportAsync(SearchTableDto search, Guid sequenceTaskId, string format, string template)
        {
            try
            {
                var name = await _repositoryManager.SequenceTaskRepository.GetNameAsync(sequenceTaskId);
                // Reuses the list's filter and ordering, so the export follows the same search,
                // date range and sort as the table.
                Expression<Func<SequenceOption, bool>> predicate = GetSequenceOptionSearchPredicate(search, sequenceTaskId);
                Func<IQueryable<SequenceOption>, IOrderedQueryable<SequenceOption>> orderBy = GetSequenceOptionOrderPredicate(search);
                // The same skip and take as the list query are applied, so the file holds only the
                // requested page, not every matching row.
                var modelList = await _repositoryManager.SequenceOptionRepository.GetSequenceOptionsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
                var fileData = _reportGenerator.BuildSequenceOptionReport(ServiceMapper.Mapper.Map<IReadOnlyList<SequenceOptionDto>>(modelList), name, format, template);

                // The file name shown to the user is fixed; format is passed on with the generated
                // bytes.
                return new FileDto("Варианты задания типа «Последовательность»", format, fileData);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR, "Экспорт справочника вариантов задания типа «Последовательность»", ex);
                throw;
            }
        }
    }
}
