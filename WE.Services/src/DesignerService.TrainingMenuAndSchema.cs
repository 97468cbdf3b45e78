/*
 * Implements the designer service's operations on a training task's schema. Every public method
 * follows the same path: validate the input, load the training and its data area, refuse the root
 * area, check the user's right to edit that area, write through the repository manager, then stamp
 * the training as changed and map it to a DTO. Failures are written to the system log at FATAL
 * level and rethrown to the caller. Reading the schema can overlay per-option states on the
 * elements, and saving it replaces the stored schema as a whole. A private builder composes filter
 * expressions for graph entries.
 */
#region Using directives
using AutoMapper;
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
using System.Linq.Expressions;
#endregion

namespace WE.Services
{
    sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Удалить обобщённую операцию в элементе схемы (тренировка)
        /// </summary>
        /// <param name="ids">Идентификаторы удаляемых сущностей</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<TrainingDto> DeleteTrainingSchemaElementsAsync(Guid[] ids, string? userName)
        {
            try
            {
                // An empty array is rejected up front, because the first key is needed below to
                // find the data area the whole batch is checked against.
                if (ids.Length == 0)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }

                // The training owning the first element is the reference: its area drives the
                // first rights check, and it is the training that gets stamped and returned.
                var dbTraining = await _repositoryManager.TrainingSchemaRepository.GetTrainingByElementIdAsync(ids[0]);
                // The null-conditional comparison covers both a missing training and a missing
                // area in a single test; an empty Guid is treated as an unknown area too.
                if (dbTraining?.FilialId == null || dbTraining.FilialId == Guid.Empty) throw new Exception("Не удалось определить принадлежность обобщённой операции к области данных");
                if (dbTraining.FilialId == ReferenceKeys.DataArea.Root) throw new Exception("Удаление обобщённых операций задания типа «Тренировка» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbTraining.FilialId);
                // The property pattern fails both when no rights record comes back and when
                // Allowed is false.
                if (user is not { Allowed: true }) throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Each remaining key is checked on its own. If its area matches the first one, the
                // checks already done are reused; any other area needs its own root and rights
                // checks. For ids {a, b, c}, where a and b are in area X and c is in area Y, only
                // c causes a second rights query.
                foreach (var id in ids.Skip(1))
                {
                    var elemTraining = await _repositoryManager.TrainingSchemaRepository.GetTrainingByElementIdAsync(id);
                    if (elemTraining?.FilialId == null || elemTraining.FilialId == Guid.Empty) throw new Exception("Не удалось определить принадлежность обобщённой операции к области данных");
                    if (elemTraining.FilialId == dbTraining.FilialId) continue;
                    if (elemTraining.FilialId == ReferenceKeys.DataArea.Root) throw new Exception("Удаление обобщённых операций задания типа «Тренировка» корневой области данных запрещено");

                    var elemUser = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, elemTraining.FilialId);
                    if (elemUser is not { Allowed: true }) throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // The delete runs only after every key has passed, so one failing key stops the
                // whole batch before anything is removed.
                await _repositoryManager.TrainingSchemaRepository.DeleteAsync(ids);

                // Only the training of the first key is stamped with the user's profile name, even
                // when the keys belong to several trainings.
                dbTraining.Update(user.ProfileName);
                await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);

                return ServiceMapper.Mapper.Map<TrainingDto>(dbTraining);
            }
            catch (Exception e)
            {
                // The log records a Delete operation. The bare throw rethrows the original
                // exception with its stack trace; if the logging call fails itself, that failure
                // reaches the caller instead.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Main, OperationType.Delete, DebugLevel.FATAL, "Удаление обобщённых операций задания типа «Тренировка»", e, userName);
                throw;
            }
        }

        /// <summary>
        /// Добавить обобщённую операцию в элементе схемы (тренировка)
        /// </summary>
        /// <param name="elem">обобщённая операция задания типа «Тренировка»</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<TrainingDto> AddAdditionalMenuElementAsync(TrainingAdditionalMenuDto elem, string? userName)
        {
            try
            {
                // Validation needs a target training and a non-empty name. The Id of the incoming
                // model is not read, because the new entity gets its key from the TrainingSchema
                // constructor.
                if (elem == null! || elem.TrainingId == Guid.Empty || string.IsNullOrEmpty(elem.Name))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var dbTraining = await _repositoryManager.TrainingRepository.GetAsync(elem.TrainingId);
                if (dbTraining?.FilialId == null || dbTraining.FilialId == Guid.Empty) throw new Exception("Не удалось определить принадлежность обобщённой операции к области данных");
                // Trainings in the root data area are read-only here; changing them is refused
                // before any rights lookup takes place.
                if (dbTraining.FilialId == ReferenceKeys.DataArea.Root) throw new Exception("Создание новой обобщённой операции задания типа «Тренировка» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbTraining.FilialId);
                if (user is not { Allowed: true }) throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The element is always created as an AdditionalMenu schema element, whatever else
                // the DTO carries. Only its name and training link are taken from the input.
                await _repositoryManager.TrainingSchemaRepository.AddAsync(
                    new TrainingSchema(elem.Name,
                                       elem.TrainingId,
                                       SchemaElementType.AdditionalMenu,
                                       user.ProfileName));

                // The parent training is stamped and saved as well, so its change date and author
                // reflect edits made to its menu elements.
                dbTraining.Update(user.ProfileName);
                await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);

                return ServiceMapper.Mapper.Map<TrainingDto>(dbTraining);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Main, OperationType.Create, DebugLevel.FATAL, "Создание новой обобщённой операции задания типа «Тренировка»", e, userName);
                throw;
            }
        }

        /// <summary>
        /// Обновить обобщённую операцию в элементе схемы (тренировка)
        /// </summary>
        /// <param name="elem">обобщённая операция задания типа «Тренировка»</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<TrainingDto> UpdateAdditionalMenuElementAsync(TrainingAdditionalMenuDto elem, string? userName)
        {
            try
            {
                // Unlike creation, TrainingId is not checked here, because the stored element is
                // the source of truth for which training is affected.
                if (elem == null! || string.IsNullOrEmpty(elem.Name))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var dbElem = await _repositoryManager.TrainingSchemaRepository.GetAsync(elem.Id);
                if (dbElem == null!) throw new Exception("Запись не найдена");
                // The DTO must name the training the stored element already belongs to. An element
                // cannot be moved to another training through this call.
                if (elem.TrainingId != dbElem.TrainingId) throw new Exception("Полученная модель имеет некорректный формат");

                // The training is loaded through the stored element's TrainingId. After the check
                // above this equals elem.TrainingId.
                var dbTraining = await _repositoryManager.TrainingRepository.GetAsync(dbElem.TrainingId);
                if (dbTraining?.FilialId == null || dbTraining.FilialId == Guid.Empty) throw new Exception("Не удалось определить принадлежность обобщённой операции к области данных");
                if (dbTraining.FilialId == ReferenceKeys.DataArea.Root) throw new Exception("Редактирование обобщённой операции задания типа «Тренировка» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbTraining.FilialId);
                if (user is not { Allowed: true }) throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Only the name is taken from the DTO; every other field of the stored element
                // stays as it is.
                dbElem.Update(elem.Name, user.ProfileName);
                await _repositoryManager.TrainingSchemaRepository.UpdateAsync(dbElem);

                dbTraining.Update(user.ProfileName);
                await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);

                return ServiceMapper.Mapper.Map<TrainingDto>(dbTraining);
            }
            catch (Exception e)
            {
                // The null-conditional on elem keeps this message from throwing again when the
                // model itself was null.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Main, OperationType.Update, DebugLevel.FATAL, $"Обновление обобщённой операции задания типа «Тренировка» {elem?.Id}", e, userName);
                throw;
            }
        }

        /// <summary>
        /// Выгрузить отчёт по "обобщённым операциям"
        /// </summary>
        /// <param name="search">Модель поиска по таблице</param>
        /// <param name="trainingId">Идентификатор тренировки</param>
        /// <param name="format">Формат выгружаемого файла</param>
        /// <param name="template">Выбранный шаблон</param>
        public async Task<FileDto> GetAdditionalMenuElementReportAsync(SearchTableDto search, Guid trainingId, string format, string template)
        {
            try
            {
                // The training's name is fetched for the report header. It is read by trainingId,
                // apart from the filter.
                var trainName = await _repositoryManager.TrainingRepository.GetNameAsync(trainingId);

                // The filter and the ordering are built by helpers that sit outside this file,
                // using the same table search model as the on-screen grid.
                var predicateLambda = GetAdditionalMenuElementSearchPredicate(search, trainingId);

                var orderLambda = GetAdditionalMenuElementOrderPredicate(search);

                // Paging converts the 1-based page number to a skip count: with page 3 and 20
                // rows, 40 rows are skipped and 20 are taken. The report therefore holds one page
                // and not the full set.
                var data = await _repositoryManager.TrainingSchemaRepository.GetAdditionalMenuElementsAsync(predicateLambda, orderLambda, (search.page - 1) * search.rows, search.rows);

                // The entities are mapped to DTOs first, so the report generator only sees the DTO
                // shape. The format and template strings are passed on unchanged.
                byte[] fileContents = _reportGenerator.BuildAdditionalMenuElementReport(
                    ServiceMapper.Mapper.Map<IReadOnlyList<TrainingAdditionalMenuDto>>(data),
                    trainName, format, template);

                return new FileDto("Меню обобщённых операций", format, fileContents);
            }
            catch (Exception e)
            {
                // No user name is available in this method, so the log entry is written with a
                // null user.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Main, OperationType.Read, DebugLevel.FATAL, "Экспорт обобщённых операции тренировки", e, null);
                throw;
            }
        }

        /// <summary>
        /// Создать копию обобщённой операции задания типа «Тренировка»
        /// </summary>
        /// <param name="elem">обобщённая операция задания типа «Тренировка»</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<TrainingDto> CopyAdditionalMenuElementAsync(TrainingAdditionalMenuDto elem, string? userName)
        {
            try
            {
                // Same checks as for creation: a target training and a non-empty name are
                // required.
                if (elem == null! || elem.TrainingId == Guid.Empty || string.IsNullOrEmpty(elem.Name))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var dbTraining = await _repositoryManager.TrainingRepository.GetAsync(elem.TrainingId);
                if (dbTraining?.FilialId == null || dbTraining.FilialId == Guid.Empty) throw new Exception("Не удалось определить принадлежность обобщённой операции к области данных");
                if (dbTraining.FilialId == ReferenceKeys.DataArea.Root) throw new Exception("Создание копии обобщённой операции задания типа «Тренировка» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbTraining.FilialId);
                if (user is not { Allowed: true }) throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The copy is built from the name and training in the DTO alone, as a new
                // AdditionalMenu element, the same way creation builds one. Nothing else is read
                // from any source element.
                await _repositoryManager.TrainingSchemaRepository.AddAsync(
                    new TrainingSchema(elem.Name,
                                       elem.TrainingId,
                                       SchemaElementType.AdditionalMenu,
                                       user.ProfileName));

                dbTraining.Update(user.ProfileName);
                await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);

                return ServiceMapper.Mapper.Map<TrainingDto>(dbTraining);
            }
            catch (Exception e)
            {
                // Logged as a Copy operation so it can be told apart from plain creation in the
                // system log.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Main, OperationType.Copy, DebugLevel.FATAL, "Создание копии обобщённой операции задания типа «Тренировка»", e, userName);
                throw;
            }
        }

        /// <summary>
        /// Получить схему тренировки
        /// </summary>
        /// <param name="trainingId">идентификатор тренировки</param>
        /// <param name="trainingoptionId">идентификатор настройки тренировки</param>
        public async Task<EntityResponseDto<TrainingSchemaDto>> GetSchemaAsync(Guid trainingId, Guid? trainingoptionId = null)
        {
            try
            {
                // The mapper instance is held in a local because it is used for the schema mapping
                // below.
                var map = ServiceMapper.Mapper;

                // The schema is loaded and mapped with no data-area or rights check; this is a
                // read-only path.
                var qmTrainingSchemaExtended = await _repositoryManager.TrainingRepository.GetTrainingSchemaAsync(trainingId);
                var schema = map.Map<TrainingSchemaDto>(qmTrainingSchemaExtended);

                // Without an option id the schema is returned just as stored. With one, that
                // option's saved states are laid over the mapped elements in memory, and nothing
                // is written back.
                if (trainingoptionId != null)
                {
                    var states = await _repositoryManager.TrainingSchemaStateRepository.GetStatesByOptionIdAsync(trainingoptionId.Value);

                    foreach (var It in states)
                    {
                        // A state whose element is not in the schema is skipped.
                        var elem = schema.Elems.FirstOrDefault(m => m.Id == It.TrainingSchemaId);
                        if (elem == null!) continue;

                        // For container-like elements (cabinet, group, tools), a stored state
                        // hides the contents. Only elements whose ParentId is that element are
                        // removed; their own children keep a ParentId that now points to a removed
                        // element.
                        if (elem.ElementType is SchemaElementType.Cabinet or SchemaElementType.Group or SchemaElementType.Tools)
                        {
                            schema.Elems.RemoveAll(x => x.ParentId == It.TrainingSchemaId);

                            // The container is then marked as switched off for display.
                            elem.Moveground = "off";
                        }
                        else
                        {
                            // Each field is overwritten only when the state differs from the
                            // element, and a null in the state falls back to a default. If the
                            // element has Install "on" and the state has null, the result is
                            // "off"; if both are null they count as equal and the element keeps
                            // null.
                            if (elem.Install != It.Install)
                            {
                                elem.Install = It.Install ?? "off";
                            }

                            if (elem.Onoff != It.Onoff)
                            {
                                elem.Onoff = It.Onoff ?? "off";
                            }

                            if (elem.Opertok != It.Opertok)
                            {
                                elem.Opertok = It.Opertok ?? "off";
                            }

                            if (elem.Poster != It.Poster)
                            {
                                // The poster defaults to an empty string, unlike the switch
                                // fields, which default to "off".
                                elem.Poster = It.Poster ?? "";
                            }

                            if (elem.State != It.State)
                            {
                                // A missing state becomes "-1" and not "off", so State uses its
                                // own sentinel value.
                                elem.State = It.State ?? "-1";
                            }
                        }
                    }
                }

                return new EntityResponseDto<TrainingSchemaDto>(schema);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Main, OperationType.Read, DebugLevel.FATAL, $"Получение схемы тренировки {trainingId}", e, null);
                throw;
            }
        }

        /// <summary>
        /// Обновить схему для задания типа «Тренировка»
        /// </summary>
        /// <param name="trainingid">Идентификатор задания</param>
        /// <param name="schemaData">схема тренировки</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<TrainingDto> UpdateSchemaAsync(Guid trainingid, List<TrainingSchemaElemDto>? schemaData, string? userName)
        {
            try
            {
                // получаем тренировку
                var dbTraining = await _repositoryManager.TrainingRepository.GetAsync(trainingid);

                // Here the training's existence is checked directly. The area is not tested for
                // emptiness before the root comparison.
                if (dbTraining == null!) throw new Exception("Запись не найдена");

                if (dbTraining.FilialId == ReferenceKeys.DataArea.Root) throw new Exception("Редактирование схемы для задания типа «Тренировка» корневой области данных запрещено");

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbTraining.FilialId);
                if (user is not { Allowed: true }) throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // A null or empty list means the training's whole schema is deleted, and nothing
                // is added back.
                if (schemaData == null! || schemaData.Count == 0)
                    await _repositoryManager.TrainingSchemaRepository.DeleteSchemaAsync(trainingid);
                else
                {
                    // получаем состояния в разных режимах для заданных элементов схемы
                    var dbSchemaStates = await _repositoryManager.TrainingSchemaStateRepository.GetStatesByTrainingIdAsync(trainingid);

                    // получаем текст обоснований для заданных элементов схемы
                    var dbGraphs = await _repositoryManager.TrainingGraphRepository.GetGraphByTrainingIdWithoutAdditionalMenuAsync(trainingid);

                    // The replacement schema is built in memory first, so the old rows are deleted
                    // only after every new entity has been created.
                    var trainingSchema = new List<TrainingSchema>();
                    foreach (var It in schemaData)
                    {
                        // Each element keeps the Id sent by the client. That is how stored states
                        // and graphs are joined back to it below.
                        var schElem = new TrainingSchema(It.Id,
                                                      trainingid,
                                                      It.ParentId,
                                                      It.Name,
                                                      It.ElementType,
                                                      It.TranslateX,
                                                      It.TranslateY,
                                                      It.Rotate,
                                                      It.Moveground,
                                                      It.Install,
                                                      It.Onoff,
                                                      It.Opertok,
                                                      It.Poster,
                                                      It.State,
                                                      It.Voltage,
                                                      It.Txt,
                                                      It.TxtTranslateX, It.TxtTranslateY,
                                                      It.Width,
                                                      It.Height,
                                                      It.Dasharray,
                                                      It.Data,
                                                      user.ProfileName);

                        // States saved before the rewrite are attached to the element with the
                        // same Id, with their own Ids kept and the current user recorded as
                        // author. States of an element that is absent from the new list are not
                        // carried over.
                        foreach (var sc in dbSchemaStates.Where(m => m.TrainingSchemaId == It.Id))
                        {
                            schElem.SchemaStates.Add(new TrainingSchemaState(sc.Id,
                                sc.TrainingSchemaId,
                                sc.TrainingOptionId,
                                sc.Install,
                                sc.Onoff,
                                sc.Opertok,
                                sc.Poster,
                                sc.State,
                                user.ProfileName));
                        }

                        // Graph entries are carried over the same way, matched by element Id and
                        // keeping their numbering, parent number, penalty and comment.
                        foreach (var tr in dbGraphs.Where(m => m.TrainingSchemaId == It.Id))
                        {
                            schElem.Graphs.Add(new TrainingGraph(tr.Id,
                                tr.TrainingSchemaId,
                                tr.TrainingOptionId,
                                tr.Name,
                                tr.Num,
                                tr.ParentNum,
                                tr.Penalty,
                                tr.Comment,
                                user.ProfileName));
                        }


                        trainingSchema.Add(schElem);
                    }

                    // Delete, then add: the whole schema is replaced, never merged. The states and
                    // graphs were read before this delete, so their values are already held in the
                    // new entities.
                    await _repositoryManager.TrainingSchemaRepository.DeleteSchemaAsync(trainingid);
                    await _repositoryManager.TrainingSchemaRepository.AddAsync(trainingSchema);
                }

                // The training is stamped in both branches, whether the schema was cleared or
                // rewritten.
                dbTraining.Update(user.ProfileName);
                await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);

                return ServiceMapper.Mapper.Map<TrainingDto>(dbTraining);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Main, OperationType.Update, DebugLevel.FATAL, $"Обновление схемы для задания типа «Тренировка» {trainingid}", e, userName);
                throw;
            }
        }

        /// <summary>
        /// Получить предикат выборки элементов схемы для внутренней таблицы управления заданиями
        /// </summary>
        /// <param name="search">Модель таблицы</param>
        /// <param name="trainingOptionId">Идентификатор настроек тренировки</param>
        private Expression<Func<TrainingGraph, bool>> GetSchemaElementInGraphSeachPredicate(SearchTableDto search, Guid? trainingOptionId)
        {
            try
            {
                // Starts from an always-true expression so each condition can be combined with And
                // without special handling for the first one.
                Expression<Func<TrainingGraph, bool>> predicateLambda = PredicateBuilder.True<TrainingGraph>();

                // The option filter always applies. With a null trainingOptionId it matches
                // entries whose option id is null.
                predicateLambda = predicateLambda.And(m => m.TrainingOptionId == trainingOptionId);

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // The search text is lowered and trimmed in place on the search model, so the
                    // caller's object keeps the normalised value after this call.
                    search.search_data = search.search_data.ToLower().Trim();

                    switch (search.search_param)
                    {
                        //Поиск по всем полям.
                        case 0:
                            // Mode 0 searches both the number, as text, and the name. For search
                            // text "12", entries numbered 12 or 120 match, as do names containing
                            // "12".
                            predicateLambda = predicateLambda.And(m => (m.Num != null && m.Num.ToString().Contains(search.search_data)) || m.Name.ToLower().Contains(search.search_data));
                            break;

                        //Поиск по num.
                        case 1:
                            {
                                // In number mode, text that does not parse as an integer adds no
                                // condition at all, so the search term is ignored.
                                if (int.TryParse(search.search_data, out var num))
                                    predicateLambda = predicateLambda.And(m => m.Num != null && m.Num == num);
                            }
                            break;

                        //Поиск по name.
                        case 2:
                            predicateLambda = predicateLambda.And(m => m.Name.ToLower().Contains(search.search_data));
                            break;

                        //Поиск по last_change_user.
                        case 3:
                            // The user who made the change is matched only when it is present,
                            // which keeps ToLower from being called on an empty value.
                            predicateLambda = predicateLambda.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;

                    }
                }

                // The date range on DateOfChange is applied for every search mode, and also when
                // the search text is empty. Any search_param outside 0 to 3 adds no text
                // condition.
                predicateLambda = predicateLambda.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicateLambda;
            }
            catch
            {
                // The bare throw rethrows any failure from building the expression, with its stack
                // trace preserved.
                throw;
            }
        }
    }
}
