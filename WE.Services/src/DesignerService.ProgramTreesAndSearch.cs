using System.Linq.Expressions;
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
namespace WE.Services
{
    /// <summary>Реализация слоя бизнес - логики</summary>
    /// <remarks>Область логического проектирования и редактирования учебных курсов</remarks>
    internal sealed partial class DesignerService : IDesignerService
    {
        #region Тестовые задания в составе учебного модуля

        /// <summary>Исключает тестовые задания из учебного модуля</summary>
        /// <param name="ids">Коллекция ключей тестовых заданий</param>
        /// <param name="moduleid">Идентификатор учебного модуля</param>
        /// <param name="documentid">Идентификатор стурктуры подраздела СУО в котором размещен (при наличии)
        /// вопрос учебного модуля или курса</param>
        /// <param name="userName">Логин пользователя выполняющего операцию</param>
        public async Task ExcludeQuestionsFromModuleAsync(Guid[] ids, Guid moduleid, Guid documentid, string userName)
        {
            // An empty key list is rejected before anything is read. Modules of the root data area
            // and modules with no area are refused before the rights check, because the rights
            // lookup is keyed by the module's area.
            try
            {
                //Проверяем наличие тестовых заданий
                if (ids.Length == 0) throw new ArgumentException("Полученный список ключей пуст");

                //Считываем учебный модуль
                var dbModule = await _repositoryManager.ModuleRepository.GetAsync(moduleid);
                //Проверяем доступность записи
                if (dbModule == null) throw new Exception("Запись не найдена");
                //Проверяем, что учебный модуль не принадлежит корневой области данных
                if (dbModule.FilialId == Domain.Core.Keys.ReferenceKeys.DataArea.Root)
                    throw new Exception("Удаление тестовых заданий из состава учебной единицы модуля корневой области данных запрещено");
                //Проверяем принадлежность учебного модуля к области данных
                if (dbModule.FilialId == null || dbModule.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность учебного модуля к области данных");

                //Получаем данные о правах
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbModule.FilialId);
                //Проверяем доступность записи
                if (user == null || !user.Allowed) throw new Exception("У вас недостаточно прав для выполнения данной операции");
                //Удаляем записи
                await _repositoryManager.ModuleQuestionRepository.DeleteAsync(moduleid, documentid, ids);
                //Подготавливаем сущность учебного модуля к обновлению    
                dbModule.Update(user.ProfileName);
                //Обновляем запись учебного модуля
                await _repositoryManager.ModuleRepository.UpdateAsync(dbModule);
            }
            catch (Exception ex)
            {
                //Регистрации системного сообщения
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DataExchange, OperationType.Delete,
                    DebugLevel.ERROR, "Исключение тестовых заданий из модуля", ex);
                // Every failure, validation errors included, is logged and then rethrown with its
                // original stack.
                throw;
            }
        }

        /// <summary>Возвращает список тестовых заданий, включенных в состав учебного модуля</summary>
        /// <param name="search">Набор условий поиска и сортировки</param>
        /// <param name="moduleId">Идентификатор учебного модуля</param>
        /// <param name="documentId">Идентификатор структуры подраздела СУО в которой размещен
        /// учебного модуля</param>
        /// <param name="bookMark">Метка документа</param>
        /// <param name="userName">Логин пользователя выполняющего операцию</param>
        public async Task<DataTableResponseDto<ModuleQuestionDto>> GetModuleQuestionsAsync(SearchTableDto search,
            Guid moduleId, Guid documentId, string bookMark, string userName)
        {
            // The question predicate gets a null area argument, so visibility depends on
            // documentId and the user's own area. The bookmark condition then narrows it. Count
            // and fetch use the same predicate, so the total matches the pages.
            try
            {
                //Считываем идентификатор области данных пользователя выполняющего операцию
                var userFilial = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
                //Формируем предикат по правам доступа
                var predicate = GetQuestionSearchPredicate(search, null, documentId, userFilial);
                //Проверяем метку документа
                predicate = predicate.And(m => m.BookMark == bookMark);
                //Создаем предикат сортировки записей
                var orderBy = GetQuestionOrderPredicate(search);
                //Считываем количество записей
                var totalRecords = await _repositoryManager.QuestionRepository.CountAsync(predicate);
                //Вычисляем количество страниц
                var totalPages = totalRecords == 0 ? 0 : (int)Math.Ceiling((double)totalRecords / search.rows);
                //Считываем список тестовых заданий
                var qmQuestion = await _repositoryManager.QuestionRepository.GetModuleQuestionsAsync(predicate,
                    orderBy, moduleId, (search.page - 1) * search.rows, search.rows);

                // The page number is 1-based and echoes the request. For example, 45 records with
                // 10 rows give 5 pages, and page 3 skips 20 records. A page beyond the total
                // returns an empty list with that page number.
                return new DataTableResponseDto<ModuleQuestionDto>(totalPages, search.page, totalRecords,
                    Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<ModuleQuestionDto>>(qmQuestion));
            }
            catch (Exception ex)
            {
                //Регистрации системного сообщения
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DataExchange, OperationType.Read,
                    DebugLevel.ERROR, "Возвращает список тестовых заданий, с дополнительной информацией о включении в модуль", ex);
                throw;
            }
        }

        #endregion

        #region Курс (программа обучения)

        /// <summary>Возвращает иерархический список названий подразделов СУО интегрированных в состав
        /// учебного курса (программы обучения)</summary>
        /// <param name="programId">Идентификатор учебного курса (программы обучения)</param>
        public async Task<DataTableResponseDto<CourseTreeDto>> GetProgramTreeAsync(Guid programId)
        {
            try
            {
                //Считываем иерархический список подразделов СУО
                var treeRows = await _repositoryManager.CourseRepository.GetCourseTreeAsync(programId);
                //Формируем иерархическую структуру с описанием 
                var treeSource = treeRows.GetTreeSource(m => m.Id, m => m.ParentId);
                // Filled in place by GetTreeGridSource, starting from the null root, in the row
                // order the grid expects. SetDoc then adds descriptions from the same source.
                List<CourseTreeDto> treeData = new();
                //Инициируем формирование иерархической структуры контента для JqGrid
                Extensions.GetTreeGridSource(null, treeData, treeSource);
                //Заполняем описательную информацию
                foreach (var item in treeData)
                    item.SetDoc(treeSource);
                // The whole tree is sent as a single page: one page, page 1, and a record count of
                // 1 whatever the node count.
                return new DataTableResponseDto<CourseTreeDto>(1, 1, 1, treeData);
            }
            catch (Exception ex)
            {
                //Регистрации системного сообщения
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.TestKernelSE, OperationType.Read,
                    DebugLevel.ERROR, $"Получение дерева интегрированных подразделов СУО {programId}", ex);
                throw;
            }
        }
        #endregion

        #region Просмотр программы обучения

        /// <summary>Возвращает иерархический список названий подразделов СУО интегрированных в состав
        /// учебного курса (программы обучения)</summary>
        /// <param name="programId">Идентификатор учебного курса (программы обучения)</param>
        /// <param name="userName">Логин пользователя выполняющего операцию</param>
        public async Task<DataTableResponseDto<UserCourseTreeDto>> GetUserProgramTreeAsync(Guid programId, string userName)
        {
            try
            {
                //Считываем отметку просмотра
                var qmProtocolMark = await _repositoryManager.ProtocolRepository.GetProgramShowMarkAsync(programId, userName);
                // A missing view mark maps to null. In that case an empty tree with a blank header
                // is returned and the course tree is never read.
                var userProgramTreeDto = Mapper.ServiceMapper.Mapper.Map<UserProgramTreeDto>(qmProtocolMark);
                //Проверяем отсутствие отметки просмотра
                if (userProgramTreeDto == null)
                    return new DataTableResponseDto<UserCourseTreeDto>(1, 1, 1,
                        new List<UserCourseTreeDto>(), new UserProgramTreeDto());
                //Считываем иерархический список подразделов СУО
                var treeRows = await _repositoryManager.CourseRepository.GetCourseTreeAsync(programId);
                //Формируем иерархическую структуру с описанием 
                var treeSource = treeRows.GetTreeSource(m => m.Id, m => m.ParentId);
                // Built the same way as the designer tree. The difference is that the view header
                // from the mark travels with it.
                List<UserCourseTreeDto> treeData = new();
                //Инициируем формирование иерархической структуры контента для JqGrid
                Extensions.GetTreeGridSource(null, treeData, treeSource);
                //Заполняем описательную информацию
                foreach (var item in treeData)
                    item.SetDoc(treeSource);
                return new DataTableResponseDto<UserCourseTreeDto>(1, 1, 1, treeData, userProgramTreeDto);
            }
            catch (Exception ex)
            {
                //Регистрации системного сообщения
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.TestKernelSE, OperationType.Read,
                    DebugLevel.ERROR, $"Получение дерева интегрированных подразделов СУО {programId}", ex);
                throw;
            }
        }

        /// <summary>Возвращает данные учебной программы</summary>
        /// <param name="id">Идентификатор учебной программы</param>
        /// <param name="groupId">Идентификатор учебной группы (при наличии)</param>
        /// <param name="rating">Рейтинг обучающегося</param>
        /// <param name="userName">Логин пользователя выполняющего операцию</param>
        public async Task<EntityResponseDto<CourseTrainingDataDto>> GetProgramTrainingAsync(Guid id, Guid? groupId, double? rating, string userName)
        {
            try
            {
                //Считываем данные учебного курса (программы обучения)
                var qmProgramInfo = await _repositoryManager.CourseRepository.GetCourseTrainingDataAsync(id);
                //Проверяем наличие записи
                if (qmProgramInfo == null) throw new Exception("Запись не найдена");
                //Маппим модель данных
                var programInfo = Mapper.ServiceMapper.Mapper.Map<CourseTrainingDataDto>(qmProgramInfo);
                //Проверяем доступ
                if (!groupId.HasValue && programInfo.AvailableForLearning == false)
                {
                    // Availability is checked only when no group is given. With a group id, a
                    // course closed for learning is still returned.
                    programInfo.Redirect = "accessdenied";
                    return new EntityResponseDto<CourseTrainingDataDto>(programInfo);
                }
                //Проверяем необходимость входного тестирования
                if (programInfo.RequiredTesting != ControlComponents.None)
                {
                    //Считываем данные последней отметки о результатах прохождения входного тестирования
                    var qmMark = await _repositoryManager.ProtocolRepository
                        .GetLastTestMarkByProgramAsync(id, ControlType.Introductory, userName);
                    //Проверяем наличие записи отметки
                    if (qmMark == null)
                    {
                        // A required entry test with no mark on record redirects before the
                        // intermediate attestation is looked at.
                        programInfo.Redirect = "introductory";
                        return new EntityResponseDto<CourseTrainingDataDto>(programInfo);
                    }
                    //Маппим модель данных
                    var dtoMark = Mapper.ServiceMapper.Mapper.Map<ProtocolMarkDto>(qmMark);
                    // Only the latest entry-test mark is used. A mapping that yields null leaves
                    // the result mark null.
                    programInfo.RequiredResultMark = dtoMark?.Mark;
                }
                //Проверяем необходимость промежуточной аттестации
                if (rating >= programInfo.IntermediateAttestationBall
                    && programInfo.IntermediateAttestation != ControlComponents.None)
                {
                    //Считываем данные последней отметки о результатах прохождения промежуточной аттестации
                    var qmMark = await _repositoryManager.ProtocolRepository
                        .GetLastTestMarkByProgramAsync(id, ControlType.Examination, userName);
                    //Проверяем наличие записи отметки
                    if (qmMark != null && qmMark.Mark != null)
                    {
                        //Маппим модель данных
                        var dtoMark = Mapper.ServiceMapper.Mapper.Map<ProtocolMarkDto>(qmMark);
                        // This point is reached only when rating is non-null and at least the
                        // attestation threshold, attestation is enabled, and the latest periodic
                        // mark has a value. A null rating makes the lifted comparison false, so
                        // the lookup is skipped.
                        programInfo.IntermediateResultMark = dtoMark?.Mark;
                    }
                }
                // With no redirect set, the caller receives the course data with whichever result
                // marks were found.
                return new EntityResponseDto<CourseTrainingDataDto>(programInfo);
            }
            catch (Exception ex)
            {
                //Регистрации системного сообщения
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DataExchange, OperationType.Read,
                    DebugLevel.ERROR, $"Получение данных учебного курса {id}", ex, userName);
                throw;
            }

        }
        #endregion

        #region Вспомогательные методы
        #region Учебные курсы

        /// <summary>Возвращает предикат, определяющий условия отбора записей учебных курсов</summary>
        /// <param name="filialId">Идентификатор области данный СУО</param>
        /// <param name="userFilialId">Идентификатор области данных пользователя ОС выполняющего операцию</param>
        private Expression<Func<Program, bool>> GetProgramViewRightPredicate(Guid? filialId, Guid? userFilialId)
        {
            try
            {
                //Подготавливаем предикат
                Expression<Func<Program, bool>> predicate = m => true;

                // With no area requested, a user who has an area sees all of his own area's
                // records plus every non-internal record of other areas. A user without an area
                // sees only non-internal records.
                if (filialId != null)
                {
                    //Накладываем ограничения по принадлежности к области данных
                    predicate = predicate.And(m => m.FilialId == filialId.Value);
                    // Records of the requested data area are returned in full only to a user of
                    // that same area. Any other user, or a user with no area, sees only the
                    // non-internal ones. For example, filialId A and a user in area B give
                    // FilialId == A and Internal == false.
                    if (userFilialId == null || (userFilialId != filialId.Value))
                        //Исключаем записи, принадлежащие иной области данных
                        predicate = predicate.And(m => m.Internal == false);
                }
                else
                {
                    //Накладываем ограничения по принадлежности к области данных, если ключ области данных
                    //пользователя ОС выполняющего операцию defined
                    if (userFilialId != null)
                        predicate = predicate.And(m => (m.FilialId == userFilialId.Value || m.Internal == false));
                    else //Exclude any internal records
                        predicate = predicate.And(m => m.Internal == false);
                }
                return predicate;
            }
            catch
            {
                //Пробрасываем исключение на верх
                throw;
            }
        }

        /// <summary>Возвращает предикат, определяющий условия отбора записей учебных курсов
        /// (программ обучения) по условиям фильтра</summary>
        /// <param name="search">Условия фильтра</param>
        private Expression<Func<Program, bool>> GetProgramSearchPredicate(SearchTableDto search)
        {
            try
            {
                Expression<Func<Program, bool>> predicate = m => true;
                //Проверяем наличие дополнительных условий поиска
                if (!string.IsNullOrEmpty(search.search_data))
                {
                    //Подрезаем пробелы и переводим в нижний регистр
                    search.search_data = search.search_data.ToLower().Trim();
                    //Определяем поле по которому необходимо выполнить поиск
                    switch (search.search_param)
                    {
                        // по всем полям
                        case (int)Extensions.SearchParam.All:
                            // The number is matched as a substring of its text form, so "12"
                            // matches 12, 112 and 120. Courses without a number are matched by
                            // name only.
                            predicate = predicate
                                .And(m => (m.Num.HasValue && m.Num.ToString()!.Contains(search.search_data)
                                          || m.Name.ToLower().Contains(search.search_data)));
                            break;
                        //по номеру
                        case (int)Extensions.SearchParam.Num:
                            // If the text is not an integer, no condition is added, and only the
                            // date range below narrows the result.
                            if (!int.TryParse(search.search_data, out var num)) break;
                            predicate = predicate
                                .And(m => m.Num.HasValue && m.Num == num);
                            break;
                        //по названию
                        case (int)Extensions.SearchParam.Name:
                            predicate = predicate
                                .And(m => m.Name.ToLower().Contains(search.search_data));
                            break;
                        //по названию документа регламентирующего организацию контроля
                        case (int)Extensions.SearchParam.TestingRegulation:
                            predicate = predicate
                                .And(m => m.TestingRegulationId.HasValue
                                          && m.TestingRegulation.Name.ToLower().Contains(search.search_data));
                            break;
                        //по учетной записи последнего пользователя, что вносил изменения
                        case (int)Extensions.SearchParam.UseName:
                            predicate = predicate
                                .And(m => !string.IsNullOrEmpty(m.UserHasChanged)
                                          && m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                    }
                }
                //Инициируем фильтрацию по датам
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);
                return predicate;
            }
            catch
            {
                //Пробрасываем исключение на верх
                throw;
            }
        }

        /// <summary>Возвращает Expression - линию сортировки результата запроса учебного курса (программы)</summary>
        /// <param name="search">Набор условий поиска и сортировки</param>
        private Func<IQueryable<Program>, IOrderedQueryable<Program>> GetProgramOrderPredicate(SearchTableDto search)
        {
            // Any sord value other than the exact "asc", null included, selects the first
            // (descending) switch; "asc" goes to the second one. In both switches an unknown or
            // empty sidx falls to the default key DateOfChange.
            try
            {
                //Инициируем Expression - лямбда
                Func<IQueryable<Program>, IOrderedQueryable<Program>>? orderBy = null;
                //Проверяем наличие параметров сортировки
                if (search.sord != "asc")
                {
                    //Определяем, по какому полю отсортировать
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = m => m.OrderByDescending(x => x.Num);
                            break;
                        case "name":
                            orderBy = m => m.OrderByDescending(x => x.Name);
                            break;
                        case "testingRegulationName":
                            // The null check keeps courses without a testing regulation in the
                            // result with a null key. The department and filial keys use an empty
                            // string for the same case.
                            orderBy = m => m.OrderByDescending(x => x.TestingRegulation != null ? x.TestingRegulation.Name : null);
                            break;
                        case "departmentName":
                            orderBy = m => m.OrderByDescending(x => x.Department != null ? x.Department.Name : string.Empty);
                            break;
                        case "filialName":
                            orderBy = m => m.OrderByDescending(x => x.Filial != null ? x.Filial.Name : string.Empty);
                            break;
                        case "internal":
                            orderBy = m => m.OrderByDescending(x => x.Internal);
                            break;
                        case "showProtocol":
                            orderBy = m => m.OrderByDescending(x => x.ShowProtocol);
                            break;
                        case "includeInControlAll":
                            orderBy = m => m.OrderByDescending(x => x.IncludeInControlAll);
                            break;
                        case "availableForLearning":
                            orderBy = m => m.OrderByDescending(x => x.AvailableForLearning);
                            break;
                        case "moduleCount":
                            orderBy = m => m.OrderByDescending(x => x.Modules.Count);
                            break;
                        case "ticketCount":
                            orderBy = m => m.OrderByDescending(x => x.Tickets.Count);
                            break;
                        case "userHasChanged":
                            orderBy = m => m.OrderByDescending(x => x.UserHasChanged);
                            break;
                        default:
                            orderBy = m => m.OrderByDescending(x => x.DateOfChange);
                            break;
                    }
                }
                else
                {
                    //Определяем, по какому полю отсортировать
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = m => m.OrderBy(x => x.Num);
                            break;
                        case "name":
                            orderBy = m => m.OrderBy(x => x.Name);
                            break;
                        case "testingRegulationName":
                            orderBy = m => m.OrderBy(x => x.TestingRegulation != null ? x.TestingRegulation.Name : null);
                            break;
                        case "departmentName":
                            orderBy = m => m.OrderBy(x => x.Department != null ? x.Department.Name : string.Empty);
                            break;
                        case "filialName":
                            orderBy = m => m.OrderBy(x => x.Filial != null ? x.Filial.Name : string.Empty);
                            break;
                        case "internal":
                            orderBy = m => m.OrderBy(x => x.Internal);
                            break;
                        case "showProtocol":
                            orderBy = m => m.OrderBy(x => x.ShowProtocol);
                            break;
                        case "includeInControlAll":
                            orderBy = m => m.OrderBy(x => x.IncludeInControlAll);
                            break;
                        case "availableForLearning":
                            orderBy = m => m.OrderBy(x => x.AvailableForLearning);
                            break;
                        case "moduleCount":
                            orderBy = m => m.OrderBy(x => x.Modules.Count);
                            break;
                        case "ticketCount":
                            orderBy = m => m.OrderBy(x => x.Tickets.Count);
                            break;
                        case "userHasChanged":
                            orderBy = m => m.OrderBy(x => x.UserHasChanged);
                            break;
                        default:
                            orderBy = m => m.OrderBy(x => x.DateOfChange);
                            break;
                    }
                }
                // Each switch has a default branch, so orderBy is always assigned by this point.
                return orderBy;
            }
            catch
            {
                //Пробрасываем исключение на верх
                throw;
            }
        }
        #endregion

        #region Справочник
        /// <summary>Возвращает словарь с наименованиями и идентификаторами учебных курсов</summary>
        /// <param name="filialId">Ключ доступа к данным</param>
        /// <param name="availableForLearning">Доступен для обучения</param>
        /// <param name="userName">Логин пользователя открывшего доступ к форме сущности</param>
        /// <param name="term">Подстрока запроса</param>
        public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetProgramsAsync(Guid? filialId, 
            bool? availableForLearning, string userName, string term = "")
        {
            try
            {
                //Считываем идентификатор области данных
                var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
                //Инициируем предикат отбора записей учебных курсов по принадлежности к области данных
                var predicate = GetProgramViewRightPredicate(filialId, userFilialId);
                //Проверяем фильтр по доступности для обучения
                if (availableForLearning != null)
                {
                    // A null filter adds no condition, so courses both open and closed for
                    // learning are returned.
                    predicate = availableForLearning.Value ?
                        predicate.And(x => x.AvailableForLearning) :
                        predicate.And(x => x.AvailableForLearning == false);
                }
                //Считываем коллекцию записей
                var qmName = await _repositoryManager.CourseRepository.GetKeyNamesAsync(predicate, term);
                //Маппим модели данных
                var items = Mapper.ServiceMapper.Mapper.Map<List<TextDto>>(qmName);
                return new EntityResponseDto<IReadOnlyList<TextDto>>(items);
            }
            catch (Exception ex)
            {
                //Регистрации системного сообщения
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DataExchange, OperationType.Read,
                    DebugLevel.ERROR, "Получение списка учебных курсов", ex);
                throw;
            }
        }
        #endregion
        #region Таблица данных

        /// <summary>Возвращает таблицу учебных курсов (программ обучения)</summary>
        /// <param name="search">Набор условий поиска и сортировки</param>
        /// <param name="userName">Логин пользователя открывшего доступ к форме сущности</param>
        public async Task<DataTableResponseDto<CourseTableDto>> GetProgramsAsync(SearchTableDto search, string userName)
        {
            // The rights predicate for the requested area comes first, and the text and date
            // conditions are ANDed onto it. Count and fetch then share the same predicate and
            // ordering.
            try
            {
                //Считываем идентификатор области данных
                var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
                //Инициируем предикат отбора записей учебных курсов
                var predicate = GetProgramViewRightPredicate(search.filialid, userFilialId);

                //Проверяем наличие дополнительных условий поиска
                predicate = predicate.And(GetProgramSearchPredicate(search));
                //Создаем предикат сортировки записей
                var orderBy = GetProgramOrderPredicate(search);
                //Считываем количество записей
                var totalRecords = await _repositoryManager.CourseRepository.CountAsync(predicate);
                //Вычисляем количество страниц
                var totalPages = totalRecords == 0 ? 0 : (int)Math.Ceiling((double)totalRecords / search.rows);
                //Считываем список учебных курсов
                var qmProgram = await _repositoryManager.CourseRepository.GetCoursesAsync(predicate, orderBy,
                    (search.page - 1) * search.rows, search.rows);

                // Paging follows the same rule as the question list: skip (page - 1) * rows, and
                // the page count is rounded up.
                return new DataTableResponseDto<CourseTableDto>(totalPages, search.page, totalRecords,
                    Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<CourseTableDto>>(qmProgram));
            }
            catch (Exception ex)
            {
                //Регистрации системного сообщения
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DataExchange, OperationType.Read,
                    DebugLevel.ERROR, "Получение списка учебных курсов", ex);
                throw;
            }
        }

        #endregion
        #endregion
    }
}
