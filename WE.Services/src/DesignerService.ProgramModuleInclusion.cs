/*
 * Manages which learning modules belong to which learning courses. It can create a module and
 * attach it to a course, list and autocomplete modules that are not yet in a course, detach
 * modules, export a course's module list, and attach modules to courses in bulk. Write operations
 * follow one sequence: load the affected course or courses, reject the root data area and an
 * undefined data area, and check the user's edit rights for that area. Only then are link records
 * changed through the repository manager. Where a single course is loaded, it is then stamped with
 * the user's profile name and saved. Every public method writes any exception to the system log
 * under the course designer subsystem and rethrows it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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

namespace WE.Services
{
    /// <summary>
    /// Сервис многорежимной обработки схем подготовки кадров
    /// </summary>
    internal sealed partial class DesignerService : IDesignerService
    {
        #region *** Модуль ***

        /// <summary>
        /// Создание учебного модуля и включение его в учебный курс
        /// </summary>
        /// <param name="programModule">Информация об учебном модуле</param>
        /// <param name="programid">Идентификатор учебного курса</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<CourseDto> CreateModuleAndIncludeToProgrammAsync(CourseModuleDto programModule, Guid programid, string userName)
        {
            try
            {
                // Validation sits inside the try block, so a missing model or empty name is also
                // written to the system log before the exception reaches the caller.
                if (programModule == null || string.IsNullOrEmpty(programModule.Name))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                // The course is loaded first because its data area decides both the root-area ban
                // and which area the rights check below is made against.
                var dbProg = await _repositoryManager.CourseRepository.GetAsync(programid);
                if (dbProg == null)
                {
                    throw new Exception("Запись не найдена");
                }
                // The root area is tested before the null and empty test, so a root course always
                // gets the more specific edit-forbidden message.
                if (dbProg.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование учебного курса корневой области данных запрещено");
                }

                // FilialId is nullable, so both null and Guid.Empty are rejected; after this check
                // the rights lookup always receives a concrete area key.
                if (dbProg.FilialId == null || dbProg.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность учебного курса к области данных");
                }

                // Rights are checked for the course's data area, not for the user's own area, so a
                // user may edit courses only in areas they are allowed to change.
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbProg.FilialId);

                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                //Создание учебного модуля
                var addModule = new Module(programModule.Num,
                                           programModule.Name,
                                           programModule.Internal,
                                           programModule.IncludeInControlAll,
                                           programModule.ShowProtocol,
                                           programModule.SaveMaximumRating,
                                           programModule.IntermediateAttestation,
                                           programModule.ComponentType,
                                           dbProg.FilialId,
                                           user.ProfileName);
                // The module is saved with the course's data area and the user's profile name, and
                // the link record created next is built from addModule.Id and NumInCourse.
                await _repositoryManager.ModuleRepository.AddAsync(addModule);

                //включение созданного модуля в курс
                await _repositoryManager.CourseModuleRepository.AddAsync(new ProgramModule(dbProg.Id, addModule.Id, true, programModule.NumInCourse, user.ProfileName));

                // After the link is added, the course itself is stamped with the editing user and
                // saved, and the returned DTO is mapped from this updated course entity.
                dbProg.Update(user.ProfileName);
                await _repositoryManager.CourseRepository.UpdateAsync(dbProg);

                return ServiceMapper.Mapper.Map<CourseDto>(dbProg);
            }
            catch (Exception ex)
            {
                // The log entry names the course key and the user; the bare throw that follows
                // rethrows the same exception with its original stack trace.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.LMS_CourseDesigner, OperationType.Update, DebugLevel.ERROR,
                                                                      $"Создание и включение учебного модуля в учебный курс {programid}", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Получение списка учебных модулей не включенных в учебный курс
        /// </summary>
        /// <param name="search">Параметры запроса</param>
        /// <param name="programId">Идентификатор учебного курса</param>
        /// <param name="userName">Имя пользователя</param>
        /// <returns>Коллекция объектов DataTableResponseDto</returns>
        public async Task<DataTableResponseDto<ModuleTableDto>> GetNotIncludeInProgramModulesAsync(SearchTableDto search, Guid programId, string userName)
        {
            try
            {
                // The user's own data area may be null, and it is passed on as is to the shared
                // module search predicate.
                Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                // The base predicate holds the text, column and area filters taken from the search
                // parameters; the conditions below are ANDed onto it.
                var predicate = GetModuleSearchPredicate(search, filialId);

                //Выборка учебных модулей, не включенных в указанный учебный курс
                predicate = predicate.And(m => m.Programs.Where(x => x.ProgramId == programId).Count() == 0);

                //Выборка только из BT
                if (search.filialid == null)
                {
                    // When the request names no data area, modules of the root area are left out,
                    // so only modules from other areas are offered.
                    predicate = predicate.And(m => m.FilialId != ReferenceKeys.DataArea.Root);
                }

                // The ordering comes from the same search parameters, so paging below runs over a
                // stable sort order.
                var orderBy = GetModuleOrderPredicate(search);

                // The count uses the full predicate without paging, so totalRecords is the number
                // of matches across all pages.
                var totalRecords = await _repositoryManager.ModuleRepository.CountAsync(predicate);
                // Pages are rounded up: 45 matches with 20 rows per page gives ceil(2.25) = 3
                // pages, and 0 matches gives 0 pages instead of a division result.
                int totalPages = totalRecords == 0 ? 0 : (int)Math.Ceiling((double)(totalRecords) / search.rows);

                // Page numbers start at 1: page 3 with 20 rows skips (3 - 1) * 20 = 40 records and
                // takes the next 20.
                var modules = await _repositoryManager.ModuleRepository.GetModulesAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

                // The response echoes the requested page together with the page count, the total
                // count and the mapped rows of the current page.
                return new DataTableResponseDto<ModuleTableDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<ModuleTableDto>>(modules));
            }
            catch (Exception ex)
            {
                // Unlike the write methods, this log entry is made without a user name.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.LMS_CourseDesigner, OperationType.Read, DebugLevel.ERROR,
                                                                      $"Получение списка учебных модулей не включенных в учебный курс", ex, null);
                throw;
            }
        }

        /// <summary>
        /// Автодополнение aутентификационных данных учебных модулей не включенных в учебный курс
        /// </summary>
        /// <param name="search">Параметры запроса</param>
        /// <param name="programId">Идентификатор учебного курса</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetNotIncludeInProgramModuleAutocompleteRecordsAsync(SearchTableDto search, Guid programId, string userName)
        {
            try
            {
                Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                // The same base predicate as in the listing method is used, so suggestions follow
                // the same text and data area rules.
                var predicate = GetModuleSearchPredicate(search, filialId);

                //Выборка только из BT
                if (search.filialid == null)
                {
                    // Root-area modules are dropped from suggestions on the same condition as in
                    // the listing method, when no data area is named in the request.
                    predicate = predicate.And(m => m.FilialId != ReferenceKeys.DataArea.Root);
                }

                // The repository returns the suggestion strings for all modules that match the
                // predicate, with no paging applied.
                var items = await _repositoryManager.ModuleRepository.GetAutocompleteValuesAsync(predicate);

                return new EntityResponseDto<IReadOnlyList<string>>(items);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.LMS_CourseDesigner, OperationType.Read, DebugLevel.ERROR,
                                                                      $"Автодополнение учебных модулей не включенных в учебный курс", ex, null);
                throw;
            }
        }

        /// <summary>
        /// Удаление учебных модулей из учебного курса
        /// </summary>
        /// <param name="ids">Список ключей учебных модулей</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task DeleteProgramModulesAsync(Guid[] ids, string userName)
        {
            try
            {
                // An empty key array is rejected before any database access, so nothing is logged
                // as a deletion of zero records.
                if (ids.Length == 0)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }

                // Each returned record carries CourseFilialId, the data area of the course it
                // belongs to, which drives the checks below.
                var courses = await _repositoryManager.CourseModuleRepository.GetModuleUsesInCourseAsync(ids);

                // If none of the keys matches an existing record, the call fails rather than
                // silently deleting nothing.
                if (courses.Count == 0)
                {
                    throw new Exception("Записи не найдены");
                }

                // Distinct areas mean rights are looked up once per area; for example, five
                // records in two areas give two checks. Any failing area throws before the delete,
                // so either all records pass or none is removed.
                foreach (var filialId in courses.Select(c => c.CourseFilialId).Distinct())
                {
                    if (filialId == ReferenceKeys.DataArea.Root)
                    {
                        throw new Exception("Удаление учебных модулей из курса корневой области данных запрещено");
                    }

                    if (filialId == null || filialId == Guid.Empty)
                    {
                        throw new Exception("Не удалось определить принадлежность учебного курса к области данных");
                    }

                    // The check uses the area of each affected course, so one list can span
                    // several areas as long as the user may edit every one of them.
                    QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
                    if (user == null || !user.Allowed)
                    {
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                    }
                }

                //удаляем все указанные записи
                await _repositoryManager.CourseModuleRepository.DeleteAsync(ids);

            }
            catch (Exception ex)
            {
                // The log entry records the user name, and the exception is then rethrown.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.LMS_CourseDesigner, OperationType.Delete, DebugLevel.ERROR,
                                             $"Исключение модулей из учебного курса", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Исключение учебного модуля из учебного курса
        /// </summary>
        /// <param name="programid">Идентификатор учебного курса</param>
        /// <param name="moduleid">Идентификатор учебного модуля</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<CourseDto> DeleteModuleFromProgramAsync(Guid programid, Guid moduleid, string userName)
        {
            try
            {
                // The course is loaded to read its data area; the same root, undefined-area and
                // rights checks as in the other write methods follow.
                Program dbProg = await _repositoryManager.CourseRepository.GetAsync(programid);
                if (dbProg == null)
                {
                    throw new Exception("Запись не найдена");
                }
                if (dbProg.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Удаление учебных модулей из курса корневой области данных запрещено");
                }

                if (dbProg.FilialId == null || dbProg.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность учебного курса к области данных");
                }

                QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbProg.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Only the link for this pair of course and module is removed; the module record
                // itself is passed to no delete call here.
                await _repositoryManager.CourseModuleRepository.DeleteAsync(programid, moduleid);

                // The course is stamped with the editing user after the link is removed, and the
                // returned DTO reflects that update.
                dbProg.Update(user.ProfileName);
                await _repositoryManager.CourseRepository.UpdateAsync(dbProg);

                return ServiceMapper.Mapper.Map<CourseDto>(dbProg);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.LMS_CourseDesigner, OperationType.Delete, DebugLevel.ERROR,
                                             $"Исключение модуля из учебного курса", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Сформировать отчет со списком учебных модулей учебного курса
        /// </summary>
        /// <param name="search">Параметры запроса на построение отчета</param>
        /// <param name="programId">Идентификатор учебного курса</param>
        /// <param name="format">Тип формируемого отчета (pdf или xlsx)</param>
        /// <param name="template">Шаблон для печатной формы</param>
        public async Task<FileDto> GetProgramModuleReportAsync(SearchTableDto search, Guid programId, string format, string template)
        {
            try
            {
                // The course is loaded only to confirm it exists and to build the report title
                // from its number and name.
                Program prog = await _repositoryManager.CourseRepository.GetAsync(programId);

                if (prog == null)
                {
                    throw new Exception("Запись не найдена");
                }
                // The predicate and ordering come from the search parameters and the course key,
                // so the report shows the same filtered and sorted rows as the course's module
                // table.
                var predicate = GetProgramModulesSearchPredicate(search, programId);
                var order = GetProgramModulesOrderPredicate(search);
                // Paging is applied here as well, so the report holds only the requested page:
                // page 2 with 50 rows skips 50 records and takes up to 50.
                var course = await _repositoryManager.CourseModuleRepository.GetCourseModulesAsync(predicate, order, (search.page - 1) * search.rows, search.rows);
                // The title is the course number, a dot and the name with a trailing space; number
                // 7 and name Safety give the string "7. Safety ".
                var bytes = _reportGenerator.BuildProgramModuleReport(ServiceMapper.Mapper.Map<IReadOnlyList<CourseModuleTableDto>>(course), $"{prog.Num}. {prog.Name} ", format, template);

                // The file always gets the same display name, with the extension type taken from
                // the requested format.
                return new FileDto("Учебные модули учебного курса", format, bytes);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.LMS_CourseDesigner, OperationType.Read, DebugLevel.ERROR,
                                                                      "Экспорт учебных модулей учебного курса", ex, null);
                throw;
            }
        }

        /// <summary>
        /// Формирование предиката запроса учебных курсов включающих указанный учебный модуль
        /// </summary>
        /// <param name="search">Параметры запроса</param>
        /// <param name="moduleid">Идентификатор учебного модуля</param>
        /// <returns>Лямбда-выражение</returns>
        private System.Linq.Expressions.Expression<Func<ProgramModule, bool>> GetModuleCoursesSearchPredicate(SearchTableDto search, Guid moduleid)
        {
            try
            {
                // Starting from an always-true predicate lets each optional filter be ANDed on;
                // the module key filter is always present.
                var predicate = PredicateBuilder.True<ProgramModule>();
                predicate = predicate.And(x => x.ModuleId == moduleid);

                if (!String.IsNullOrEmpty(search.search_data))
                {
                    // The search text is lowercased and trimmed on the caller's object itself, and
                    // the filter expressions read it from there, so they compare against the
                    // normalised text.
                    search.search_data = search.search_data.ToLower().Trim();
                    // search_param selects the column to search: 1 course number, 2 course name, 3
                    // testing regulation name, 4 data area name, 5 last editor. Any other value
                    // matches either the number text or the name.
                    switch (search.search_param)
                    {
                        default:
                            predicate = predicate.And(m => (m.Program.Num.HasValue && m.Program.Num.ToString().Contains(search.search_data) ||
                                                           m.Program.Name.ToLower().Contains(search.search_data)));
                            break;

                        case 1:
                            int num;
                            // With column 1, text that is not an integer, such as "12a", adds no
                            // condition, so only the module and date filters apply.
                            if (int.TryParse(search.search_data, out num))
                            {
                                predicate = predicate.And(m => m.Program.Num.HasValue && m.Program.Num == num);
                            }
                            break;

                        case 2:
                            predicate = predicate.And(m => m.Program.Name.ToLower().Contains(search.search_data));
                            break;

                        case 3:
                            // Courses without a testing regulation are excluded by the HasValue
                            // test before the regulation name is compared.
                            predicate = predicate.And(m => m.Program.TestingRegulationId.HasValue && m.Program.TestingRegulation.Name.ToLower().Contains(search.search_data));
                            break;

                        case 4:
                            predicate = predicate.And(m => m.Program.FilialId.HasValue && m.Program.Filial.Name.ToLower().Contains(search.search_data));
                            break;

                        case 5:
                            // Links without a recorded editor never match, because of the empty
                            // check, while a value such as "Ivanov" matches the text "iva".
                            predicate = predicate.And(m => !String.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                    }
                }
                // After the text filter, the start and end dates from the request are passed to
                // WhereDateBetween to limit the link's DateOfChange.
                ;

                //выборка по дате
                predicate = LinqQueries.WhereDateBetween(predicate, x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicate;
            }
            catch
            {
                // Exceptions are rethrown unchanged; this helper writes nothing to the system log
                // itself.
                throw;
            }
        }

        #endregion

        #region *** Учебный курс ***

        /// <summary>
        /// Включение учебных модулей в учебный курс
        /// </summary>
        /// <param name="ids">Список ключей учебных модулей</param>
        /// <param name="programid">Учебный курс</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task IncludeModulesToProgramAsync(Guid[] ids, Guid programid, string userName)
        {
            try
            {
                // An empty key array is rejected before the course is loaded.
                if (ids.Length == 0)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }

                var dbProg = await _repositoryManager.CourseRepository.GetAsync(programid);

                if (dbProg == null)
                {
                    throw new Exception("Запись не найдена");
                }
                if (dbProg.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Добавление учебных модулей в курс корневой области данных запрещено");
                }

                if (dbProg.FilialId == null || dbProg.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность учебного курса к области данных");
                }

                QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbProg.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Each returned item carries a module key and the keys of the courses that module
                // already belongs to, in Guids.
                var modules = await _repositoryManager.ModuleRepository.GetModulesProgramIdsAsync(ids);
                // New links get consecutive positions starting at this number: with 5 returned and
                // three new modules, they get 5, 6 and 7.
                int nextNumber = await _repositoryManager.CourseModuleRepository.GetNextNumberAsync(programid);

                var progModules = new List<ProgramModule>();

                foreach (var module in modules)
                {
                    //Проверим, что учебный модуль пока еще не включен в учебный курс
                    if (!module.Guids.Contains(programid))
                    {
                        // A module that is already in the course is skipped and uses no number, so
                        // the positions of the added links stay free of gaps.
                        progModules.Add(new ProgramModule(programid, module.Id, false, nextNumber++, user.ProfileName));
                    }
                }
                // All new links are passed to the repository in one call.
                await _repositoryManager.CourseModuleRepository.AddAsync(progModules);

                // The course is stamped with the editing user once, after all links have been
                // added.
                dbProg.Update(user.ProfileName);
                await _repositoryManager.CourseRepository.UpdateAsync(dbProg);
            }
            catch (Exception ex)
            {
                // This log entry is made without a user name.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.LMS_CourseDesigner, OperationType.Update, DebugLevel.ERROR,
                                                                      "Включение модулей в учебный курс", ex, null);
                throw;
            }
        }

        /// <summary>
        /// Включение учебного модуля в учебные курсы
        /// </summary>
        /// <param name="moduleId">Ключ учебного модуля</param>
        /// <param name="programIds">Список ключей учебных курсов</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task IncludeCoursesToModuleAsync(Guid moduleId, Guid[] programIds, string userName)
        {
            try
            {
                if (programIds.Length == 0)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }

                // One data area is fetched for each requested course, and the list is used both
                // for the single-area rule and for the rights check.
                var filials = await _repositoryManager.CourseRepository.GetCoursesFilialIdAsync(programIds);

                // Exactly one distinct area is required: [A, A] passes, [A, B] fails, and an empty
                // result also fails because it has zero groups.
                if (filials.GroupBy(m => m).Count() != 1)
                {
                    throw new Exception("Операция множественного включения модулей доступна для учебных курсов, относящихся к одной области данных");
                }

                // Since all entries are equal, the first one stands for the shared area of every
                // requested course.
                if (filials[0] == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Добавление учебных модулей в курсы корневой области данных запрещено");
                }

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filials[0]);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                var progModules = new List<ProgramModule>();
                // Keys of courses that already contain the module are fetched, so they can be left
                // out.
                Guid[] imodules = await _repositoryManager.CourseModuleRepository.GetCoursesUseModuleAsync(moduleId);

                // LINQ Except also removes duplicate course keys, so a course listed twice gets
                // only one new link.
                foreach (var progid in programIds.Except(imodules))
                {
                    // Positions are numbered per course, so each course gets its own next free
                    // number for the module.
                    int nextNumber = await _repositoryManager.CourseModuleRepository.GetNextNumberAsync(progid);
                    progModules.Add(new ProgramModule(progid, moduleId, false, nextNumber++, user.ProfileName));
                }
                // The repository is called only when at least one course gets a new link; no
                // course record is stamped in this method.
                if (progModules.Count > 0)
                {
                    await _repositoryManager.CourseModuleRepository.AddAsync(progModules);
                }
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.LMS_CourseDesigner, OperationType.Update, DebugLevel.ERROR,
                                                                      "Включение модуля в учебные курсы", ex, null);
                throw;
            }
        }

        #endregion
    }
}
