/*
 * Reads, adds, updates and deletes answers of sequence test items, and links those answers into
 * the graph of a sequence option, all through the shared _repositoryManager. The list reads build
 * a filter and an ordering, count the matching rows with that filter, fetch one page with the same
 * filter and map the rows to DTOs. Every write follows one order of checks: validate the input,
 * load the test item, resolve its sequence task and data area, refuse the root area, check the
 * user's edit rights, and only then touch any records. Answer writes then restamp the test item
 * and the task with the user's profile name and return the mapped task. Every public method writes
 * an ERROR entry to the system log and rethrows with `throw;`, so callers still get the exception
 * with its stack.
 */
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
using WE.Services.Mapper;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        #region Ответы тестового задания последовательности

        /// <summary>
        /// Returns one page of answers for a test item, optionally narrowed to an option. The
        /// filter and the ordering come from GetSequenceAnswerSearchPredicate and
        /// GetSequenceAnswerOrderPredicate. The count and the page read use the same predicate, so
        /// the totals describe exactly the rows being paged.
        /// </summary>
        public async Task<DataTableResponseDto<SequenceAnswerDto>> GetSequenceAnswersAsync(SearchTableDto search
            , Guid sequenceTestItemId
            , Guid? sequenceOptionId = null)
        {
            try
            {
                var searchPredicate = GetSequenceAnswerSearchPredicate(search, sequenceTestItemId, sequenceOptionId);
                var orderByPredicate = GetSequenceAnswerOrderPredicate(search);

                var totalRecords = await _repositoryManager.SequenceAnswerRepository.CountAsync(searchPredicate);
                // The 1D factor forces floating-point division so a partial last page still
                // counts. For example, 25 records with rows = 10 give Ceiling(2.5) = 3 pages,
                // where integer division would give 2. Zero records give 0 pages without dividing.
                var totalPages = totalRecords == 0 ? 0 : (int)Math.Ceiling(1D * totalRecords / search.rows);

                // The page number is treated as 1-based: page 1 skips 0 rows, and page 3 with rows
                // = 10 skips 20 and takes up to 10.
                var sequenceAnswers =
                    await _repositoryManager
                        .SequenceAnswerRepository
                        .GetSequenceAnswersAsync(searchPredicate, orderByPredicate, (search.page - 1) * search.rows, search.rows);

                return new DataTableResponseDto<SequenceAnswerDto>(totalPages, search.page, totalRecords
                    , ServiceMapper.Mapper.Map<IReadOnlyList<SequenceAnswerDto>>(sequenceAnswers));
            }
            catch (Exception ex)
            {
                // The log entry is written before the rethrow. If the logging call itself throws,
                // that exception replaces the original one.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration, OperationType.Read, DebugLevel.ERROR
                    , "Получение списка ответов тестового задания последовательности", ex);
                throw;
            }
        }

        /// <summary>
        /// Loads one answer by key. A missing record is turned into an exception rather than an
        /// empty DTO, so the catch block logs it with the key and the caller always receives either
        /// a filled DTO or an error.
        /// </summary>
        public async Task<EntityResponseDto<SequenceAnswerDto>> GetSequenceAnswerAsync(Guid id)
        {
            try
            {
                var sequenceAnswer = await _repositoryManager.SequenceAnswerRepository.GetSequenceAnswerAsync(id);
                if (sequenceAnswer is null)
                {
                    throw new Exception("Запись не найдена");
                }

                return new EntityResponseDto<SequenceAnswerDto>(ServiceMapper.Mapper
                    .Map<SequenceAnswerDto>(sequenceAnswer));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration, OperationType.Read, DebugLevel.ERROR
                    , $"Получение ответа тестового задания последовательности {id}", ex);
                throw;
            }
        }

        /// <summary>
        /// Creates an answer under an existing test item and returns the parent sequence task
        /// mapped to a DTO rather than the new answer. Nothing is written until every check below
        /// has passed.
        /// </summary>
        public async Task<SequenceTaskDto> AddSequenceAnswerAsync(SequenceAnswerDto sequenceAnswer, string userName)
        {
            try
            {
                // A null model or an empty test item key is rejected before any repository read,
                // so the lookups below always have a real key.
                if (sequenceAnswer is null || sequenceAnswer.SequenceTestItemId == Guid.Empty)
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var dbTestItem = await _repositoryManager.SequenceTestItemRepository.GetAsync(sequenceAnswer.SequenceTestItemId);
                if (dbTestItem is null)
                {
                    throw new Exception("Запись не найдена");
                }

                // Required fields depend on the item type: a SingleChoice answer needs a name, while a
                // NumericalAnswer answer needs at least one of Numeric and Prec. Other item types add no
                // check here.
                if ((dbTestItem.TestItemType == SequenceTestItemType.SingleChoice && string.IsNullOrEmpty(sequenceAnswer.Name))
                    || (dbTestItem.TestItemType == SequenceTestItemType.NumericalAnswer && 
                        (!sequenceAnswer.Prec.HasValue && !sequenceAnswer.Numeric.HasValue)))
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                // The task must exist and carry a data area. FilialId is nullable, so both a
                // missing value and Guid.Empty are rejected.
                var dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(dbTestItem.SequenceTaskId);
                if (dbSequenceTask is null
                    || !dbSequenceTask.FilialId.HasValue
                    || dbSequenceTask.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность тестового задания последовательности к области данных");
                }
                // Tasks of the root data area are refused for every user, and this check runs
                // before the rights lookup.
                if (dbSequenceTask.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание нового ответа к вопросу задания типа «Последовательность» корневой области данных запрещено");
                }

                // Rights are resolved for this user name against the task's data area. A missing
                // result or Allowed == false stops the call. From here on, user.ProfileName is the
                // author stamp passed to every entity write.
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);
                if (user is null || user.Allowed == false)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // The new answer is built only from Num, Name, Numeric, Prec and the test item
                // key. Num is stored as given; this method neither computes nor checks it.
                await _repositoryManager.SequenceAnswerRepository.AddAsync(new SequenceAnswer 
                    ( sequenceAnswer.Num
                    , sequenceAnswer.Name
                    , sequenceAnswer.Numeric
                    , sequenceAnswer.Prec
                    , sequenceAnswer.SequenceTestItemId
                    , user.ProfileName));

                // The test item and the task are restamped after the answer write. Each is
                // persisted by its own UpdateAsync call, so an earlier write is not undone by a
                // later failure here.
                dbTestItem.Update(user.ProfileName);
                await _repositoryManager.SequenceTestItemRepository.UpdateAsync(dbTestItem);

                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                // The returned DTO is mapped from the task after its Update call, so it reflects
                // the new stamp.
                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration, OperationType.Update, DebugLevel.ERROR
                    , "Создание ответа тестового задания последовательности", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Edits an existing answer and returns the parent task mapped to a DTO. The
        /// required-field, data-area and rights checks repeat those of AddSequenceAnswerAsync in
        /// the same order.
        /// </summary>
        public async Task<SequenceTaskDto> UpdateSequenceAnswerAsync(SequenceAnswerDto sequenceAnswer, string userName)
        {
            try
            {
                if (sequenceAnswer is null || sequenceAnswer.SequenceTestItemId == Guid.Empty)
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var dbTestItem = await _repositoryManager.SequenceTestItemRepository.GetAsync(sequenceAnswer.SequenceTestItemId);
                if (dbTestItem is null)
                {
                    throw new Exception("Запись не найдена");
                }

                if ((dbTestItem.TestItemType == SequenceTestItemType.SingleChoice && string.IsNullOrEmpty(sequenceAnswer.Name))
                    || (dbTestItem.TestItemType == SequenceTestItemType.NumericalAnswer
                        && (!sequenceAnswer.Prec.HasValue && !sequenceAnswer.Numeric.HasValue)))
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(dbTestItem.SequenceTaskId);
                if (dbSequenceTask is null
                    || !dbSequenceTask.FilialId.HasValue
                    || dbSequenceTask.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность тестового задания последовательности к области данных");
                }
                if (dbSequenceTask.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование ответа вопроса задания типа «Последовательность» корневой области данных запрещено");
                }

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);
                if (user is null || user.Allowed == false)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // The stored answer is loaded only after the rights check. It is looked up by the
                // DTO's Id, while the test item comes from the DTO's SequenceTestItemId.
                var dbSequenceAnswer = await _repositoryManager.SequenceAnswerRepository.GetAsync(sequenceAnswer.Id);
                // An answer key paired with another test item's key is reported as not found. The
                // answer's link to its test item is never changed here, because only Num, Name,
                // Numeric, Prec and the profile name are passed to Update.
                if (dbSequenceAnswer is null || dbSequenceAnswer.SequenceTestItemId != dbTestItem.Id)
                {
                    throw new Exception("Запись не найдена");
                }

                dbSequenceAnswer.Update(sequenceAnswer.Num
                    , sequenceAnswer.Name
                    , sequenceAnswer.Numeric
                    , sequenceAnswer.Prec
                    , user.ProfileName);
                await _repositoryManager.SequenceAnswerRepository.UpdateAsync(dbSequenceAnswer);

                // The same restamping of the test item and then the task as in
                // AddSequenceAnswerAsync follows the answer update.
                dbTestItem.Update(user.ProfileName);
                await _repositoryManager.SequenceTestItemRepository.UpdateAsync(dbTestItem);

                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration, OperationType.Update, DebugLevel.ERROR
                    , "Обновление ответа тестового задания последовательности", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Deletes several answers of one test item and returns the parent task mapped to a DTO.
        /// The test item, and through it the task and data area, are resolved from the first key
        /// only.
        /// </summary>
        public async Task<SequenceTaskDto> DeleteSequenceAnswersAsync(Guid[] ids, string userName)
        {
            try
            {
                // An empty array is rejected because ids[0] is read next.
                if (ids.Length == 0)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }

                var dbTestItem = await _repositoryManager.SequenceAnswerRepository.GetSequenceTestItemByAnswerIdAsync(ids[0]);
                if (dbTestItem is null)
                {
                    throw new Exception("Запись не найдена");
                }

                var dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(dbTestItem.SequenceTaskId);
                if (dbSequenceTask is null
                    || !dbSequenceTask.FilialId.HasValue
                    || dbSequenceTask.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность тестового задания последовательности к области данных");
                }
                if (dbSequenceTask.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Удаление ответов вопроса задания типа «Последовательность» корневой области данных запрещено");
                }

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);
                if (user is null || user.Allowed == false)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Every key is loaded before anything is deleted. An existing answer of a
                // different test item aborts the whole call. Keys with no stored answer pass this
                // loop and are still passed to DeleteAsync.
                foreach (var id in ids)
                {
                    var dbSequenceAnswer = await _repositoryManager.SequenceAnswerRepository.GetAsync(id);
                    if (dbSequenceAnswer is not null && dbSequenceAnswer.SequenceTestItemId != dbTestItem.Id)
                    {
                        throw new Exception("Ответы относятся к разным вопросам задания типа «Последовательность»");
                    }
                }

                // All keys go to one DeleteAsync call, only after the loop has passed, so a mixed
                // set of answers deletes nothing.
                await _repositoryManager.SequenceAnswerRepository.DeleteAsync(ids);

                // Restamping the test item and then the task follows the delete, in the same order
                // as in the add and update paths.
                dbTestItem.Update(user.ProfileName);
                await _repositoryManager.SequenceTestItemRepository.UpdateAsync(dbTestItem);

                dbSequenceTask.Update(user.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);
                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration, OperationType.Delete, DebugLevel.ERROR
                    , "Удаление ответов тестового задания последовательности", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Returns the next answer number for a test item as given by the repository. It makes no
        /// rights or data-area check and writes nothing except a log entry on failure.
        /// </summary>
        public async Task<SimpleResponseDto<int>> GetNextSequenceAnswerNumberAsync(Guid sequenceTestItemId)
        {
            try
            {
                return new SimpleResponseDto<int>(
                    await _repositoryManager.SequenceAnswerRepository.GetNextNumberAsync(sequenceTestItemId));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration, OperationType.Read, DebugLevel.ERROR
                    , "Получение следующего номера ответа тестового задания последовательности", ex);
                throw;
            }
        }

        #endregion //Ответы тестового задания последовательности

        #region Ответы графа последовательности

        /// <summary>
        /// Returns one page of graph records of a sequence option, limited to records whose answer
        /// belongs to the given test item. It uses the same count-then-page flow as
        /// GetSequenceAnswersAsync.
        /// </summary>
        public async Task<DataTableResponseDto<SequenceGraphDto>> GetSequenceAnswerInGraphRecordsAsync(SearchTableDto search
            , Guid sequenceOptionId, Guid sequenceTestItemId)
        {
            try
            {
                // The filter starts from an always-true predicate and adds both conditions with
                // And, so a record must match the option and the test item.
                var searchPredicate = PredicateBuilder.True<SequenceGraph>();
                searchPredicate = searchPredicate.And(m => m.SequenceOptionId == sequenceOptionId
                    && m.SequenceAnswer.SequenceTestItemId == sequenceTestItemId);

                // Only sord exactly equal to "asc" sorts ascending; any other value, including
                // null, sorts descending. An unknown or null sidx falls back to the answer's Num.
                // For example, sidx "ball" with sord "desc" gives OrderByDescending(m => m.Ball).
                Func<IQueryable<SequenceGraph>, IOrderedQueryable<SequenceGraph>> orderByPredicate = search.sord == "asc" ? search.sidx switch
                {
                    "num" => query => query.OrderBy(m => m.SequenceAnswer.Num),
                    "name" => query => query.OrderBy(m => m.SequenceAnswer.Name),
                    "numeric" => query => query.OrderBy(m => m.SequenceAnswer.Numeric),
                    "prec" => query => query.OrderBy(m => m.SequenceAnswer.Prec),
                    "operand" => query => query.OrderBy(m => m.Operand),
                    "ball" => query => query.OrderBy(m => m.Ball),
                    "message" => query => query.OrderBy(m => m.Message),
                    "userHasChanged" => query => query.OrderBy(m => m.UserHasChanged),
                    _ => query => query.OrderBy(m => m.SequenceAnswer.Num)
                } : search.sidx switch
                {
                    "num" => query => query.OrderByDescending(m => m.SequenceAnswer.Num),
                    "name" => query => query.OrderByDescending(m => m.SequenceAnswer.Name),
                    "numeric" => query => query.OrderByDescending(m => m.SequenceAnswer.Numeric),
                    "prec" => query => query.OrderByDescending(m => m.SequenceAnswer.Prec),
                    "operand" => query => query.OrderByDescending(m => m.Operand),
                    "ball" => query => query.OrderByDescending(m => m.Ball),
                    "message" => query => query.OrderByDescending(m => m.Message),
                    "userHasChanged" => query => query.OrderByDescending(m => m.UserHasChanged),
                    _ => query => query.OrderByDescending(m => m.SequenceAnswer.Num)
                };

                // The count uses the same predicate as the page read, so totalPages matches the
                // records actually paged; the page arithmetic is the same as in
                // GetSequenceAnswersAsync.
                var totalRecords = await _repositoryManager.SequenceGraphRepository.CountAsync(searchPredicate);
                var totalPages = totalRecords == 0 ? 0 : (int)Math.Ceiling(1D * totalRecords / search.rows);

                var sequenceGraphs =
                    await _repositoryManager
                        .SequenceGraphRepository
                        .GetSequenceAnswerInGraphRecordsAsync(searchPredicate, orderByPredicate, (search.page - 1) * search.rows, search.rows);

                return new DataTableResponseDto<SequenceGraphDto>(totalPages, search.page, totalRecords
                    , ServiceMapper.Mapper.Map<IReadOnlyList<SequenceGraphDto>>(sequenceGraphs));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration, OperationType.Read, DebugLevel.ERROR
                    , "Получение списка ответов графа последовательности", ex);
                throw;
            }
        }

        /// <summary>
        /// Adds graph records that link the given answers to a sequence option. It returns nothing
        /// on success, and every failure is logged and rethrown.
        /// </summary>
        public async Task AddAnswerInGraphAsync(Guid[] ids, Guid? sequenceOptionId, Guid? sequenceTestItemId, string userName)
        {
            try
            {
                // Both keys are nullable, so each is checked for a missing value and for
                // Guid.Empty before .Value is read below.
                if (!sequenceOptionId.HasValue || !sequenceTestItemId.HasValue
                    || sequenceOptionId == Guid.Empty || sequenceTestItemId == Guid.Empty)
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var dbTestItem = await _repositoryManager.SequenceTestItemRepository.GetAsync(sequenceTestItemId.Value);
                if (dbTestItem is null)
                {
                    throw new Exception("Запись не найдена");
                }

                var dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(dbTestItem.SequenceTaskId);
                if (dbSequenceTask is null
                    || !dbSequenceTask.FilialId.HasValue
                    || dbSequenceTask.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность тестового задания последовательности к области данных");
                }
                // Graph changes are refused for tasks of the root data area, as in the answer
                // methods.
                if (dbSequenceTask.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Удаление ответов вопроса задания типа «Последовательность» корневой области данных запрещено");
                }

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);
                if (user is null || user.Allowed == false)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // The option must belong to the same sequence task as the test item. This ties the
                // option, the test item and the answers to a single task.
                var dbSequenceOption = await _repositoryManager.SequenceOptionRepository.GetAsync(sequenceOptionId.Value);
                if (dbSequenceOption is null || dbSequenceOption.SequenceTaskId != dbTestItem.SequenceTaskId)
                {
                    throw new Exception("Полученная модель имеет некорректный формат");
                }

                var addSequenceGraphs = new List<SequenceGraph>();
                // Answers that already have a record in this option's graph are skipped, so
                // calling this again with the same keys adds nothing twice. Every key must be an
                // answer of the test item.
                foreach (var id in ids)
                {
                    // Any key that is not an answer of this test item throws before anything is
                    // written, because new records are only collected in a list inside this loop.
                    var dbSequenceAnswer = await _repositoryManager.SequenceAnswerRepository.GetAsync(id);
                    if (dbSequenceAnswer is null || dbSequenceAnswer.SequenceTestItemId != dbTestItem.Id)
                    {
                        throw new Exception("Запись не найдена");
                    }
                    if (await _repositoryManager.SequenceGraphRepository
                        .IsExistsAnswerInGraphAsync(sequenceOptionId.Value, id) == false)
                    {
                        // New graph records start with the default operand, no next item, no
                        // message and a score of 0.
                        addSequenceGraphs.Add(new SequenceGraph(sequenceOptionId.Value
                            , id
                            , null
                            , default
                            , 0
                            , null
                            , user.ProfileName));
                    }
                }
                // The records are saved in one batch call. The call is skipped when every answer
                // was already in the graph or ids was empty.
                if (addSequenceGraphs.Count > 0)
                {
                    await _repositoryManager.SequenceGraphRepository.AddSequenceGraphsAsync(addSequenceGraphs, user.ProfileName);
                }
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration, OperationType.Other, DebugLevel.ERROR
                    , "Добавление в граф новых ответов", ex, userName);
                throw;
            }
        }

        #endregion //Ответы графа последовательности
    }
}
