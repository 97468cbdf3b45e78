/*
 * Edits the answer graph of sequence-type tasks and serves table pages, autocomplete lists and
 * single records of programmable tasks. The two graph methods share one guard order: find the
 * owning sequence task, refuse the root data area, check the user's edit rights for the task's
 * data area, then change graph rows and mark the task as updated with the user's profile name. The
 * programmable-task readers build a filter expression from the view-right predicate, narrow it
 * with search terms and a date interval, and pass it to the repository with an ordering function.
 * Every public method logs any failure to the system log and rethrows it.
 */
using System.Linq.Expressions;
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        #region Редактор графа
        /// <summary>
        ///     Удалить запись ответов тестового задания последовательности по ключу
        /// </summary>
        public async Task DeleteAnswerFromGraphAsync(Guid[] ids, Guid? sequenceOptionId, Guid? sequenceTestItemId, string userName)
        {                    
            // Validation failures and repository errors both land in the catch below, which logs
            // them as a Delete operation and rethrows.
            try
            {
                // An empty key array is rejected before the item type is known, so this check also
                // applies when the None branch below would replace the keys.
                if (ids.Length == 0)
                {
                    throw new System.AggregateException("Полученный список ключей пуст");                    
                }

                // Both keys are required: the test item leads to the owning task, and the option
                // and item pair selects the graph rows that may be deleted.
                if (sequenceOptionId == null || sequenceTestItemId == null)
                {
                    throw new System.AggregateException("Полученная модель пуста или некорректно заданы обязательные поля");                    
                }
               
                var dbTestItem = await _repositoryManager.SequenceTestItemRepository.GetAsync(sequenceTestItemId.Value);

                if (dbTestItem == null)
                {
                    throw new System.Exception("Запись не найдена");
                }

                // The task is reached through the test item's SequenceTaskId rather than a passed
                // key, so the rights check is made against the task that owns the item.
                var dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(dbTestItem.SequenceTaskId);

                // A task with no data area, or with an empty key, cannot be checked for rights, so
                // it is refused.
                if (dbSequenceTask == null || dbSequenceTask.FilialId == null || dbSequenceTask.FilialId == Guid.Empty)
                {
                    throw new System.Exception("Не удалось определить принадлежность тестового задания последовательности к области данных");
                }

                // Graphs in the root data area cannot be edited here, whatever rights the user
                // has.
                if (dbSequenceTask.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new System.Exception("Редактирование графа выполнения варианта задания типа «Последовательность» корневой области данных запрещено");
                }

                // Rights are checked for the task's data area; the returned object also supplies
                // the ProfileName used to mark the change.
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);

                if (user == null || user.Allowed == false)
                {
                    throw new System.Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // For a test item of type None the passed keys are ignored and every graph row of
                // this option and item pair is deleted; otherwise only the passed keys that belong
                // to the pair are kept. Example: keys {A, B, X} against pair rows {A, B, C}
                // deletes A and B and skips X.
                if (dbTestItem.TestItemType.Equals(SequenceTestItemType.None))
                {
                    ids = await _repositoryManager.SequenceGraphRepository.GetSequenceGraphIdsAsync(sequenceOptionId, sequenceTestItemId);
                }
                else
                {
                    var itemGraphIds = await _repositoryManager.SequenceGraphRepository.GetSequenceGraphIdsAsync(sequenceOptionId, sequenceTestItemId);
                    // Intersect also drops repeated keys, so each key is passed once; if nothing
                    // overlaps, DeleteAsync receives an empty array.
                    ids = ids.Intersect(itemGraphIds).ToArray();
                }

                await _repositoryManager.SequenceGraphRepository.DeleteAsync(ids);

                // The parent task records the editor's profile name even though only graph rows
                // changed.
                dbSequenceTask.Update(user.ProfileName);

                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);
            } 
            catch (System.Exception e)
            {                
                // This entry includes the user name; the bare throw keeps the original exception
                // and stack trace for the caller.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.General, OperationType.Delete, DebugLevel.ERROR, "Удаление ответов тестового задания последовательности", e, userName);
                throw;
            }
        }
        /// <summary>
        ///     Обновить запись в графе ответа последовательности
        /// </summary>
        public async Task<SequenceTaskDto> UpdateGraphRecordAsync(Guid id, Guid sequenceid, int nextTestItemNum, double ball, string message, string userName)
        {            
            try
            {                
                // Only the task key is checked here; an empty graph key simply fails the lookup
                // below with "not found".
                if (sequenceid == Guid.Empty)
                {
                    throw new System.AggregateException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(sequenceid);

                if (dbSequenceTask == null)
                {
                    throw new System.Exception("Запись не найдена");
                }

                // Same root-area and rights guards as in deletion, applied to the task named by
                // sequenceid.
                if (dbSequenceTask.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new System.Exception("Редактирование графа выполнения варианта задания типа «Последовательность» корневой области данных запрещено");
                }

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbSequenceTask.FilialId);

                if (user == null || user.Allowed == false)
                {
                    throw new System.Exception("У вас недостаточно прав для выполнения данной операции");
                }

                var dbSequenceAnswerGraph = await _repositoryManager.SequenceGraphRepository.GetAsync(id);

                if (dbSequenceAnswerGraph == null)
                {
                    throw new System.Exception("Запись не найдена");
                }

                // The graph row's option is resolved to its task and compared with sequenceid, so
                // the rights checked above cover the row being changed.
                var graphTask = await _repositoryManager.SequenceOptionRepository.GetSequenceTaskByOptionIdAsync(dbSequenceAnswerGraph.SequenceOptionId);
                if (graphTask is null || graphTask.Id != dbSequenceTask.Id)
                {
                    throw new System.Exception("Полученная модель имеет некорректный формат");
                }

                // The next step is given by its number and looked up within this task; if the
                // repository returns Guid.Empty, the value is turned into null below and the row
                // ends up with no next test item.
                Guid? newTestItemId = await _repositoryManager.SequenceTestItemRepository.GetIdByNumberAsync(sequenceid, nextTestItemNum);

                if (newTestItemId == Guid.Empty)
                {
                    newTestItemId = null;
                }

                // Next item, score and message are overwritten together and stamped with the
                // editor's profile name.
                dbSequenceAnswerGraph.Update(newTestItemId, ball, message, user.ProfileName);
                await _repositoryManager.SequenceGraphRepository.UpdateAsync(dbSequenceAnswerGraph);

                dbSequenceTask.Update(user.ProfileName);                
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);

                // The result is mapped from the updated task, not from the graph row.
                return ServiceMapper.Mapper.Map<SequenceTaskDto>(dbSequenceTask);
            } 
            catch (System.Exception e)
            {                
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.General, OperationType.Update, DebugLevel.ERROR, "Обновление графа последовательности", e, userName);
                throw;
            }            
        }
        #endregion
        #region Программируемые задачи
        /// <summary>
        /// Получить предикат фильтрации программируемых задач в записях области данных
        /// </summary>
        ///<returns>Предикат фильтрации</returns>
        /// <param name="filialId">Ключ области данных при поиске</param>
        /// <param name="userFilialId">Ключ области данных пользователя</param>
        private Expression<Func<ProgrammableTask, bool>> GetProgrammableTaskViewRightPredicate(Guid? filialId, Guid? userFilialId)
        {
            try
            {
                // Starts from an always-true expression so each branch can only narrow it with
                // And.
                Expression<Func<ProgrammableTask, bool>> predicate = PredicateBuilder.True<ProgrammableTask>();

                // Просмотр по области данных (корень, пользователь, другие)                

                if (filialId != null)
                {
                    // The cast is valid because filialId is known to be non-null in this branch.
                    predicate = predicate.And(m => m.FilialId == (Guid)filialId);                    

                    // Текущая область данных - пользователя (за корнем не отслеживаем)

                    if (userFilialId == null || userFilialId != filialId)
                    {
                        // Viewing another area, or having no area of one's own, hides Internal
                        // tasks. Example: a user of area U searching area U sees every task of U;
                        // searching area V they see only V tasks whose Internal is false.
                        predicate = predicate.And(m => (bool)!m.Internal);                   
                    }
                } 
                else if (userFilialId != null)
                {
                    // With no area requested, the user sees every task of their own area plus the
                    // non-internal tasks of all other areas.
                    predicate = predicate.And(m => m.FilialId == userFilialId || (bool)!m.Internal);
                } 
                else
                {
                    // With neither key known, only non-internal tasks of any area pass.
                    predicate = predicate.And(m => (bool)!m.Internal);
                }

                return predicate;
            }
            catch
            {                
                throw;
            }  
        }
        /// <summary>
        /// Получить предикат сортировки программируемых задач
        /// </summary>
        private Func<IQueryable<ProgrammableTask>, IOrderedQueryable<ProgrammableTask>> GetProgrammableTaskOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<ProgrammableTask>, IOrderedQueryable<ProgrammableTask>>? func = null;

                // Only the exact string "asc" gives ascending order; any other value, null
                // included, gives descending.
                if (search.sord == "asc")
                {
                    // "optionCount" and "totalItemCount" both sort by option count. An unknown or
                    // null column falls to the default, newest DateOfChange first, whichever
                    // direction was asked for.
                    func = search.sidx switch
                    {
                        "num" => x => x.OrderBy(m => m.Num),
                        "name" => x => x.OrderBy(m => m.Name),                        
                        "filialName" => x => x.OrderBy(m => m.Filial.Name),
                        "internal" => x => x.OrderBy(m => m.Internal),
                        "moduleCount" => x => x.OrderBy(m => m.Modules.Count),
                        "optionCount" or "totalItemCount" => x => x.OrderBy(m => m.Options.Count),
                        "userHasChanged" => x => x.OrderBy(m => m.UserHasChanged),
                        _ => x => x.OrderByDescending(m => m.DateOfChange),
                    };
                } 
                else
                {
                    // Mirrors the ascending table column for column, so a new sortable column has
                    // to be added to both.
                    func = search.sidx switch
                    {
                        "num" => x => x.OrderByDescending(m => m.Num),
                        "name" => x => x.OrderByDescending(m => m.Name),
                        "filialName" => x => x.OrderByDescending(m => m.Filial.Name),
                        "internal" => x => x.OrderByDescending(m => m.Internal),
                        "moduleCount" => x => x.OrderByDescending(m => m.Modules.Count),
                        "optionCount" or "totalItemCount" => x => x.OrderByDescending(m => m.Options.Count),
                        "userHasChanged" => x => x.OrderByDescending(m => m.UserHasChanged),
                        _ => x => x.OrderByDescending(m => m.DateOfChange),
                    };
                }

                return func;
            }
            catch
            {                
                throw;
            }         
        }
        /// <summary>
        /// Получить предикат фильтрации программируемых задач
        /// </summary>
        private Expression<Func<ProgrammableTask, bool>> GetProgrammableTaskSearchPredicate(SearchTableDto search, Guid? userFilialId)
        {
            try
            {
                // The view-right filter is the base; search terms and the date interval can only
                // narrow it further.
                Expression<Func<ProgrammableTask, bool>> predicate = GetProgrammableTaskViewRightPredicate(search.filialid, userFilialId);

                // Поиск по наименованию и/или номеру                

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // The text is lowercased and trimmed in place on the DTO, so the caller's
                    // object changes and the expressions below read the normalized value.
                    search.search_data = search.search_data.ToLower().Trim();
                    var searchParameter = search.search_param;

                    switch (searchParameter)
                    {
                        // Mode 0 matches the text against the name or against the number as text;
                        // for example "12" matches numbers 12, 120 and 312.
                        case 0:
                            predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data) ||
                                                     (m.Num != null && m.Num.ToString()!.Contains(search.search_data)));
                            break;
                        case 1:
                            // Mode 1 wants an exact number; text that does not parse, such as
                            // "12a", adds no condition, leaving only the rights and date filters.
                            bool numSuccess = int.TryParse(search.search_data, out int num);

                            if (!numSuccess) break;

                            predicate = predicate.And(m => m.Num != null && m.Num == num);
                            break;
                        case 2:
                            // Mode 2 matches names only, case-insensitively.
                            predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
                            break;
                        case 3:
                            // Mode 3 searches the name of the last editor; any other mode value
                            // adds no condition.
                            predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;                       
                    }
                }

                // Интервал - Дата изменения

                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicate;
            }
            catch
            {                
                throw;
            }  
        }
        /// <summary>
        /// Получить записи таблицы программируемых задач
        /// </summary>
        public async Task<DataTableResponseDto<ProgrammableTaskTableDto>> GetProgrammableTasksAsync(SearchTableDto search, string userName)
        {            
            try
            {
                // The user's area may be null, which the view predicate treats as a user with no
                // area of their own.
                Guid? userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                var predicate = GetProgrammableTaskSearchPredicate(search, userFilialId);
                var orderBy = GetProgrammableTaskOrderPredicate(search);

                // The count uses the same predicate as the page query, so the page total matches
                // the filtered rows.
                var totalRecords = await _repositoryManager.ProgrammableTaskRepository.CountAsync(predicate);

                int totalPages = 0;

                if (totalRecords != 0)
                {
                    // Example: 45 records at 20 rows per page gives ceiling(2.25) = 3 pages; zero
                    // records leave totalPages at 0.
                    totalPages = (int)System.Math.Ceiling((double)totalRecords / search.rows);
                }

                // Pages are 1-based: page 3 with 20 rows skips 40 records and takes the next 20.
                var qmProgrammableTaskTables = await _repositoryManager.ProgrammableTaskRepository.GetProgrammableTasksAsync(predicate,
                                                                                                                            orderBy,
                                                                                                                            (search.page - 1) * search.rows,
                                                                                                                            search.rows);
                return new DataTableResponseDto<ProgrammableTaskTableDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<ProgrammableTaskTableDto>>(qmProgrammableTaskTables));
            } 
            catch (System.Exception e)
            {                
                // Unlike the graph methods, this log entry is written without the user name.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.General, OperationType.Read, DebugLevel.ERROR, "Получение списка программируемых задач", e);
                throw;
            }
        }
        /// <summary>
        ///     Получить записи автозавершения по вводимым данным для таблицы программируемых задач
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetProgrammableTaskAutocompleteRecordsAsync(SearchTableDto search, string userName)
        {
            try
            {                
                // Blank or whitespace-only input leaves the term empty; an empty term matches any
                // value under Contains, so suggestions are then limited only by rights and dates.
                string term = "";                
                
                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }                                

                // By default suggestions are names ordered by name; modes 1 and 3 switch the
                // returned column and the order together so they stay consistent.
                Expression<Func<ProgrammableTask, string>> selector = x => x.Name;
                Guid? userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
                Expression<Func<ProgrammableTask, bool>> predicate = GetProgrammableTaskViewRightPredicate(search.filialid, userFilialId);

                Func<IQueryable<ProgrammableTask>, IOrderedQueryable<ProgrammableTask>> orderBy = x => x.OrderBy(m => m.Name);

                // Unlike the table search, mode 1 here matches the number as a substring, so "12"
                // suggests 12, 120 and 312.
                switch (search.search_param)
                {
                    case 0:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term) || 
                                                      (m.Num != null && m.Num.ToString()!.Contains(term)));
                        break;
                    case 1:
                        selector = x => x.Num.ToString()!;
                        orderBy = x => x.OrderBy(m => m.Num);
                        predicate = predicate.And(m => m.Num != null && m.Num.ToString()!.Contains(term));
                        break;
                    case 2:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                        break;
                    case 3:
                        selector = x => x.UserHasChanged;
                        orderBy = x => x.OrderBy(m => m.UserHasChanged);
                        // Rows with no editor name are excluded before lowercasing, so the
                        // selector below only yields non-empty names in this mode.
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;                                        
                }

                // The same date interval as the table search applies, so suggestions match what
                // the table would show.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // The filter, order and chosen column are passed together with 15 as the last
                // argument.
                var autocomplete = await _repositoryManager.ProgrammableTaskRepository.GetUniqueElementsAsync(predicate,
                                                                                                              orderBy,
                                                                                                              selector,
                                                                                                              15);

                return new EntityResponseDto<IReadOnlyList<string>>(autocomplete);
            } 
            catch (System.Exception e)
            {                
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.General, OperationType.Read, DebugLevel.ERROR, "Получение записей автозавершения при поиске программируемых задач", e);
                throw;
            }
        }
        /// <summary>
        ///     Получить программируемую задачу по ключу (без алгоритма и модуля)
        /// </summary>
        public async Task<EntityResponseDto<ProgrammableTaskDto>> GetProgrammableTaskAsync(Guid id)
        {            
            try
            {                
                var qmProgrammableTask = await _repositoryManager.ProgrammableTaskRepository.GetProgrammableTaskAsync(id);
                // A missing record is turned into an exception, so callers never get a response
                // with a null entity; the key appears in the log message.
                if (qmProgrammableTask == null)
                {
                    throw new System.Exception("Запись не найдена");
                }
                return new EntityResponseDto<ProgrammableTaskDto>(ServiceMapper.Mapper.Map<ProgrammableTaskDto>(qmProgrammableTask));
            } 
            catch (System.Exception e)
            {               
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.General, OperationType.Read, DebugLevel.ERROR, $"Получение задания типа «Расчёт» {id}", e);
                throw;
            }
        }
        /// <summary>
        ///     Получить программируемую задачу по ключу (с алгоритмом и модулем)
        /// </summary>
        public async Task<EntityResponseDto<ProgrammableTaskDto>> GetProgrammableTaskWithAlgorithmAsync(Guid id)
        {            
            try
            {                
                // Same flow as the method above but through the extended query; both write the
                // same log message, differing only in the key.
                var qmProgrammableTaskExtended = await _repositoryManager.ProgrammableTaskRepository.GetProgrammableTaskExtendedAsync(id);
                if (qmProgrammableTaskExtended == null)
                {
                    throw new System.Exception("Запись не найдена");
                }
                return new EntityResponseDto<ProgrammableTaskDto>(ServiceMapper.Mapper.Map<ProgrammableTaskDto>(qmProgrammableTaskExtended));
            } 
            catch (System.Exception e)
            {               
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.General, OperationType.Read, DebugLevel.ERROR, $"Получение задания типа «Расчёт» {id}", e);
                throw;
            }
        }
        #endregion
    }
}
