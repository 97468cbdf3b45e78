/*
 * Builds the designer's course, module and ticket trees and its question tables, and adds or
 * removes question links, all through the shared _repositoryManager. The public tree methods load
 * courses or modules for a programme, map them to CourseTreeDto or UserCourseTreeDto nodes, and
 * fill each node's Children through the private GetCourseModulesAsync or
 * GetExaminationTicketsAsync overloads. The node type and whether a User is passed choose the
 * overload, and the UserCourseTreeDto overloads may also set Allowed and, given a User, Students.
 * The editing methods check arguments, the data area and the caller's edit rights before any
 * write. Every public method logs a failure to SystemLogRepository and rethrows it.
 */
#region Usings

using System.Linq.Expressions;

using AutoMapper;

using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces;
using WE.Domain.Interfaces.Repositories;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.ICorporateReferenceInteraction.Service;
using WE.Services.Interfaces.Business;

#endregion

namespace WE.Services;

/// <summary>
/// Класс, реализующий функциональность сервиса конструктора учебных материалов и тестовых заданий
/// </summary>
internal sealed partial class DesignerService : IDesignerService
{
    #region Получение данных

    #region Учебные модули

    /// <summary>
    /// Метод выполняет выборку записей об учебных модулях
    /// </summary>
    /// <returns>Выбранный перечень элементов</returns>
    /// <exception cref="T:System.Exception">Выбрасывается при нарушении бизнес-логики или ошибке доступа к данным</exception>
    public async Task<DataTableResponseDto<CourseTreeDto>> GetModuleTreeAsync(
        Guid programId)
    {
        // Courses come from ModuleRepository for the programme. A course with no
        // ProgramModuleGraph for its course and settings pair is dropped. The graph supplies the
        // creation and change dates, which are formatted with the "F" full date and time pattern
        // of the current culture.
        try
        {
            var list = new List<CourseTreeDto>();
            var courses = await _repositoryManager.ModuleRepository.GetExtendedDataByProgramIdAsync(programId);
            foreach (var course in courses)
            {
                var graph = await _repositoryManager.ProgramModuleGraphRepository.GetByICourseAndSettingsIdAsync(course.CourseId, course.SettingsId);
                if (graph == null)
                    continue;
                list.Add(new CourseTreeDto
                {
                    FilialCode = course.FilialCode,
                    FilialIndex = course.FilialIndex,
                    FilialName = course.FilialName,
                    FilialId = course.FilialId,

                    ProgramId = programId,
                    CourseId = course.CourseId,
                    Id = course.CourseId,
                    Code = course.CourseCode,
                    CourseCode = course.CourseCode,
                    Index = course.CourseIndex,
                    ShortName = course.CourseShortName,
                    CourseName = course.CourseName,
                    SettingsName = course.SettingsName,
                    CreationDate = graph.CreationDate,
                    CreationDateString = graph.CreationDate.ToString("F"),
                    LastChangeDate = graph.LastChangeDate,
                    LastChangeDateString = graph.LastChangeDate.ToString("F")
                });
            }

            // The root data-area course is found by its CourseId and gets only a Title. The other
            // courses also get a SortOrder prefixed with "0-": for example, code "K1", name
            // "Safety" and settings "Basic" give "0-K1 Safety (Basic)". If several entries share
            // the root CourseId, only the first comes back, because the filter below drops all of
            // them from the tail.
            var root = list.FirstOrDefault(_ => _.CourseId == ReferenceKeys.DataArea.Root);
            if (root is not null)
            {
                root.Title = $"{root.CourseCode} {root.CourseName} ({root.SettingsName})";
                // list holds CourseTreeDto, so this call resolves to the
                // GetCourseModulesAsync(CourseTreeDto?) overload, which fills Children without
                // filtering by data area.
                await GetCourseModulesAsync(root);
            }
            var tail = list.Where(_ => _.CourseId != ReferenceKeys.DataArea.Root).ToList();
            foreach (var item in tail)
            {
                item.Title = $"{item.CourseCode} {item.CourseName} ({item.SettingsName})";
                item.SortOrder = $"0-{item.CourseCode} {item.CourseName} ({item.SettingsName})";
                await GetCourseModulesAsync(item);
            }
            // The root entry, when there is one, is put first, so the caller receives it ahead of
            // the other courses.
            if (root is not null)
                tail.Insert(0, root);
            return new DataTableResponseDto<CourseTreeDto>(tail);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.AreaEdit,
                OperationType.GetData,
                DebugLevel.Error,
                "Получение данных о профессиональных образовательных программах (конструктор тестов)",
                exception);
            throw;
        }
    }

    /// <summary>
    /// Метод выполняет выборку записей об учебных модулях
    /// </summary>
    /// <returns>Выбранный перечень элементов</returns>
    /// <exception cref="T:System.Exception">Выбрасывается при нарушении бизнес-логики или ошибке доступа к данным</exception>
    public async Task<DataTableResponseDto<UserCourseTreeDto>> GetModuleTreeAsync(
        string userName,
        Guid programId)
    {
        try
        {
            // The caller's data area comes from user.CurrentStaff.DataArea. A course is Allowed
            // when its FilialId is null, Guid.Empty or this area.
            var user = await _repositoryManager.UserRepository.GetByUserNameAsync(userName);
            var damId = user.CurrentStaff.DataArea.Id;
            var list = new List<UserCourseTreeDto>();
            var courses = await _repositoryManager.ModuleRepository.GetExtendedDataByProgramIdAsync(programId);
            foreach (var course in courses)
            {
                var graph = await _repositoryManager.ProgramModuleGraphRepository.GetByICourseAndSettingsIdAsync(course.CourseId, course.SettingsId);
                if (graph == null)
                    continue;
                list.Add(new UserCourseTreeDto
                {
                    FilialCode = course.FilialCode,
                    FilialIndex = course.FilialIndex,
                    FilialName = course.FilialName,
                    FilialId = course.FilialId,

                    ProgramId = programId,
                    CourseId = course.CourseId,
                    Id = course.CourseId,
                    Code = course.CourseCode,
                    CourseCode = course.CourseCode,
                    Index = course.CourseIndex,
                    ShortName = course.CourseShortName,
                    CourseName = course.CourseName,
                    SettingsName = course.SettingsName,
                    CreationDate = graph.CreationDate,
                    CreationDateString = graph.CreationDate.ToString("F"),
                    LastChangeDate = graph.LastChangeDate,
                    LastChangeDateString = graph.LastChangeDate.ToString("F"),
                    Allowed = !course.FilialId.HasValue ||
                              course.FilialId.Value.Equals(Guid.Empty) ||
                              course.FilialId.Value.Equals(damId)
                });
            }

            var root = list.FirstOrDefault(_ => _.CourseId == ReferenceKeys.DataArea.Root);
            if (root is not null)
            {
                root.Title = $"{root.CourseCode} {root.CourseName} ({root.SettingsName})";
                // A null user is passed for the root, so its modules get neither Allowed nor
                // Students. The other courses below pass the loaded user and get both.
                await GetCourseModulesAsync(null, root);
            }
            var tail = list.Where(_ => _.CourseId != ReferenceKeys.DataArea.Root).ToList();
            foreach (var item in tail)
            {
                item.Title = $"{item.CourseCode} {item.CourseName} ({item.SettingsName})";
                item.SortOrder = $"0-{item.CourseCode} {item.CourseName} ({item.SettingsName})";
                // This overload also keeps only the modules whose data area matches the course's
                // FilialId, under the rules given at GetCourseModulesAsync.
                await GetCourseModulesAsync(user, item);
            }
            if (root is not null)
                tail.Insert(0, root);
            return new DataTableResponseDto<UserCourseTreeDto>(tail);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.AreaEdit,
                OperationType.GetData,
                DebugLevel.Error,
                "Получение данных о профессиональных образовательных программах (конструктор тестов)",
                exception);
            throw;
        }
    }

    #endregion

    #region Вопросы

    /// <summary>
    /// Метод выполняет выборку записей о вопросах из банка
    /// </summary>
    /// <returns>Выбранный перечень элементов</returns>
    /// <exception cref="T:System.Exception">Выбрасывается при нарушении бизнес-логики или ошибке доступа к данным</exception>
    public async Task<DataTableResponseDto<QuestionTableDto>> GetQuestionsAsync(Guid id)
    {
        try
        {
            // Documents and categories are each loaded once in full and then matched to each
            // question by id with a linear search. A question whose document or category is not
            // found keeps whatever Mapper.Map set.
            var documents = await _repositoryManager.DocumentRepository.GetExtendedDataAsync();
            var categories = await _repositoryManager.QuestionCategoryRepository.GetExtendedDataAsync();
            // ids are the question keys linked to the given id, and GetExtendedDataByListAsync
            // then loads those questions.
            var ids = await _repositoryManager.QuestionIdRepository.GetItemsByIdOfQuestionAsync(id);
            var list = await _repositoryManager.QuestionRepository.GetExtendedDataByListAsync(ids);
            var items = new List<QuestionTableDto>();
            foreach (var item in list)
            {
                var dto = new QuestionTableDto();
                Mapper.Map(item, dto);
                var document = documents.FirstOrDefault(_ => _.DocumentId.Equals(item.DocumentId));
                if (document is not null)
                    dto.Document = document.DocumentShortName;
                var category = categories.FirstOrDefault(_ => _.QuestionCategoryId.Equals(item.QuestionCategoryId));
                // A category that is found but has a null name becomes an empty string, while a
                // missing category leaves the mapped value unchanged.
                if (category is not null)
                    dto.Category = category.QuestionCategoryName ?? string.Empty;
                // QuestionInfo carries the question key as text: "id:" followed by the Guid.
                dto.QuestionInfo = new StringValueDto($"id:{item.QuestionId}");
                items.Add(dto);
            }
            return new DataTableResponseDto<QuestionTableDto>(items);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.UserControl,
                OperationType.GetData,
                DebugLevel.Error,
                "Получение данных о тестовых заданиях, включённых в состав учебного модуля",
                exception);
            throw;
        }
    }

    #endregion

    #region Учебные курсы

    /// <summary>
    /// Метод выполняет выборку записей об учебных курсах
    /// </summary>
    /// <returns>Выбранный перечень элементов</returns>
    /// <exception cref="T:System.Exception">Выбрасывается при нарушении бизнес-логики или ошибке доступа к данным</exception>
    public async Task<DataTableResponseDto<CourseTreeDto>> GetCourseTreeAsync(
        Guid programId)
    {
        try
        {
            // The programme's FilialId decides which courses are shown. With no data area, only
            // courses without one (null or Guid.Empty) pass. With a non-empty data area, only
            // courses that have one pass. With Guid.Empty, every course passes. Only the presence
            // of an area is tested, so a programme in area A still shows a course in area B.
            var program = await _repositoryManager.ProfessionalEducationProgramRepository.GetExtendedDataByIdAsync(programId);
            var aac = program.FilialId;
            var list = new List<CourseTreeDto>();
            var courses = await _repositoryManager.CourseRepository.GetExtendedDataByProgramIdAsync(programId);
            foreach (var course in courses)
            {
                if (aac is null)
                {
                    if (course.FilialId.HasValue && !course.FilialId.Equals(Guid.Empty))
                        continue;
                }
                else if (!aac.Equals(Guid.Empty))
                {
                    if (course.FilialId is null || course.FilialId.Equals(Guid.Empty))
                        continue;
                }

                // A root target discipline course is added with only a Title and no ticket
                // children. Every other course also gets a SortOrder prefixed with "0-" and its
                // examination tickets.
                if (course.DisciplineId.Equals(ReferenceKeys.TargetDisciplines.Root))
                {
                    var root = new CourseTreeDto();
                    Mapper.Map(course, root);
                    root.Title = $"{root.DisciplineCode} {root.DisciplineName}";
                    list.Add(root);
                    continue;
                }

                var half = new CourseTreeDto();
                Mapper.Map(course, half);
                half.Title = $"{half.DisciplineCode} {half.DisciplineName}";
                half.SortOrder = $"0-{half.DisciplineCode} {half.DisciplineName}";
                // half is a CourseTreeDto, so this call resolves to the
                // GetExaminationTicketsAsync(CourseTreeDto?) overload, which sets no flags on the
                // tickets.
                if (!course.DisciplineId.Equals(ReferenceKeys.TargetDisciplines.Root))
                    await GetExaminationTicketsAsync(half);
                list.Add(half);
            }

            return new DataTableResponseDto<CourseTreeDto>(list);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.AreaEdit,
                OperationType.GetData,
                DebugLevel.Error,
                "Получение данных о профессиональных образовательных курсах",
                exception);
            throw;
        }
    }

    /// <summary>
    /// Метод выполняет выборку записей об учебных курсах
    /// </summary>
    /// <returns>Выбранный перечень элементов</returns>
    /// <exception cref="T:System.Exception">Выбрасывается при нарушении бизнес-логики или ошибке доступа к данным</exception>
    public async Task<DataTableResponseDto<UserCourseTreeDto>> GetCourseTreeAsync(
        string userName,
        Guid programId)
    {
        try
        {
            // Unlike the programme-only overload, no course is filtered out by data area here.
            // Instead, each non-root course gets Allowed, which is true when its FilialId is null,
            // Guid.Empty or the user's current data area.
            var user = await _repositoryManager.UserRepository.GetByUserNameAsync(userName);
            var damId = user.CurrentStaff.DataArea.Id;
            var list = new List<UserCourseTreeDto>();
            var courses = await _repositoryManager.CourseRepository.GetExtendedDataByProgramIdAsync(programId);
            foreach (var course in courses)
            {
                // Root-discipline courses are added with only Title set, so Allowed keeps its
                // default and they get no ticket children.
                if (course.DisciplineId.Equals(ReferenceKeys.TargetDisciplines.Root))
                {
                    var root = new UserCourseTreeDto();
                    Mapper.Map(course, root);
                    root.Title = $"{root.DisciplineCode} {root.DisciplineName}";

                    list.Add(root);
                    continue;
                }

                var half = new UserCourseTreeDto();
                Mapper.Map(course, half);
                half.Title = $"{half.DisciplineCode} {half.DisciplineName}";
                half.SortOrder = $"0-{half.DisciplineCode} {half.DisciplineName}";
                half.Allowed = !course.FilialId.HasValue ||
                               course.FilialId.Value.Equals(Guid.Empty) ||
                               course.FilialId.Value.Equals(damId);
                // The user is passed on, so each ticket child gets Allowed, checked against
                // user.CurrentStaff.DataAreaId, and a Students flag.
                if (!course.DisciplineId.Equals(ReferenceKeys.TargetDisciplines.Root))
                    await GetExaminationTicketsAsync(user, half);
                list.Add(half);
            }
            return new DataTableResponseDto<UserCourseTreeDto>(list);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.AreaEdit,
                OperationType.GetData,
                DebugLevel.Error,
                "Получение данных о профессиональных образовательных курсах",
                exception);
            throw;
        }
    }

    #endregion

    #region Тестовые задания

    /// <summary>
    /// Метод выполняет выборку записей о элементах упорядочения тестов
    /// </summary>
    /// <returns>Выбранный перечень элементов</returns>
    /// <exception cref="T:System.Exception">Выбрасывается при нарушении бизнес-логики или ошибке доступа к данным</exception>
    public async Task<DataTableResponseDto<Vrtx>> GetVrtxesAsync(Guid sequenceOptionId, SearchTableDto search, Guid sequenceTaskId)
    { 
        try
        {
            // All filtering, paging, sorting and graph loading happen in
            // BuildDataTestQuestionFluent. Total is the count of all matching items, not just this
            // page. Adjacency is the parsed graph, or its default when no graph was found.
            var items = await BuildDataTestQuestionFluent(sequenceOptionId, search, sequenceTaskId);

            return new DataTableResponseDto<Vrtx>(items.Array, items.Total) { Adjacency = items.Adjacency };
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.UserControl,
                OperationType.GetData,
                DebugLevel.Error,
                $"Получение данных о заданиях (тесте) идентификатор: {sequenceTaskId}",
                exception);
            throw;
        }
    }

    #endregion

    #endregion

    #region Работа с учебными модулями

    /// <summary>
    /// Метод выполняет добавление тестовых заданий в учебный модуль
    /// </summary>
    /// <param name="moduleid">Идентификатор учебного модуля</param>
    /// <param name="documentid">Идентификатор учебного документа</param>
    /// <param name="ids">Идентификаторы вопросов</param>
    /// <returns>Задачу завершения операции</returns>
    /// <exception cref="T:System.ArgumentException">Выбрасывается при получении некорректных аргументов</exception>
    /// <exception cref="T:System.Exception">Выбрасывается при нарушении бизнес-логики или ошибке доступа к данным</exception>
    public async Task AddQuestionToModuleAsync(
        string userName,
        Guid moduleid,
        Guid documentid,
        Guid[] ids)
    {
        try
        {
            // The checks run in this order: ids is not empty, the module exists, the module is not
            // in the root data area, the module has a data area, and the caller may edit that
            // area. Any failure throws before anything is written.
            if (ids.Length == 0)
                throw new ArgumentException("Полученный список ключей пуст");
            var x = await _repositoryManager.ModuleRepository.GetAsync(moduleid);
            if (x is null)
                throw new Exception("Запись не найдена");
            // A module in the root area fails this check, and one with no data area or Guid.Empty
            // fails the next. Only modules in a concrete, non-root area reach the rights lookup.
            if (x.FilialId.HasValue && x.FilialId.Value.Equals(ReferenceKeys.DataArea.Root))
                throw new Exception(
                    "Добавление тестовых заданий в состав учебной единицы модуля корневой области данных запрещено");
            if (x.FilialId is null || x.FilialId.Equals(Guid.Empty))
                throw new Exception("Не удалось определить принадлежность учебного модуля к области данных");
            var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, x.FilialId);
            if (rights is null || !rights.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            // One ModuleQuestion is built for each element of ids, duplicates included, and each
            // is stamped with the rights' ProfileName.
            var list = new List<ModuleQuestion>();
            foreach (var questionId in ids)
                list.Add(new ModuleQuestion(moduleid, documentid, questionId, rights.ProfileName));
            await _repositoryManager.ModuleQuestionRepository.AddAsync(list);
            // After the links are stored, the module itself is stamped with the same profile and
            // saved. If AddAsync throws, control goes to the catch and the module is not updated.
            x.Update(rights.ProfileName);
            await _repositoryManager.ModuleRepository.UpdateAsync(x);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.AreaEdit,
                OperationType.Update,
                DebugLevel.Error,
                "Добавление тестовых заданий в учебный модуль",
                exception);
            throw;
        }
    }

    /// <summary>
    /// Метод выполняет удаление тестовых заданий из учебного модуля
    /// </summary>
    /// <param name="moduleid">Идентификатор учебного модуля</param>
    /// <param name="documentid">Идентификатор учебного документа</param>
    /// <param name="ids">Идентификаторы вопросов</param>
    /// <returns>Задачу завершения операции</returns>
    /// <exception cref="T:System.ArgumentException">Выбрасывается при получении некорректных аргументов</exception>
    /// <exception cref="T:System.Exception">Выбрасывается при нарушении бизнес-логики или ошибке доступа к данным</exception>
    public async Task RemoveQuestionFromModuleAsync(
        string userName,
        Guid moduleid,
        Guid documentid,
        Guid[] ids)
    {
        try
        {
            // The guards are the same as in AddQuestionToModuleAsync. The removal is delegated to
            // RemoveFromModuleAsync for the module, document and key list, and the module is
            // stamped afterwards.
            if (ids.Length == 0)
                throw new ArgumentException("Полученный список ключей пуст");
            var x = await _repositoryManager.ModuleRepository.GetAsync(moduleid);
            if (x is null)
                throw new Exception("Запись не найдена");
            if (x.FilialId.HasValue && x.FilialId.Value.Equals(ReferenceKeys.DataArea.Root))
                throw new Exception(
                    "Удаление тестовых заданий из состава учебной единицы модуля корневой области данных запрещено");
            if (x.FilialId is null || x.FilialId.Equals(Guid.Empty))
                throw new Exception("Не удалось определить принадлежность учебного модуля к области данных");
            var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, x.FilialId);
            if (rights is null || !rights.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            await _repositoryManager.ModuleQuestionRepository.RemoveFromModuleAsync(moduleid, documentid, ids);
            x.Update(rights.ProfileName);
            await _repositoryManager.ModuleRepository.UpdateAsync(x);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.AreaEdit,
                OperationType.Update,
                DebugLevel.Error,
                "Удаление тестовых заданий из состава учебного модуля",
                exception);
            throw;
        }
    }

    #endregion

    #region Работа с билетами учебного курса

    /// <summary>
    /// Метод выполняет удаление тестовых заданий из билета учебного курса
    /// </summary>
    /// <param name="ticketid">Идентификатор билета</param>
    /// <param name="ids">Идентификаторы вопросов</param>
    /// <returns>Задачу завершения операции</returns>
    /// <exception cref="T:System.ArgumentException">Выбрасывается при получении некорректных аргументов</exception>
    /// <exception cref="T:System.Exception">Выбрасывается при нарушении бизнес-логики или ошибке доступа к данным</exception>
    public async Task RemoveQuestionFromTicketAsync(
        string userName,
        Guid ticketid,
        Guid[] ids)
    {
        try
        {
            // Only the ticket's data-area key is read, not the ticket itself. A root-area key is
            // refused first and then a missing or empty one, so the rights check only ever sees a
            // concrete, non-root area.
            if (ids.Length == 0)
                throw new ArgumentException("Полученный список ключей пуст");
            var x = await _repositoryManager.TicketRepository.GetFilialIdAsync(ticketid);
            if (x is not null && x.Equals(ReferenceKeys.DataArea.Root))
                throw new Exception(
                    "Удаление тестовых заданий из билета учебного курса корневой области данных запрещено");
            if (x is null || x.Equals(Guid.Empty))
                throw new Exception("Не удалось определить принадлежность билета к области данных");
            var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, x);
            if (rights is null || !rights.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            // Only the links are removed. No change stamp or count is written for the ticket
            // itself.
            await _repositoryManager.TicketQuestionRepository.RemoveFromTicketAsync(ticketid, ids);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.AreaEdit,
                OperationType.Update,
                DebugLevel.Error,
                "Удаление тестовых заданий из состава учебного модуля",
                exception);
            throw;
        }
    }

    #endregion

    #region Вспомогательные методы

    /// <summary>
    /// Метод рекурсивно получает данные об учебных модулях
    /// </summary>
    /// <param name="parent">Узел верхнего уровня</param>
    /// <returns>Задачу завершения операции</returns>
    private async Task GetCourseModulesAsync(User? user, UserCourseTreeDto? parent)
    {
        // A null parent returns at once, with no repository call and no change to any node.
        if (parent is null)
        {
            await Task.CompletedTask;
            return;
        }

        // Modules are filtered by the parent's FilialId. A module with no data area or Guid.Empty
        // is kept only when the parent has none (null or Guid.Empty). A module with a data area is
        // kept only when that area equals the parent's. For example, a parent in area A keeps
        // modules in A and drops modules in B and shared ones, while a parent with no area keeps
        // the shared modules and drops A and B.
        var aac = parent.FilialId;
        var modulelist = new List<UserCourseTreeDto>();
        var modules = await _repositoryManager.ModuleRepository.GetExtendedDataAsync(parent.CourseId, parent.SettingsId);
        foreach (var module in modules)
        {
            // Rows without a ModuleId are skipped. Children is always replaced with a new list,
            // which is empty when nothing passes.
            if (!module.ModuleId.HasValue)
                continue;
            if (!module.FilialId.HasValue)
            {
                if (aac is not null && !aac.Equals(Guid.Empty))
                    continue;
            }
            else if (module.FilialId.Equals(Guid.Empty))
            {
                if (aac is not null && !aac.Equals(Guid.Empty))
                    continue;
            }
            else
            {
                if (aac is null || !module.FilialId.Value.Equals(aac.Value))
                    continue;
            }
            // Code joins the course code and the module index with a hyphen, so course "K1" and
            // index "3" give "K1-3". Dates use the fixed dd.MM.yyyy pattern rather than the "F"
            // pattern used at the course level.
            var child = new UserCourseTreeDto
            {
                FilialCode = module.FilialCode,
                FilialIndex = module.FilialIndex,
                FilialName = module.FilialName,
                FilialId = module.FilialId,
                ProgramId = module.ProgramId,

                CourseId = module.CourseId,
                SettingsId = module.SettingsId,
                IcCount = module.IcCount,
                FcCount = module.FcCount,
                DisciplineId = module.DisciplineId,
                DisciplineCode = module.DisciplineCode,
                DisciplineIndex = module.DisciplineIndex,
                DisciplineName = module.DisciplineName,
                Weight = module.Weight,

                ModuleId = module.ModuleId,
                Code = $"{module.CourseCode}-{ module.ModuleIndex}",
                ModuleCode = module.ModuleCode,
                ModuleIndex = module.ModuleIndex,
                ModuleShortName = module.ModuleShortName,
                ModuleName = module.ModuleName,
                Title = $"{module.ModuleIndex} {module.ModuleName}",
                Size = module.Size,
                Units = module.Units,
                TeacherId = module.TeacherId,
                TeacherTabNumber = module.TeacherTabNumber,
                TeacherGaKsoId = module.TeacherGaKsoId,
                TeacherLastName = module.TeacherLastName,
                TeacherFirstName = module.TeacherFirstName,
                TeacherMiddleName = module.TeacherMiddleName,
                CreationDate = module.CreationDate,
                CreationDateString = module.CreationDate.ToString("dd.MM.yyyy"),
                LastChangeDate = module.LastChangeDate,
                LastChangeDateString = module.LastChangeDate.ToString("dd.MM.yyyy")
            };
            // Allowed compares the module's area with user.CurrentStaff.DataAreaId. Students is
            // true when any of the user's StudentGroups has a ModuleGroupId equal to this module's
            // id. With a null user, both stay at their defaults.
            if (user is not null)
            {
                child.Allowed = !module.FilialId.HasValue
                                || module.FilialId.Value.Equals(Guid.Empty)
                                || module.FilialId.Value.Equals(user.CurrentStaff.DataAreaId);
                child.Students = user.StudentGroups.Any() &&
                                 user.StudentGroups.Any(_ => _.ModuleGroupId == child.ModuleId);
            }
            modulelist.Add(child);
        }

        // Recursion happens only under a root target discipline parent. Its children whose
        // discipline is also the root are expanded by their own CourseId and SettingsId, with the
        // same user, and each is filtered by that child's own FilialId.
        parent.Children = modulelist;
        if (parent.DisciplineId.Equals(ReferenceKeys.TargetDisciplines.Root))
        {
            foreach (var item in parent.Children)
            {
                if (item.DisciplineId.HasValue && item.DisciplineId.Value.Equals(ReferenceKeys.TargetDisciplines.Root))
                    await GetCourseModulesAsync(user, item);
            }
        }
    }

    /// <summary>
    /// Метод рекурсивно получает данные об учебных модулях
    /// </summary>
    /// <param name="parent">Узел верхнего уровня</param>
    /// <returns>Задачу завершения операции</returns>
    private async Task GetCourseModulesAsync(UserCourseTreeDto? parent)
    {
        if (parent is null)
        {
            await Task.CompletedTask;
            return;
        }

        // The data-area filter matches the User overload. The difference is that Allowed is set
        // for every child and compared with parent.DamId, which is taken from the parent node
        // instead of a loaded user, and Students is never set.
        var aac = parent.FilialId;
        var modulelist = new List<UserCourseTreeDto>();
        var modules = await _repositoryManager.ModuleRepository.GetExtendedDataAsync(parent.CourseId, parent.SettingsId);
        foreach (var module in modules)
        {
            if (!module.ModuleId.HasValue)
                continue;

            if (!module.FilialId.HasValue)
            {
                if (aac is not null && !aac.Equals(Guid.Empty))
                    continue;
            }
            else if (module.FilialId.Equals(Guid.Empty))
            {
                if (aac is not null && !aac.Equals(Guid.Empty))
                    continue;
            }
            else
            {
                if (aac is null || !module.FilialId.Value.Equals(aac.Value))
                    continue;
            }

            var child = new UserCourseTreeDto
            {
                FilialCode = module.FilialCode,
                FilialIndex = module.FilialIndex,
                FilialName = module.FilialName,
                FilialId = module.FilialId,
                ProgramId = module.ProgramId,

                CourseId = module.CourseId,
                SettingsId = module.SettingsId,
                IcCount = module.IcCount,
                FcCount = module.FcCount,
                DisciplineId = module.DisciplineId,
                DisciplineCode = module.DisciplineCode,
                DisciplineIndex = module.DisciplineIndex,
                DisciplineName = module.DisciplineName,
                Weight = module.Weight,

                ModuleId = module.ModuleId,
                Code = $"{module.CourseCode}-{module.ModuleIndex}",
                ModuleCode = module.ModuleCode,
                ModuleIndex = module.ModuleIndex,
                ModuleShortName = module.ModuleShortName,
                ModuleName = module.ModuleName,
                Title = $"{module.ModuleIndex} {module.ModuleName}",
                Size = module.Size,
                Units = module.Units,
                TeacherId = module.TeacherId,
                TeacherTabNumber = module.TeacherTabNumber,
                TeacherGaKsoId = module.TeacherGaKsoId,
                TeacherLastName = module.TeacherLastName,
                TeacherFirstName = module.TeacherFirstName,
                TeacherMiddleName = module.TeacherMiddleName,
                CreationDate = module.CreationDate,
                CreationDateString = module.CreationDate.ToString("dd.MM.yyyy"),
                LastChangeDate = module.LastChangeDate,
                LastChangeDateString = module.LastChangeDate.ToString("dd.MM.yyyy"),
                Allowed = !module.FilialId.HasValue
                          || module.FilialId.Value.Equals(Guid.Empty)
                          || module.FilialId.Value.Equals(parent.DamId)
            };
            modulelist.Add(child);
        }

        parent.Children = modulelist;
        // The recursion uses this same overload, so nested children are judged against their own
        // parent's DamId.
        if (parent.DisciplineId.Equals(ReferenceKeys.TargetDisciplines.Root))
        {
            foreach (var item in parent.Children)
            {
                if (item.DisciplineId.HasValue && item.DisciplineId.Value.Equals(ReferenceKeys.TargetDisciplines.Root))
                    await GetCourseModulesAsync(item);
            }
        }
    }

    /// <summary>
    /// Метод рекурсивно получает данные об учебных модулях
    /// </summary>
    /// <param name="parent">Узел верхнего уровня</param>
    /// <returns>Задачу завершения операции</returns>
    private async Task GetCourseModulesAsync(User? user, CourseTreeDto? parent)
    {
        if (parent is null)
        {
            await Task.CompletedTask;
            return;
        }

        // No data-area filter is applied here. Every module with a ModuleId becomes a child, and
        // Code is taken directly from ModuleCode instead of being composed.
        var modulelist = new List<CourseTreeDto>();
        var modules = await _repositoryManager.ModuleRepository.GetExtendedDataAsync(parent.CourseId, parent.SettingsId);
        foreach (var module in modules)
        {
            if (!module.ModuleId.HasValue)
                continue;
            var child = new CourseTreeDto
            {
                FilialCode = module.FilialCode,
                FilialIndex = module.FilialIndex,
                FilialName = module.FilialName,
                FilialId = module.FilialId,
                ProgramId = module.ProgramId,

                CourseId = module.CourseId,
                SettingsId = module.SettingsId,
                IcCount = module.IcCount,
                FcCount = module.FcCount,
                DisciplineId = module.DisciplineId,
                DisciplineCode = module.DisciplineCode,
                DisciplineIndex = module.DisciplineIndex,
                DisciplineName = module.DisciplineName,
                Weight = module.Weight,

                ModuleId = module.ModuleId,
                Code = module.ModuleCode,
                ModuleCode = module.ModuleCode,
                ModuleIndex = module.ModuleIndex,
                ModuleShortName = module.ModuleShortName,
                ModuleName = module.ModuleName,
                Title = $"{module.ModuleIndex} {module.ModuleName}",
                Size = module.Size,
                Units = module.Units,
                TeacherId = module.TeacherId,
                TeacherTabNumber = module.TeacherTabNumber,
                TeacherGaKsoId = module.TeacherGaKsoId,
                TeacherLastName = module.TeacherLastName,
                TeacherFirstName = module.TeacherFirstName,
                TeacherMiddleName = module.TeacherMiddleName,
                CreationDate = module.CreationDate,
                CreationDateString = module.CreationDate.ToString("dd.MM.yyyy"),
                LastChangeDate = module.LastChangeDate,
                LastChangeDateString = module.LastChangeDate.ToString("dd.MM.yyyy")
            };
            modulelist.Add(child);
        }

        parent.Children = modulelist;
        if (parent.DisciplineId.Equals(ReferenceKeys.TargetDisciplines.Root))
        {
            foreach (var item in parent.Children)
            {
                if (item.DisciplineId.HasValue && item.DisciplineId.Value.Equals(ReferenceKeys.TargetDisciplines.Root))
                    await GetCourseModulesAsync(user, item);
            }
        }
    }

    /// <summary>
    /// Метод рекурсивно получает данные об учебных модулях
    /// </summary>
    /// <param name="parent">Узел верхнего уровня</param>
    /// <returns>Задачу завершения операции</returns>
    private async Task GetCourseModulesAsync(CourseTreeDto? parent)
    {
        if (parent is null)
        {
            await Task.CompletedTask;
            return;
        }

        // Called by the programme-only GetModuleTreeAsync. Like the overload above, it keeps every
        // module with a ModuleId, but Code is composed as the course code, a hyphen and the module
        // index.
        var modulelist = new List<CourseTreeDto>();
        var modules = await _repositoryManager.ModuleRepository.GetExtendedDataAsync(parent.CourseId, parent.SettingsId);
        foreach (var module in modules)
        {
            if (!module.ModuleId.HasValue)
                continue;

            var child = new CourseTreeDto
            {
                FilialCode = module.FilialCode,
                FilialIndex = module.FilialIndex,
                FilialName = module.FilialName,
                FilialId = module.FilialId,
                ProgramId = module.ProgramId,

                CourseId = module.CourseId,
                SettingsId = module.SettingsId,
                IcCount = module.IcCount,
                FcCount = module.FcCount,
                DisciplineId = module.DisciplineId,
                DisciplineCode = module.DisciplineCode,
                DisciplineIndex = module.DisciplineIndex,
                DisciplineName = module.DisciplineName,
                Weight = module.Weight,

                ModuleId = module.ModuleId,
                Code = $"{module.CourseCode}-{module.ModuleIndex}",
                ModuleCode = module.ModuleCode,
                ModuleIndex = module.ModuleIndex,
                ModuleShortName = module.ModuleShortName,
                ModuleName = module.ModuleName,
                Title = $"{module.ModuleIndex} {module.ModuleName}",
                Size = module.Size,
                Units = module.Units,
                TeacherId = module.TeacherId,
                TeacherTabNumber = module.TeacherTabNumber,
                TeacherGaKsoId = module.TeacherGaKsoId,
                TeacherLastName = module.TeacherLastName,
                TeacherFirstName = module.TeacherFirstName,
                TeacherMiddleName = module.TeacherMiddleName,
                CreationDate = module.CreationDate,
                CreationDateString = module.CreationDate.ToString("dd.MM.yyyy"),
                LastChangeDate = module.LastChangeDate,
                LastChangeDateString = module.LastChangeDate.ToString("dd.MM.yyyy")
            };
            modulelist.Add(child);
        }

        parent.Children = modulelist;
        if (parent.DisciplineId.Equals(ReferenceKeys.TargetDisciplines.Root))
        {
            foreach (var item in parent.Children)
            {
                if (item.DisciplineId.HasValue && item.DisciplineId.Value.Equals(ReferenceKeys.TargetDisciplines.Root))
                    await GetCourseModulesAsync(item);
            }
        }
    }

    /// <summary>
    /// Метод получает данные о билетах итогового контроля
    /// </summary>
    /// <param name="parent">Узел верхнего уровня</param>
    /// <returns>Задачу завершения операции</returns>
    private async Task GetExaminationTicketsAsync(User? user, UserCourseTreeDto? parent)
    {
        if (parent is null)
        {
            await Task.CompletedTask;
            return;
        }
        // Tickets are loaded for the parent's CourseId and the InclusiveInModule ticket key. They
        // become leaf children, since no recursion follows, and they replace any Children already
        // on the parent.
        var inclusiveInModule = ReferenceKeys.ExaminationTicket.InclusiveInModule;
        var items = await _repositoryManager.TicketRepository.GetExtendedDataAsync(parent.CourseId, inclusiveInModule);
        var ticketlist = new List<UserCourseTreeDto>();
        foreach (var item in items)
        {
            // Code is the course code, a hyphen and the ticket index, so "K1" and "2" give "K1-2".
            // Count is copied as loaded.
            var child = new UserCourseTreeDto
            {
                FilialCode = item.FilialCode,
                FilialIndex = item.FilialIndex,
                FilialName = item.FilialName,
                FilialId = item.FilialId,
                ProgramId = item.ProgramId,

                CourseId = item.CourseId,
                SettingsId = item.SettingsId,
                IcCount = item.IcCount,
                FcCount = item.FcCount,
                DisciplineId = item.DisciplineId,
                DisciplineCode = item.DisciplineCode,
                DisciplineIndex = item.DisciplineIndex,
                DisciplineName = item.DisciplineName,
                Weight = item.Weight,

                Code = $"{item.CourseCode}-{item.TicketIndex}",
                TypeId = item.TypeId,
                TicketId = item.TicketId,
                TicketIndex = item.TicketIndex,
                TicketName = item.TicketName,
                Title = $"{item.TicketIndex} {item.TicketName}",
                Count = item.Count,
                CreationDate = item.CreationDate,
                CreationDateString = item.CreationDate.ToString("dd.MM.yyyy"),
                LastChangeDate = item.LastChangeDate,
                LastChangeDateString = item.LastChangeDate.ToString("dd.MM.yyyy")
            };
            // When a user is given, Allowed follows the same rule as for modules, and Students is
            // computed from the user's StudentGroups the same way.
            if (user is not null)
            {
                child.Allowed = !item.FilialId.HasValue
                                || item.FilialId.Value.Equals(Guid.Empty)
                                || item.FilialId.Value.Equals(user.CurrentStaff.DataAreaId);
                child.Students = user.StudentGroups.Any() &&
                                 user.StudentGroups.Any(_ => _.ModuleGroupId == child.ModuleId);
            }

            ticketlist.Add(child);
        }

        parent.Children = ticketlist;
    }

    /// <summary>
    /// Метод получает данные о билетах итогового контроля
    /// </summary>
    /// <param name="parent">Узел верхнего уровня</param>
    /// <returns>Задачу завершения операции</returns>
    private async Task GetExaminationTicketsAsync(UserCourseTreeDto? parent)
    {
        if (parent is null)
        {
            await Task.CompletedTask;
            return;
        }
        
        // Allowed is set for each ticket by comparing it with parent.DamId, and it is true for
        // tickets with no data area or Guid.Empty.
        var inclusiveInModule = ReferenceKeys.ExaminationTicket.InclusiveInModule;
        var items =
            await _repositoryManager.TicketRepository.GetExtendedDataAsync(parent.CourseId, inclusiveInModule);
        var ticketlist = new List<UserCourseTreeDto>();
        foreach (var item in items)
        {
            var child = new UserCourseTreeDto
            {
                FilialCode = item.FilialCode,
                FilialIndex = item.FilialIndex,
                FilialName = item.FilialName,
                FilialId = item.FilialId,
                ProgramId = item.ProgramId,

                CourseId = item.CourseId,
                SettingsId = item.SettingsId,
                IcCount = item.IcCount,
                FcCount = item.FcCount,
                DisciplineId = item.DisciplineId,
                DisciplineCode = item.DisciplineCode,
                DisciplineIndex = item.DisciplineIndex,
                DisciplineName = item.DisciplineName,
                Weight = item.Weight,

                Code = $"{item.CourseCode}-{item.TicketIndex}",
                TypeId = item.TypeId,
                TicketId = item.TicketId,
                TicketIndex = item.TicketIndex,
                TicketName = item.TicketName,
                Title = $"{item.TicketIndex} {item.TicketName}",
                Count = item.Count,
                CreationDate = item.CreationDate,
                CreationDateString = item.CreationDate.ToString("dd.MM.yyyy"),
                LastChangeDate = item.LastChangeDate,
                LastChangeDateString = item.LastChangeDate.ToString("dd.MM.yyyy"),
                Allowed = !item.FilialId.HasValue
                          || item.FilialId.Value.Equals(Guid.Empty)
                          || item.FilialId.Value.Equals(parent.DamId)
            };
            ticketlist.Add(child); 
        }

        parent.Children = ticketlist;
    }

    /// <summary>
    /// Метод получает данные о билетах итогового контроля
    /// </summary>
    /// <param name="parent">Узел верхнего уровня</param>
    /// <returns>Задачу завершения операции</returns>
    private async Task GetExaminationTicketsAsync(User? user, CourseTreeDto? parent)
    {
        if (parent is null)
        {
            await Task.CompletedTask;
            return;
        }

        // The CourseTreeDto ticket overloads use the bare TicketIndex as Code. This variant adds
        // Allowed and Students only when a user is given.
        var inclusiveInModule = ReferenceKeys.ExaminationTicket.InclusiveInModule;
        var items = await _repositoryManager.TicketRepository.GetExtendedDataAsync(parent.CourseId, inclusiveInModule);
        var ticketlist = new List<CourseTreeDto>();
        foreach (var item in items)
        {
            var child = new CourseTreeDto
            {
                FilialCode = item.FilialCode,
                FilialIndex = item.FilialIndex,
                FilialName = item.FilialName,
                FilialId = item.FilialId,
                ProgramId = item.ProgramId,

                CourseId = item.CourseId,
                SettingsId = item.SettingsId,
                IcCount = item.IcCount,
                FcCount = item.FcCount,
                DisciplineId = item.DisciplineId,
                DisciplineCode = item.DisciplineCode,
                DisciplineIndex = item.DisciplineIndex,
                DisciplineName = item.DisciplineName,
                Weight = item.Weight,

                Code = item.TicketIndex,
                TypeId = item.TypeId,
                TicketId = item.TicketId,
                TicketIndex = item.TicketIndex,
                TicketName = item.TicketName,
                Title = $"{item.TicketIndex} {item.TicketName}",
                Count = item.Count,
                CreationDate = item.CreationDate,
                CreationDateString = item.CreationDate.ToString("dd.MM.yyyy"),
                LastChangeDate = item.LastChangeDate,
                LastChangeDateString = item.LastChangeDate.ToString("dd.MM.yyyy")
            };
            if (user is not null)
            {
                child.Allowed = !item.FilialId.HasValue
                                || item.FilialId.Value.Equals(Guid.Empty)
                                || item.FilialId.Value.Equals(user.CurrentStaff.DataAreaId);
                child.Students = user.StudentGroups.Any() &&
                                 user.StudentGroups.Any(_ => _.ModuleGroupId == child.ModuleId);
            }
            ticketlist.Add(child);
        }

        parent.Children = ticketlist;
    }

    /// <summary>
    /// Метод получает данные о билетах итогового контроля
    /// </summary>
    /// <param name="parent">Узел верхнего уровня</param>
    /// <returns>Задачу завершения операции</returns>
    private async Task GetExaminationTicketsAsync(CourseTreeDto? parent)
    {
        if (parent is null)
        {
            await Task.CompletedTask;
            return;
        }

        // This is the variant used by the programme-only GetCourseTreeAsync. It sets no flags and
        // only copies the loaded fields.
        var inclusiveInModule = ReferenceKeys.ExaminationTicket.InclusiveInModule;
        var items =
            await _repositoryManager.TicketRepository.GetExtendedDataAsync(parent.CourseId, inclusiveInModule);
        var ticketlist = new List<CourseTreeDto>();
        foreach (var item in items)
        {
            var child = new CourseTreeDto
            {
                FilialCode = item.FilialCode,
                FilialIndex = item.FilialIndex,
                FilialName = item.FilialName,
                FilialId = item.FilialId,
                ProgramId = item.ProgramId,

                CourseId = item.CourseId,
                SettingsId = item.SettingsId,
                IcCount = item.IcCount,
                FcCount = item.FcCount,
                DisciplineId = item.DisciplineId,
                DisciplineCode = item.DisciplineCode,
                DisciplineIndex = item.DisciplineIndex,
                DisciplineName = item.DisciplineName,
                Weight = item.Weight,

                Code = item.TicketIndex,
                TypeId = item.TypeId,
                TicketId = item.TicketId,
                TicketIndex = item.TicketIndex,
                TicketName = item.TicketName,
                Title = $"{item.TicketIndex} {item.TicketName}",
                Count = item.Count,
                CreationDate = item.CreationDate,
                CreationDateString = item.CreationDate.ToString("dd.MM.yyyy"),
                LastChangeDate = item.LastChangeDate,
                LastChangeDateString = item.LastChangeDate.ToString("dd.MM.yyyy")
            };
            
            ticketlist.Add(child); 
        }

        parent.Children = ticketlist;
    }

    /// <summary>
    /// Метод выполняет выборку записей о заданиях(тесте) итогового контроля
    /// </summary>
    /// <returns>Выбранный перечень элементов</returns>
    private async Task<(List<Vrtx> Array, int Total, AdjacencyList Adjacency)> BuildDataTestQuestionFluent(Guid sequenceOptionId, SearchTableDto search, Guid sequenceTaskId)
    {
        // The option's LastChangeDate is passed to AllEntityChangesExpression, which receives the
        // condition list by ref and may add filters to the base SequenceOptionId condition. The
        // count query and the page query below both use the resulting list.
        var option = await _repositoryManager.SequenceOptionRepository.GetAsync(sequenceOptionId);
        var exprs = new List<Expression<Func<SequenceTestItem, bool>>>
        {
            x => x.SequenceOptionId == sequenceOptionId
        };
        _repositoryManager.SequenceTestItemRepository.AllEntityChangesExpression(ref exprs, option.LastChangeDate);
        // sort starts null, and AddSorting fills it from search with Ordinal as the key
        // expression.
        Func<IQueryable<SequenceTestItem>, IOrderedQueryable<SequenceTestItem>> sort = null;
        DataTableResponseDto<SequenceTestItem>.AddSorting(search, x => x.Ordinal, ref sort);
        // search.Start and search.Length give skip and take, so Start 20 and Length 10 return
        // items 21 to 30 in sort order. ct counts all matching items without paging.
        var take = search.Length;
        var skip = search.Start;
        var ct = await _repositoryManager.SequenceTestItemRepository.CountByCustomConditionsAsync(exprs);
        var qm = await _repositoryManager.SequenceTestItemRepository.GetQmSequenceTestItemAndGraphAsync(exprs, sort, skip, take);
        AdjacencyList adj = default;
        // A default sequenceTaskId means no graph is loaded. Otherwise a stored SequenceGraph is
        // used, and only when none exists is the graph parsed from the SequenceTaskProgress
        // returned by GetReadedBySequenceTaskAsync.
        if (sequenceTaskId != default)
        {
            var graph = await _repositoryManager.SequenceGraphRepository.GetBySequenceTaskAsync(sequenceTaskId);
            if (graph is not null)
                adj = AdjacencyList.Parse(graph.AGraphJson);
            else
            {
                var progress = await _repositoryManager.SequenceTaskProgressRepository.GetReadedBySequenceTaskAsync(sequenceTaskId);
                if (progress is not null)
                    adj = AdjacencyList.Parse(progress.AGraph);
            }
        }
        // Each vertex key in the graph is matched to the first row on this page with the same
        // QuestionId, and that row's Customer receives the predecessor and the influence. Keys
        // with no row on this page are ignored.
        if (adj != default)
            foreach (var u in adj.Keys)
                foreach (var v in qm)
                    if (u == v.QuestionId)
                    {
                        v.Customer.Parent = adj[u].Predecessor;
                        v.Customer.Influence = adj[u].Influence;
                        break;
                    }
        // Each row becomes a Vrtx built from four tuples. The first is the module index converted
        // to Int32, with a flag that is true when both ModuleId and DocumentId are set. The second
        // is the question info with Value and Level as culture-formatted two-decimal percentages,
        // right-aligned to 20 and 25 characters, so 0.5 prints as 50.00 percent. The third is the
        // Customer with its graph data. The fourth is the document short name, the category name
        // and the Name of the document's DataItem read as DataItemReading.
        var items = qm
            .Select(x => new Vrtx((Convert.ToInt32(x.ModuleIndex),
                    x.ModuleId != default && x.DocumentId != default),
                (x.QuestionInfo, $"{x.Value,20:P2}", $"{x.Level,25:P2}"),
                x.Customer,
                (x.DocumentShortName, x.QuestionCategoryName, ((DataItemReading)x.Document.DataItem).Name)))
            .ToList();
        return (items, ct, adj);
    }

    #endregion
}
