/*
 * Questions of sequence-type test tasks are deleted, created, edited and copied here. Each write
 * follows the same chain: validate the input, load the parent task, refuse tasks in the root data
 * area, check the user's right to edit that task's data area, write the questions, then update and
 * save the parent task and return it mapped to SequenceTaskDto. Every public method writes a
 * failure to the system log under the Portal subsystem with its operation type, then rethrows. The
 * read operations return the next question number and export one page of questions as a report
 * file. Two private helpers build the filter and the sort order used to query a question's
 * answers.
 */
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using System.Linq.Expressions;
using WE.Services.Mapper;
using SearchMsgTool = WE.Domain.Core.Entities.Base.SearchMsgTool;
using DataArea = WE.Domain.Core.Keys.ReferenceKeys.DataArea;
using WE.Services.Interfaces.Reports;
using WE.Services.Interfaces.Business;
using WE.Services.Contracts;
using WE.Domain.Interfaces.Repositories.Manager;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        #region Последовательности

        #region Вопросы теста

        /// <summary>
        /// Удалить вопросы тестового задания последовательности
        /// </summary>
        /// <param name="ids">Идентификаторы вопросов</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<SequenceTaskDto> DeleteSequenceTestItemsAsync(Guid[] ids, string userName)
        {
            // Every check below throws, so any rejection ends in the catch block, which writes an
            // error entry and rethrows. A null ids array fails on Length and is logged the same
            // way.
            try
            {
                if (ids.Length == 0)
                    throw new Exception("Полученный список ключей пуст");

                // The parent task is found from the first id only. The item checks two steps later
                // make sure the other ids belong to that same task.
                var dbSequenceTask = await _repositoryManager.SequenceTestItemRepository.GetSequenceTaskAsync(ids[0]);
                // A missing task, or one with no data area, cannot be checked for rights, so the
                // request stops here.
                if (dbSequenceTask?.FilialId == null || dbSequenceTask.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность тестового задания последовательности к области данных");

                var dbTestItems = await _repositoryManager.SequenceTestItemRepository.GetSequenceTestItemsFullDataSetAsync(ids);
                // Every requested id must exist, and all loaded items must share one task.
                // Duplicates are counted once: for ids {a, a, b} the distinct count is 2, so two
                // loaded items pass. If b was not found, only one item loads and the request is
                // refused.
                if (dbTestItems.Count != ids.Distinct().Count()
                    || dbTestItems.Any(i => i.SequenceTaskId != dbTestItems[0].SequenceTaskId))
                    throw new Exception("Полученная модель имеет некорректный формат");

                // Questions of tasks in the root data area cannot be changed through this service.
                // The same guard appears in every write method below.
                if (dbSequenceTask.FilialId == DataArea.Root)
                    throw new Exception("Удаление вопросов задания типа «Последовательность» корневой области данных запрещено");

                // Rights are checked against the task's data area. A null result and Allowed set
                // to false both refuse the request.
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Deletion is given the original ids array, duplicates included.
                await _repositoryManager.SequenceTestItemRepository.DeleteAsync(ids);

                // The parent task is updated with the editor's profile name and saved after each
                // change to its questions. The returned DTO is this task, not the deleted items.
                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }
            catch (Exception ex)
            {
                // The log entry carries the user name of the caller. throw; then rethrows the
                // original exception with its stack trace.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Portal, OperationType.Delete, DebugLevel.ERROR,
                    "Удаление тестового задания последовательности", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Создать вопрос тестового задания последовательности
        /// </summary>
        /// <param name="testItem">Вопрос тестового задания последовательности</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<SequenceTaskDto> AddSequenceTestItemAsync(SequenceTestItemDto testItem, string userName)
        {
            try
            {
                // The pattern is true when testItem is null or its Num is null, so a number, a
                // parent task id and a non-empty name are all required.
                if (testItem is not { Num: not null } || testItem.SequenceTaskId == Guid.Empty || string.IsNullOrEmpty(testItem.Name))
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                var dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(testItem.SequenceTaskId);
                if (dbSequenceTask?.FilialId == null || dbSequenceTask.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность тестового задания последовательности к области данных");

                if (dbSequenceTask.FilialId == DataArea.Root)
                    throw new Exception("Создание нового вопроса задания типа «Последовательность» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The question is built from the request's number, name and type under the parent
                // task, with the editor's profile name passed to the constructor.
                await _repositoryManager.SequenceTestItemRepository.AddAsync(new SequenceTestItem(testItem.Num ?? 0, testItem.Name,
                        testItem.TestItemType, testItem.SequenceTaskId, user.ProfileName));

                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Portal, OperationType.Create, DebugLevel.ERROR,
                    "Создание тестового задания последовательности", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Изменить вопрос тестового задания последовательности
        /// </summary>
        /// <param name="testItem">Вопрос тестового задания последовательности</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<SequenceTaskDto> UpdateSequenceTestItemAsync(SequenceTestItemDto testItem, string userName)
        {
            try
            {
                // Unlike creation, no parent task id is required from the request. The task is
                // taken from the stored question, so an update keeps the question under its
                // current task.
                if (testItem is not { Num: not null } || string.IsNullOrEmpty(testItem.Name))
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                var dbSequenceTestItem = await _repositoryManager.SequenceTestItemRepository.GetAsync(testItem.Id);
                // testItem.Id is not checked before the lookup, so an unknown or empty id finds no
                // record and is refused here.
                if (dbSequenceTestItem == null)
                    throw new Exception("Запись не найдена");

                var dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(dbSequenceTestItem.SequenceTaskId);
                if (dbSequenceTask?.FilialId == null || dbSequenceTask.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность тестового задания последовательности к области данных");

                if (dbSequenceTask.FilialId == DataArea.Root)
                    throw new Exception("Редактирование вопроса задания типа «Последовательность» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Number, name and type are the only values passed on; the question's answers are
                // not touched here.
                dbSequenceTestItem.Update(testItem.Num ?? 0, testItem.Name, testItem.TestItemType, user.ProfileName);
                await _repositoryManager.SequenceTestItemRepository.UpdateAsync(dbSequenceTestItem);

                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Portal, OperationType.Update, DebugLevel.ERROR,
                    $"Обновление тестового задания последовательности {testItem?.Id}", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Получить новый порядковый номер для вопроса задания последовательности
        /// </summary>
        /// <param name="sequenceTaskId">Идентификатор тестового задания</param>
        public async Task<SimpleResponseDto<int>> GetNextSequenceTestItemNumberAsync(Guid sequenceTaskId)
        {
            try
            {
                // No user name or rights check is involved: the task id goes straight to the
                // repository, and the log entry below is written with a null user.
                var value = await _repositoryManager.SequenceTestItemRepository.GetNextNumberAsync(sequenceTaskId);
                return new SimpleResponseDto<int>(value);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Portal, OperationType.Read, DebugLevel.ERROR,
                    "Получение следующего номера тестового задания последовательности", ex, null);
                throw;
            }
        }

        /// <summary>
        /// Получить отчет о вопросах заданий последовательности по указанному тестовому заданию
        /// </summary>
        /// <param name="search">Модель поиска</param>
        /// <param name="sequenceTaskId">Идентификатор тестового задания</param>
        /// <param name="format">Формат</param>
        /// <param name="template">Шаблон</param>
        public async Task<FileDto> GetSequenceTestItemReportAsync(SearchTableDto search, Guid sequenceTaskId, string format, string template)
        {
            try
            {
                // The task name is passed to the report generator together with the mapped rows.
                var name = await _repositoryManager.SequenceTaskRepository.GetNameAsync(sequenceTaskId);
                var whereExpression = GetSequenceTestItemSearchPredicate(search, sequenceTaskId);
                var orderPredicate = GetSequenceTestItemOrderPredicate(search);

                // Only the requested page is exported. The skip is (page - 1) * rows, so page 3
                // with 20 rows skips 40 questions and takes the next 20, after filtering and
                // sorting by the search model.
                var items = await _repositoryManager.SequenceTestItemRepository.GetSequenceTestItemsAsync(whereExpression, orderPredicate, (search.page - 1) * search.rows, search.rows);
                var buffer = _reportGenerator.BuildSequenceTestItemReport(ServiceMapper.Mapper.Map<IReadOnlyList<SequenceTestItemTableDto>>(items),
                    name, format, template);

                // The file title is fixed. The format string is passed both to the generator and
                // to the FileDto.
                return new FileDto("Вопросы к заданию типа «Последовательность»", format, buffer);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Portal, OperationType.Read, DebugLevel.ERROR,
                    "Экспорт справочника вопросов к заданию типа «Последовательность»", ex, null);
                throw;
            }
        }

        /// <summary>
        /// Создать копию вопроса тестового задания последовательности
        /// </summary>
        /// <param name="testItem">Вопрос тестового задания последовательности</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<SequenceTaskDto> CopySequenceTestItemAsync(SequenceTestItemDto testItem, string userName)
        {
            try
            {
                // Invalid input raises ArgumentException here, while the other checks raise plain
                // Exception. Both are logged and rethrown the same way.
                if (testItem is not { Num: not null } || testItem.SequenceTaskId == Guid.Empty || string.IsNullOrEmpty(testItem.Name))
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

                var dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(testItem.SequenceTaskId);
                if (dbSequenceTask?.FilialId == null || dbSequenceTask.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность тестового задания последовательности к области данных");

                if (dbSequenceTask.FilialId == DataArea.Root)
                    throw new Exception("Создание копии вопроса задания типа «Последовательность» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The source question is loaded by the request's Id together with its answers. The
                // request's number, name and type describe the copy, not the source.
                var dbChildItems = await _repositoryManager.SequenceTestItemRepository.GetSequenceTestItemsFullDataSetAsync(new[] { testItem.Id });
                if (dbChildItems.Count == 0)
                    throw new Exception("Запись не найдена");

                // The source must belong to the task named in the request, because rights were
                // checked only for that task's data area.
                if (testItem.SequenceTaskId != dbChildItems[0].SequenceTaskId)
                    throw new Exception("Полученная модель имеет некорректный формат");

                // Each answer copy keeps only its number, name, numeric value and precision. It
                // links to the new question through dbTestItem.Id, which is read before the item
                // is saved.
                var dbTestItem = new SequenceTestItem(testItem.Num ?? 0, testItem.Name, testItem.TestItemType, testItem.SequenceTaskId, user.ProfileName);
                foreach (var answers in dbChildItems[0].Answers)
                    dbTestItem.Answers.Add(new SequenceAnswer(answers.Num, answers.Name, answers.Numeric, answers.Prec, dbTestItem.Id, user.ProfileName));

                // The new question is added together with the answer copies collected on it.
                await _repositoryManager.SequenceTestItemRepository.AddAsync(dbTestItem);

                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Portal, OperationType.Create, DebugLevel.ERROR,
                    "Создание копии тестового задания последовательности", ex, userName);
                throw;
            }
        }

        #endregion

        #region Ответы к вопросам теста

        /// <summary>
        /// Получить фильтр выборки ответов к вопросам тестовых заданий последовательности 
        /// </summary>
        /// <param name="search">Модель поиска</param>
        /// <param name="sequenceTestItemId">Идентификатор вопроса</param>
        /// <param name="sequenceOptionId">Идентификатор варианта</param>
        private Expression<Func<SequenceAnswer, bool>> GetSequenceAnswerSearchPredicate(SearchTableDto search, Guid sequenceTestItemId, Guid? sequenceOptionId = null)
        {
            try
            {
                // The filter starts from an always-true expression and is chained with And. Each
                // optional condition narrows the result, and the whole stays an expression tree
                // rather than a compiled delegate.
                var predicate = PredicateBuilder.True<SequenceAnswer>();

                predicate = predicate.And(m => m.SequenceTestItemId == sequenceTestItemId);
                // With an option id, only answers that have at least one graph for that option are
                // kept. Without one, every answer of the question passes.
                if (sequenceOptionId != null)
                    predicate = predicate.And(m => m.Graphs.Count(c => c.SequenceOptionId == sequenceOptionId) > 0);

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // The text is lower-cased, trimmed and written back into the search model, so
                    // the caller's object holds the normalised value afterwards. The lambdas below
                    // read it from search when the expression is evaluated.
                    search.search_data = search.search_data.ToLower().Trim();
                    switch (search.search_param)
                    {
                        case SearchMsgTool.SEARCH_ALL_FIELD:
                            // This case matches either the number's text or the name. For input
                            // 12, an answer numbered 112 and an answer whose name contains 12 both
                            // pass.
                            predicate = predicate.And(m => (m.Num != null && m.Num.ToString()!.Contains(search.search_data))
                                                           || (!string.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(search.search_data)));
                            break;

                        case SearchMsgTool.SEARCH_BY_NUM_FIELD:
                            // Input that is not a number adds no filter, so the search returns
                            // every answer that meets the earlier conditions.
                            if (int.TryParse(search.search_data, out var num))
                                predicate = predicate.And(m => m.Num != null && m.Num == num);
                            break;

                        case SearchMsgTool.SEARCH_BY_NAME_FIELD:
                            predicate = predicate.And(m => !string.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(search.search_data));
                            break;

                        case SearchMsgTool.SEARCH_BY_UHC_FIELD:
                            // This case searches the text of UserHasChanged. A search_param that
                            // matches no case adds no filter.
                            predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                    }
                }

                return predicate;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить алгоритм сортировки выбранных ответов к вопросам тестовых заданий последовательности
        /// </summary>
        /// <param name="search">Модель поиска</param>
        private Func<IQueryable<SequenceAnswer>, IOrderedQueryable<SequenceAnswer>> GetSequenceAnswerOrderPredicate(SearchTableDto search)
        {
            try
            {
                // null! only satisfies nullable analysis; every branch below assigns a value.
                Func<IQueryable<SequenceAnswer>, IOrderedQueryable<SequenceAnswer>> orderPredicate = null!;

                // Only the exact string asc sorts ascending. ASC in capitals, null or any other
                // value sorts descending.
                if (search.sord == "asc")
                {
                    // sidx names the sort column. An unknown or null name falls back to Num, so
                    // some ordering is always returned.
                    switch (search.sidx)
                    {
                        case "num":
                            orderPredicate = x => x.OrderBy(y => y.Num);
                            break;
                        case "name":
                            orderPredicate = x => x.OrderBy(y => y.Name);
                            break;
                        case "numeric":
                            orderPredicate = x => x.OrderBy(y => y.Numeric);
                            break;
                        case "prec":
                            orderPredicate = x => x.OrderBy(y => y.Prec);
                            break;
                        case "userHasChanged":
                            orderPredicate = x => x.OrderBy(y => y.UserHasChanged);
                            break;
                        default:
                            orderPredicate = x => x.OrderBy(y => y.Num);
                            break;
                    }
                }
                else
                {
                    switch (search.sidx)
                    {
                        case "num":
                            orderPredicate = x => x.OrderByDescending(y => y.Num);
                            break;
                        case "name":
                            orderPredicate = x => x.OrderByDescending(y => y.Name);
                            break;
                        case "numeric":
                            orderPredicate = x => x.OrderByDescending(y => y.Numeric);
                            break;
                        case "prec":
                            orderPredicate = x => x.OrderByDescending(y => y.Prec);
                            break;
                        case "userHasChanged":
                            orderPredicate = x => x.OrderByDescending(y => y.UserHasChanged);
                            break;
                        default:
                            orderPredicate = x => x.OrderByDescending(y => y.Num);
                            break;
                    }
                }
                // The result is a function over IQueryable, so the ordering is applied by whoever
                // runs the query, not here.
                return orderPredicate;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #endregion
    }
}
