/*
 * Serves the designer's work with the scenario graph of a training-type task option. It covers a
 * paged, sorted listing of graph elements, export of the graph to a report file, adding, editing
 * and deleting graph actions, replacing the option's initial schema state, the next action number,
 * and the module list. Each method that writes follows the same guard order: resolve the record's
 * data area, refuse the root area, ask the user repository whether the user may edit that area,
 * and only then write. Listing and export pair the search predicate with the sort delegate built
 * here. Every public method writes a failure to the system log and rethrows the original
 * exception.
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
        /// Определение предиката для сортировки элементов графа
        /// </summary>
        private Func<IQueryable<TrainingGraph>, IOrderedQueryable<TrainingGraph>>? GetSchemaElementInGraphOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<TrainingGraph>, IOrderedQueryable<TrainingGraph>>? TrainingGraphOrderByPredicate = null;
                // Only an exact, case-sensitive "asc" gives ascending order; any other sord value,
                // null included, goes to the descending branch.
                if (search.sord == "asc")
                {
                    // Maps grid column keys to entity properties. "actionName" and any unknown or
                    // null key both sort by Name, so an unrecognised column still yields a sorted
                    // query.
                    switch (search.sidx)
                    {
                        case "num":
                            TrainingGraphOrderByPredicate = model => model.OrderBy(m => m.Num); break;
                        case "parentNum":
                            TrainingGraphOrderByPredicate = model => model.OrderBy(m => m.ParentNum); break;
                        case "penalty":
                            TrainingGraphOrderByPredicate = model => model.OrderBy(m => m.Penalty); break;
                        case "comment":
                            TrainingGraphOrderByPredicate = model => model.OrderBy(m => m.Comment); break;
                        case "elementName":
                            // "elementName" sorts through the related TrainingSchema's Name, not a
                            // column of the graph row itself.
                            TrainingGraphOrderByPredicate = model => model.OrderBy(m => m.TrainingSchema.Name); break;
                        case "actionName":
                            TrainingGraphOrderByPredicate = model => model.OrderBy(m => m.Name); break;
                        case "userHasChanged":
                            TrainingGraphOrderByPredicate = model => model.OrderBy(m => m.UserHasChanged); break;
                        default:
                            TrainingGraphOrderByPredicate = model => model.OrderBy(m => m.Name); break;
                    }
                }
                else
                {
                    switch (search.sidx)
                    {
                        case "num":
                            TrainingGraphOrderByPredicate = model => model.OrderByDescending(m => m.Num); break;
                        case "parentNum":
                            TrainingGraphOrderByPredicate = model => model.OrderByDescending(m => m.ParentNum); break;
                        case "penalty":
                            TrainingGraphOrderByPredicate = model => model.OrderByDescending(m => m.Penalty); break;
                        case "comment":
                            TrainingGraphOrderByPredicate = model => model.OrderByDescending(m => m.Comment); break;
                        case "elementName":
                            TrainingGraphOrderByPredicate = model => model.OrderByDescending(m => m.TrainingSchema.Name); break;
                        case "actionName":
                            TrainingGraphOrderByPredicate = model => model.OrderByDescending(m => m.Name); break;
                        case "userHasChanged":
                            TrainingGraphOrderByPredicate = model => model.OrderByDescending(m => m.UserHasChanged); break;
                        default:
                            TrainingGraphOrderByPredicate = model => model.OrderByDescending(m => m.Name); break;
                    }
                }

                // Every switch path assigns a delegate, so despite the nullable return type the
                // result is never null.
                return TrainingGraphOrderByPredicate;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получение записей
        /// </summary>
        public async Task<DataTableResponseDto<TrainingGraphDto>> GetSchemaElementInGraphRecordsAsync(SearchTableDto search, Guid trainingOptionId)
        {
            try
            {
                // Predicate and order come from the same search DTO, so the count and the page
                // query below work on the same filtered set.
                var predicate = GetSchemaElementInGraphSeachPredicate(search, trainingOptionId);
                var orderPredicate = GetSchemaElementInGraphOrderPredicate(search);

                // Counts with the filter alone, before any paging, so totalRecords is the full
                // match count that drives the pager.
                var totalRecords = await _repositoryManager.TrainingGraphRepository.CountAsync(predicate);

                // Rounds up so a partial last page counts. For example, 45 records with 20 rows
                // gives 2.25, which becomes 3 pages; zero records short-circuits to 0 pages.
                var totalPages = totalRecords == 0 ? 0 :
                    (int)Math.Ceiling((double)totalRecords / (double)search.rows);

                // Skip is computed from a 1-based page number: page 3 with 20 rows skips 40
                // records and takes the next 20.
                var result = await _repositoryManager.TrainingGraphRepository.GetSchemaElementInGraphRecordsAsync(predicate,
                    orderPredicate, (search.page - 1) * search.rows, search.rows);

                // Returns the page count, the requested page echoed back, the total count and the
                // mapped rows of the current page.
                return new DataTableResponseDto<TrainingGraphDto>(totalPages,
                    search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<TrainingGraphDto>>(result));
            }
            catch (Exception ex)
            {
                // Logged as a read failure of the configuring subsystem with no user name, then
                // rethrown unchanged.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Сonfiguring, OperationType.Read,
                    DebugLevel.ERROR, "Получение элементов графа сценария тренировки", ex);
                throw;
            }
        }

        /// <summary>
        ///  Удаление элементов из графа
        /// </summary>
        public async Task DeleteElementsFromGraphAsync(Guid[] ids, string userName)
        {
            try
            {
                // An empty key array is rejected before any lookup; like every other failure here,
                // it is logged by the catch below.
                if (ids.Length == 0) throw new ArgumentException("Полученный список ключей пуст");

                // Each distinct key is checked once, and the data area is resolved per element, so
                // a request fails if even one element is unresolved, in the root area, or outside
                // the user's edit rights.
                foreach (var id in ids.Distinct())
                {
                    var filialId = await _repositoryManager.TrainingGraphRepository.GetFilialIdAsync(id);
                    // A null result and an empty Guid are both treated as "area unknown".
                    if (filialId == null || filialId == Guid.Empty)
                        throw new Exception("Не удалось определить принадлежность элементов схемы тренировки к области данных");

                    if (filialId == ReferenceKeys.DataArea.Root)
                        throw new Exception("Удаление элементов из графа выполнения варианта задания типа «Тренировка» корневой области данных запрещено");

                    var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
                    if (user == null || !user.Allowed) throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Reached only after every key has passed its checks. Any throw in the loop exits
                // before this call, so no element of the request is deleted.
                await _repositoryManager.TrainingGraphRepository.DeleteAsync(ids);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Сonfiguring, OperationType.Delete,
                    DebugLevel.ERROR, "Удаление элементов из графа выполнения варианта", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Обновление параметров элемента графа
        /// </summary>
        public async Task UpdateGraphElementParamAsync(Guid id, string value, string param, string currentUserLogin)
        {
            try
            {
                // The element must exist before its data area can be found.
                var dbGraphElem = await _repositoryManager.TrainingGraphRepository.GetAsync(id);
                if (dbGraphElem == null)
                    throw new Exception("Запись не найдена");

                // Here the data area comes from the training option that owns the element, not
                // from the graph repository as in deletion.
                var filialId = await _repositoryManager.TrainingOptionRepository.GetFilialIdAsync(dbGraphElem.TrainingOptionId);
                if (filialId == null || filialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта тренировки к области данных");

                if (filialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Редактирование элементов графа выполнения варианта задания типа «Тренировка» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, filialId);
                if (user == null || !user.Allowed) throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // param selects a single field. The checks are separate ifs on distinct strings,
                // so at most one matches; an unrecognised param changes no field but still stamps
                // and saves the record.
                if (param == "comment")
                    dbGraphElem.Comment = value;
                if (param == "num")
                {
                    // Rejects non-numeric and negative input, so "-1" and "abc" both fail while
                    // "0" is accepted.
                    if (!int.TryParse(value, out int num) || num < 0)
                        throw new Exception("Введен некорректный номер действия");
                    dbGraphElem.Num = num;
                }
                if (param == "parnum")
                {
                    if (!int.TryParse(value, out int parnum) || parnum < 0)
                        throw new Exception("Введен некорректный номер предыдущего действия");
                    dbGraphElem.ParentNum = parnum;
                }
                if (param == "penalty")
                {
                    // double.TryParse without an explicit culture uses the current culture, so
                    // whether "1.5" or "1,5" parses depends on the server's culture settings.
                    if (!double.TryParse(value, out double penalty) || penalty < 0)
                        throw new Exception("Введен некорректный штраф");
                    dbGraphElem.Penalty = penalty;
                }

                // The element is stamped with the user's profile name, not the login passed in.
                dbGraphElem.Update(user.ProfileName);
                await _repositoryManager.TrainingGraphRepository.UpdateAsync(dbGraphElem);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Сonfiguring, OperationType.Update,
                    DebugLevel.ERROR, $"Обновление параметров графа выполнения варианта задания типа «Тренировка» {id}", ex, currentUserLogin);
                throw;
            }
        }

        /// <summary>
        /// Builds a downloadable report of the option's graph elements for the given training, in
        /// the requested format and template.
        /// </summary>
        public async Task<FileDto> GetTrainingGraphReportAsync(Guid trainingId, Guid trainingOptionId, string format, string template)
        {
            try
            {
                // Only sidx is set, so the export is ordered by action number; sord, page and rows
                // keep their DTO defaults, and those defaults also fix the sort direction and
                // paging window used below.
                var search = new SearchTableDto() { sidx = "num" };
                var predicate = GetSchemaElementInGraphSeachPredicate(search, trainingOptionId);
                var orderPredicate = GetSchemaElementInGraphOrderPredicate(search);

                var result = await _repositoryManager.TrainingGraphRepository.GetSchemaElementInGraphRecordsAsync(predicate,
                    orderPredicate, (search.page - 1) * search.rows, search.rows);

                // The training's name is fetched separately and passed to the report builder along
                // with the graph rows.
                var training = await _repositoryManager.TrainingRepository.GetNameAsync(trainingId);

                var report = _reportGenerator.BuildTrainingGraphReport(ServiceMapper.Mapper.Map<IReadOnlyList<TrainingGraphDto>>(result), training, format, template);
                // The file gets a fixed title, the requested format and the generated report
                // content.
                return new FileDto("Граф сценария варианта задания типа «Тренировка»", format, report);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Сonfiguring, OperationType.Read,
                    DebugLevel.ERROR, "Экспорт графа сценария варианта задания типа «Тренировка»", ex);
                throw;
            }
        }

        /// <summary>
        /// Обновление начального состояния схемы для варианта задания типа «Тренировка»
        /// </summary>
        public async Task UpdateTrainingSchemaStateAsync(Guid trainingid, Guid trainingOptionId, List<TrainingSchemaStateDto> schemaData, string userName)
        {
            try
            {
                // Unlike the graph methods, the data area here is taken directly from the training
                // record.
                var dbTraining = await _repositoryManager.TrainingRepository.GetAsync(trainingid);
                if (dbTraining == null)
                    throw new Exception("Запись не найдена");

                // Root-area trainings cannot have their initial schema state changed.
                if (dbTraining.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Редактирование начального состояния схемы для варианта задания типа «Тренировка» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbTraining.FilialId);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The new state set starts empty. With null or empty schemaData it stays empty, so
                // after the delete below the option is left with no stored states.
                List<TrainingSchemaState> states = new();
                if (schemaData != null && schemaData.Any())
                {
                    // Schema elements of the training are loaded once, and each submitted item is
                    // matched by id. Items whose TrainingSchemaId is not among them are skipped
                    // silently.
                    var elements = await _repositoryManager.TrainingSchemaRepository.GetSchemaElementsByTrainingIdAsync(trainingid);
                    foreach (var it in schemaData)
                    {
                        var element = elements.FirstOrDefault(m => m.Id == it.TrainingSchemaId);
                        if (element != null)
                        {
                            // These three element types are groups and are handled apart from
                            // ordinary elements.
                            if (element.ElementType == SchemaElementType.Group ||
                                element.ElementType == SchemaElementType.Group4 ||
                                element.ElementType == SchemaElementType.Group5)
                            {
                                // A group is recorded only if at least one loaded element names it
                                // as parent. The short constructor is used, so no flag values are
                                // stored for groups.
                                if (elements.FirstOrDefault(m => m.ParentId == element.Id) != null)
                                    states.Add(new TrainingSchemaState(it.TrainingSchemaId, trainingOptionId, user.ProfileName));
                            }
                            else if (element.Install != it.Install || element.Onoff != it.Onoff || element.Opertok != it.Opertok ||
                                element.Poster != it.Poster || element.State != it.State)
                            {
                                // An ordinary element is stored only when at least one of the five
                                // values differs from the element's own. For example, if only
                                // Onoff differs, one state row is stored carrying all five
                                // submitted values.
                                states.Add(new TrainingSchemaState(it.TrainingSchemaId, trainingOptionId,
                                   it.Install, it.Onoff, it.Opertok, it.Poster, it.State, user.ProfileName));
                            }
                        }
                    }
                }

                // The option's existing states are deleted before the new set is added, so the
                // call replaces the whole set. Adding first would let the delete remove the new
                // rows.
                await _repositoryManager.TrainingSchemaStateRepository.DeleteStatesByOptionIdAsync(trainingOptionId);
                await _repositoryManager.TrainingSchemaStateRepository.AddAsync(states);

                // The training is stamped as modified by the user's profile name and saved after
                // the states are replaced.
                dbTraining.Update(user.ProfileName);
                await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Сonfiguring, OperationType.Update,
                    DebugLevel.ERROR, $"Обновление начального состояния схемы для варианта задания типа «Тренировка» {trainingid}", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Добавление операции в граф выполнения варианта задания типа «Тренировка»
        /// </summary>
        public async Task AddActionInGraphAsync(TrainingGraphDto graph, string userName)
        {
            try
            {
                // ActionName, Num, ParentNum and Penalty are required, along with both non-empty
                // keys; Comment is optional and passed through as given.
                if (graph == null || graph.TrainingOptionId == Guid.Empty || graph.TrainingSchemaId == Guid.Empty
                    || String.IsNullOrEmpty(graph.ActionName) || graph.Num == null || graph.ParentNum == null || graph.Penalty == null)
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

                // The data area is resolved from the training option the new action will belong
                // to.
                var filialId = await _repositoryManager.TrainingOptionRepository.GetFilialIdAsync(graph.TrainingOptionId);
                if (filialId == null || filialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта к области данных");

                if (filialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Добавление новой операции в граф выполнения варианта задания типа «Тренировка» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
                if (user == null || !user.Allowed) throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Num, ParentNum and Penalty were null-checked above, so they reach the entity
                // constructor with values.
                await _repositoryManager.TrainingGraphRepository
                    .AddAsync(new TrainingGraph(graph.TrainingSchemaId, graph.TrainingOptionId, graph.ActionName,
                        graph.Num, graph.ParentNum, graph.Penalty, graph.Comment, user.ProfileName));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Сonfiguring, OperationType.Update,
                    DebugLevel.ERROR, "Добавление новой операции в граф выполнения варианта задания типа «Тренировка»", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Получение следующего номера операции в сценарии
        /// </summary>
        public async Task<SimpleResponseDto<int>> GetNextActionNumberAsync(Guid trainingOptionId)
        {
            try
            {
                // The repository computes the number; this method only wraps it in a response DTO.
                var value = await _repositoryManager.TrainingGraphRepository.GetNextActionNumberAsync(trainingOptionId);
                return new SimpleResponseDto<int>(value);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Сonfiguring, OperationType.Read,
                    DebugLevel.ERROR, $"Получение следующего номера операции в сценарии {trainingOptionId}", ex);
                throw;
            }
        }

        /// <summary>
        /// Получение списка учебных модулей
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetModulesAsync(Guid? filialId, string userName, string term = "")
        {
            try
            {
                // The user's own data area may be null; it is passed on unchanged and affects
                // which modules are visible.
                var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
                var predicate = GetModuleViewRightPredicate(filialId, userFilialId);
                // The term narrows the names returned; by default it is an empty string.
                var result = await _repositoryManager.ModuleRepository.GetKeyNamesAsync(predicate, term);
                return new EntityResponseDto<IReadOnlyList<TextDto>>(ServiceMapper.Mapper.Map<List<TextDto>>(result));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Сonfiguring, OperationType.Read,
                    DebugLevel.ERROR, $"Получение списка учебных модулей", ex);
                throw;
            }
        }

        /// <summary>
        /// Предикат для проверки прав доступа на чтение/выбор объекта обучения 
        /// </summary>
        private Expression<Func<Module, bool>> GetModuleViewRightPredicate(Guid? filialId, Guid? userFilialId)
        {
            try
            {
                // Starts from PredicateBuilder.True and narrows it by case. With a filial given,
                // only that area's modules are returned, and internal ones only if it is the
                // user's own area. With no filial but a known user area, all modules of the user's
                // area plus non-internal modules of any area are returned. With neither, only
                // non-internal modules are returned.
                Expression<Func<Module, bool>> expression = PredicateBuilder.True<Module>();
                if (filialId != null)
                {
                    expression = expression.And(m => m.FilialId == filialId.Value);
                    // A user from another area, or with no area, never sees that area's internal
                    // modules. For example, user area A asking for area B gets only B's
                    // non-internal modules.
                    if (userFilialId == null || userFilialId.Value != filialId.Value)
                        expression = expression.And(m => !m.Internal);
                }
                else if (userFilialId != null)
                    expression = expression.And(m => m.FilialId == userFilialId.Value || !m.Internal);
                else
                    expression = expression.And(m => !m.Internal);

                // The expression is returned unevaluated, so the repository can translate it into
                // its query.
                return expression;
            }
            catch
            {
                throw;
            }
        }
    }
}
