/*
 * Handles copying a programmable variable and the training operations: paged listing,
 * autocomplete, single fetch, bulk delete and creation. Read paths start from a visibility
 * predicate built from the requested data area and the user's own area. They then add text and
 * date filters, and for listing and autocomplete an ordering, before passing them to
 * TrainingRepository. Write paths validate input, refuse the root data area and check edit rights
 * through UserRepository before writing. Every public method writes a failure to
 * SystemLogRepository and then rethrows with `throw;`, so callers still receive the original
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services
{
    /// <summary>
    /// Сервис конфигуратора.
    /// </summary>
    internal sealed partial class DesignerService : IDesignerService
    {
        #region Методы

        #region ProgrammableVariables

        #region Копирование

        /// <summary>
        /// Adds a new variable built from the DTO's name, value, description and table flag to the
        /// option named by ProgrammableOptionId. Nothing is read from an existing variable. The
        /// option and its parent task are then stamped as changed, and the parent task is returned
        /// as a DTO.
        /// </summary>
        public async Task<ProgrammableTaskDto> CopyProgrammableVariableAsync(ProgrammableVariableDto variable, string currentUserLogin)
        {
            try
            {
                // Мы здесь работает всегда с полным объектом, т.к.:
                // - сложно представить, что машина создавала бы объекты частично, нам важна консистентность

                if (variable == null || variable.ProgrammableOptionId == Guid.Empty || string.IsNullOrEmpty(variable.Name) || string.IsNullOrEmpty(variable.Value))
                {
                    // Description and ShowInTable are not validated here; only the option id, name
                    // and value are required.
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                // Проверяем на существование сущности
                var dbProgrammableOption = _repositoryManager.ProgrammableOptionRepository.Get(variable.ProgrammableOptionId);
                if (dbProgrammableOption == null)
                {
                    throw new Exception("Запись не найдена");
                }

                // Получаем элемент
                var dbProgrammableTask = await _repositoryManager.ProgrammableTaskRepository.GetAsync(dbProgrammableOption.ProgrammableTaskId);
                if (dbProgrammableTask == null)
                {
                    throw new Exception("Запись не найдена");
                }

                // Проверяем на наличие данных в корневой области
                if (dbProgrammableTask.FilialId.HasValue && dbProgrammableTask.FilialId.Value == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание копии переменной варианта задания типа «Расчёт» корневой области данных запрещено");
                }

                // Проверяем мы на доступ к данным области
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, dbProgrammableTask.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Создаём переменную
                await _repositoryManager.ProgrammableVariableRepository.AddAsync(new ProgrammableVariable(variable.Name, variable.Value, variable.Description, variable.ShowInTable, variable.ProgrammableOptionId, user.ProfileName));

                // Помечаем вариант задания как изменённый и сохраняем его
                dbProgrammableOption.Update(user.ProfileName);
                await _repositoryManager.ProgrammableOptionRepository.UpdateAsync(dbProgrammableOption);

                // Помечаем задание как изменённое и сохраняем его
                dbProgrammableTask.Update(user.ProfileName);
                await _repositoryManager.ProgrammableTaskRepository.UpdateAsync(dbProgrammableTask);

                return ServiceMapper.Mapper.Map<ProgrammableTaskDto>(dbProgrammableTask);
            }
            catch (Exception ex)
            {
                // The log entry carries currentUserLogin so a failed copy can be traced to the
                // caller.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Copy, DebugLevel.ERROR, "Создание копии переменной варианта задания типа «Расчёт»", ex, currentUserLogin);
                throw;
            }
        }

        #endregion

        #endregion

        #region Trainings

        #region Общее

        /// <summary>
        /// Builds the visibility filter shared by search and autocomplete. Example with area A
        /// requested and user in A: FilialId == A. Same request with the user in B or with no area:
        /// FilialId == A and not Internal. With no area requested and the user in B: FilialId == B
        /// or not Internal. With neither set: not Internal only.
        /// </summary>
        private Expression<Func<Training, bool>> GetTrainingViewRightPredicate(Guid? filialId, Guid? userFilialId)
        {
            try
            {
                // Each And call below is applied to this seed, so every branch only adds
                // conditions to it.
                Expression<Func<Training, bool>> result = PredicateBuilder.True<Training>();

                // Если задана конкретная область
                if (filialId.HasValue)
                {
                    // + должен показываться элемент, имеющий эту область

                    result = result.And(m => m.FilialId == filialId.Value);

                    // и область пользователя другая, то фильтруем ещё и элементы, имеющие видимость внутри области данных
                    if (!userFilialId.HasValue || userFilialId.Value != filialId.Value)
                    {
                        result = result.And(m => !m.Internal);
                    }
                }
                else
                {
                    // + если область пользователя задана, то должны показываться элементы, имеющие эту область, либо те, у которых заданы признак доступности во всех областях данных и пустая область
                    // (корневую область проверять не нужно, т.к. поле внутри не может быть одновременно true или false и в области данных и в корневой области, а в корневой заполнение внутри не учитывается при механизме вычисления)
                    if (userFilialId.HasValue)
                    {
                        result = result.And(m => m.FilialId == userFilialId.Value || !m.Internal);
                    }
                    else // иначе только те, у которых пустая область и признак доступности во всех областях данных корневой области
                    {
                        result = result.And(m => !m.Internal);
                    }
                }

                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Only the exact string "asc" gives ascending order; null, "ASC" or any other value falls
        /// to the descending branch. A null search throws before any switch is reached.
        /// </summary>
        private Func<IQueryable<Training>, IOrderedQueryable<Training>> GetTrainingOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<Training>, IOrderedQueryable<Training>> orderBy = null;

                if (search.sord == "asc")
                {
                    // A null or unknown sidx hits the default case and sorts by DateOfChange.
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = query => query.OrderBy(m => m.Num);
                            break;
                        case "name":
                            orderBy = query => query.OrderBy(m => m.Name);
                            break;
                        case "filialName":
                            orderBy = query => query.OrderBy(m => m.Filial.Name);
                            break;
                        case "internal":
                            orderBy = query => query.OrderBy(m => m.Internal);
                            break;
                        case "moduleCount":
                            // Collection counts are part of the ordering lambda, so they are
                            // evaluated by the query provider as part of the query.
                            orderBy = query => query.OrderBy(m => m.Modules.Count);
                            break;
                        case "optionCount":
                        case "totalItemCount":
                            // optionCount and totalItemCount both sort by the number of the
                            // training's options.
                            orderBy = query => query.OrderBy(m => m.Options.Count);
                            break;
                        case "itemMenuCount":
                            // itemMenuCount counts only schemas whose ElementType is Scheme, not
                            // every schema of the training.
                            orderBy = query => query.OrderBy(m => m.Schemas.Count(x => x.ElementType == SchemaElementType.Scheme));
                            break;
                        case "userHasChanged":
                            orderBy = query => query.OrderBy(m => m.UserHasChanged);
                            break;
                        default:
                            orderBy = query => query.OrderBy(m => m.DateOfChange);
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
                            orderBy = query => query.OrderByDescending(m => m.Num);
                            break;
                        case "name":
                            orderBy = query => query.OrderByDescending(m => m.Name);
                            break;
                        case "filialName":
                            orderBy = query => query.OrderByDescending(m => m.Filial.Name);
                            break;
                        case "internal":
                            orderBy = query => query.OrderByDescending(m => m.Internal);
                            break;
                        case "moduleCount":
                            orderBy = query => query.OrderByDescending(m => m.Modules.Count);
                            break;
                        case "optionCount":
                        case "totalItemCount":
                            orderBy = query => query.OrderByDescending(m => m.Options.Count);
                            break;
                        case "itemMenuCount":
                            orderBy = query => query.OrderByDescending(m => m.Schemas.Count(x => x.ElementType == SchemaElementType.Scheme));
                            break;
                        case "userHasChanged":
                            orderBy = query => query.OrderByDescending(m => m.UserHasChanged);
                            break;
                        default:
                            orderBy = query => query.OrderByDescending(m => m.DateOfChange);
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
        /// Combines the visibility predicate with the text filter chosen by search_param and the
        /// DateOfChange range.
        /// </summary>
        private Expression<Func<Training, bool>> GetTrainingSearchPredicate(SearchTableDto search, Guid? userFilialId)
        {
            try
            {
                var predicate = GetTrainingViewRightPredicate(search.filialid, userFilialId);

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // Writes the lowered, trimmed text back into the caller's SearchTableDto, so
                    // the caller sees the normalised value after the call.
                    search.search_data = search.search_data.ToLower().Trim();

                    // A search_param outside 0 to 3 adds no text filter, leaving only visibility
                    // and dates.
                    switch (search.search_param)
                    {
                        case 0: // Все поля
                            // The number is matched as text, so searching "12" also matches Num
                            // 112 or 512. The name is matched as a case-insensitive substring.
                            predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data) || (m.Num != null && m.Num.ToString().Contains(search.search_data)));
                            break;
                        case 1: // Номер
                            var num = 0;
                            // Number search is an exact match. Text that does not parse as an int
                            // adds no filter at all, so every visible training is returned.
                            if (int.TryParse(search.search_data, out num))
                            {
                                predicate = predicate.And(m => m.Num != null && m.Num == num);
                            }
                            break;
                        case 2: // Наименование
                            predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
                            break;
                        case 3: // Имя пользователя
                            predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                    }
                }

                // The date range is applied whether or not any search text was given.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicate;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Получение (контейнер)

        /// <summary>
        /// The count and the page query use the same predicate, so totalRecords and the returned
        /// rows stay consistent. Example: 45 records with rows 20 gives Ceiling(2.25) = 3 pages,
        /// and page 2 skips (2 - 1) * 20 = 20 records.
        /// </summary>
        public async Task<DataTableResponseDto<TrainingTableDto>> GetTrainingsAsync(SearchTableDto search, string userName)
        {
            try
            {
                // Получаем идентификатор области пользователя
                var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                // Формируем условия получения
                var predicate = GetTrainingSearchPredicate(search, userFilialId);
                var orderBy = GetTrainingOrderPredicate(search);

                // Получаем данные
                var totalRecords = await _repositoryManager.TrainingRepository.CountAsync(predicate);
                // With no matching records the page count is 0 rather than 1.
                var totalPages = totalRecords > 0
                    ? (int)Math.Ceiling(totalRecords / (double)search.rows)
                    : 0;

                // page is taken as 1-based; page 1 skips nothing.
                var trainings = await _repositoryManager.TrainingRepository.GetTrainingsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

                // Возвращаем результат
                return new DataTableResponseDto<TrainingTableDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<TrainingTableDto>>(trainings));
            }
            catch (Exception ex)
            {
                // The user argument is null here, so read failures are logged without a user name.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR, "Получение списка тренировок", ex, null);
                throw;
            }
        }

        #endregion

        #region Получение

        /// <summary>
        /// Returns up to 15 distinct values of one column for a search box. The column, order and
        /// filter all switch together on search_param. Unlike the table search, it works on a local
        /// copy of the term and leaves search.search_data unchanged.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetTrainingAutocompleteRecordsAsync(SearchTableDto search, string userName)
        {
            try
            {
                // A blank search leaves term empty, and Contains on an empty string matches every
                // row, so the box then lists the first 15 values of the column.
                string term = "";

                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                // Names are returned by default. Cases 1 and 3 replace the selector and order, so
                // the suggestions are numbers or user names.
                Expression<Func<Training, string>> selector = x => x.Name;
                Guid? userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
                var predicate = GetTrainingViewRightPredicate(search.filialid, userFilialId);
                var orderBy = new Func<IQueryable<Training>, IOrderedQueryable<Training>>(x => x.OrderBy(m => m.Name));

                switch (search.search_param)
                {
                    case 0: // Все поля
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term) || (m.Num != null && m.Num.ToString().Contains(term)));
                        break;
                    case 1: // Номер
                        // Number suggestions are the numbers as text, ordered by numeric Num. The
                        // filter is a substring match on that text, not the exact parse used by
                        // the table search.
                        selector = x => x.Num.ToString();
                        orderBy = x => x.OrderBy(m => m.Num);
                        predicate = predicate.And(m => m.Num != null && m.Num.ToString().Contains(term));
                        break;
                    case 2: // Наименование
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                        break;
                    case 3: // Имя пользователя
                        // Trainings without a user name are excluded by the filter below, so no
                        // empty suggestions appear.
                        selector = x => x.UserHasChanged;
                        orderBy = x => x.OrderBy(m => m.UserHasChanged);
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }

                // The same date range as the table search is applied, so suggestions match what a
                // search would find.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.TrainingRepository.GetUniqueElementsAsync(predicate, orderBy, selector, 15));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR, "Получение записей автозавершения при поиске тренировок", ex, null);
                throw;
            }
        }

        /// <summary>
        /// A missing training is reported as an exception rather than an empty response, and the id
        /// goes into the log message.
        /// </summary>
        public async Task<EntityResponseDto<TrainingDto>> GetTrainingAsync(Guid id)
        {
            try
            {
                // Получаем тренировку
                var training = await _repositoryManager.TrainingRepository.GetTrainingAsync(id);
                if (training == null)
                {
                    throw new Exception("Запись не найдена");
                }

                // Отображаем сущность на требуемую модель возврата
                return new EntityResponseDto<TrainingDto>(ServiceMapper.Mapper.Map<TrainingDto>(training));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR, $"Получение тренировки {id}", ex, null);
                throw;
            }
        }

        #endregion

        #region Удаление

        /// <summary>
        /// Deletes a batch of trainings that must all belong to one data area, outside the root,
        /// and editable by the user.
        /// </summary>
        public async Task<IReadOnlyList<TrainingDto>> DeleteTrainingsAsync(Guid[] ids, string userName)
        {
            try
            {
                // A null ids array throws on Length and is logged by the catch block like any
                // other failure.
                if (ids.Length == 0)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }

                // Проверяем записи
                var trainings = await _repositoryManager.TrainingRepository.GetTrainingsAsync(ids);
                // The batch is rejected only when none of the ids are found. Ids that are not
                // found are still passed to DeleteAsync below.
                if (trainings.Count == 0)
                {
                    throw new Exception("Записи не найдены");
                }
                // Grouping on the nullable FilialId treats a null area as its own group, so a mix
                // of trainings with and without an area is refused.
                if (trainings.GroupBy(m => m.FilialId).Count() > 1)
                {
                    throw new Exception("Операция множественного удаления доступна для записей, относящихся к одной области данных");
                }

                // Получаем область данных
                Guid? filialId = trainings[0].FilialId;

                // Выполняем дополнительные проверки, если запись не в корневой области данных
                if (!filialId.HasValue || filialId.Value != ReferenceKeys.DataArea.Root)
                {
                    // Проверяем доступность области данных для редактирования
                    var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
                    if (user == null || !user.Allowed)
                    {
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                    }
                }
                else
                {
                    throw new Exception("Удаление заданий типа «Тренировка» корневой области данных запрещено");
                }

                // Удаляем данные
                await _repositoryManager.TrainingRepository.DeleteAsync(ids);

                // Отображаем сущность на требуемую модель возврата
                return ServiceMapper.Mapper.Map<IReadOnlyList<TrainingDto>>(trainings);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Delete, DebugLevel.ERROR, "Удаление заданий типа «Тренировка»", ex, userName);
                throw;
            }
        }

        #endregion

        #region Добавление

        /// <summary>
        /// Creates a training in the requested area or, when none is given, in the user's own area.
        /// Root is refused both before and after the area is resolved.
        /// </summary>
        public async Task AddTrainingAsync(TrainingDto training, string userName)
        {
            try
            {
                if (training == null || string.IsNullOrEmpty(training.Name))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }
                // The first root check catches an explicitly requested root area before any rights
                // lookup.
                if (training.FilialId.HasValue && training.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание нового задания типа «Тренировка» корневой области данных запрещено");
                }

                // Проверяем мы на доступ к данным области
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, training.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Если область не задана
                if (!training.FilialId.HasValue)
                {
                    // Задаём область из прав пользователя
                    training.FilialId = user.FilialId;
                    // Checked again because the area taken from the user's rights can itself be
                    // root.
                    if (training.FilialId == ReferenceKeys.DataArea.Root)
                    {
                        throw new Exception("Создание нового задания типа «Тренировка» корневой области данных запрещено");
                    }
                }
                else if (user.FilialId != training.FilialId && training.Internal) // Иначе проверяем указание области, если не совпадает с указанной в правах пользователя, то доступно только, если нет признака «Доступен только внутри области данных»
                {
                    throw new Exception("У вас недостаточно прав для установки признака «Доступен только внутри области данных»");
                }

                // The stored record takes its author from the rights lookup's ProfileName rather
                // than from the userName argument.
                await _repositoryManager.TrainingRepository.AddAsync(new Training(training.Num, training.Name, training.Internal, training.FilialId, user.ProfileName));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Create, DebugLevel.ERROR, "Создание нового задания типа «Тренировка»", ex, userName);
                throw;
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
