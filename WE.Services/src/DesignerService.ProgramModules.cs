/*
 * Serves the designer's table of modules that belong to one course. It turns the table's search
 * parameters into a filter expression and an ordering delegate, which the course-module repository
 * uses to count matching rows and return one page of them. It also offers up to 15 distinct
 * autocomplete values, returns a single module with its item counts, and proposes next numbers.
 * The update path checks the record, the data area and the user's edit rights, then saves the
 * course link and the module, then stamps the parent course. Public methods other than the table
 * query write failures to the system log before rethrowing them.
 */
namespace WE.Services
{
    using AutoMapper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using WE.Common.Extensions;
    using WE.Domain.Core.Entities;
    using WE.Domain.Core.Enums;
    using WE.Domain.Core.Keys;
    using WE.Domain.Core.QueryModels;
    using WE.Domain.Interfaces.Repositories.Manager;
    using WE.Services.Contracts;
    using WE.Services.Contracts.Base;
    using WE.Services.Interfaces.Business;
    using WE.Services.Mapper;

    internal sealed partial class DesignerService : IDesignerService
    {
        #region .методы - private.
        /// <summary>
        /// Метод формирования предиката для поиска учебных модулей учебного курса.
        /// </summary>
        /// <param name="search">Параметры поиска.</param>
        /// <param name="programId">ID учебного курса.</param>
        /// <returns>Предикат.</returns>
        private Expression<Func<ProgramModule, bool>> GetProgramModulesSearchPredicate(SearchTableDto search, Guid programId)
        {
            try
            {
                // The predicate starts as always-true so that each And narrows it; the course
                // filter is applied on every search.
                var predicate = PredicateBuilder.True<ProgramModule>();
                predicate = predicate.And(m => m.ProgramId == programId);

                // With no search text the text filter is skipped, but the date window below is
                // still applied.
                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // The normalized text is written back into the caller's DTO. The lambdas below
                    // capture search, so they read this lowered, trimmed value. Emptiness is
                    // checked before trimming, so whitespace-only text reaches the switch as an
                    // empty string.
                    search.search_data = search.search_data.ToLower().Trim();

                    // search_param selects the column: 0 is number or name, 1 is exact number, 2
                    // is name, 3 is filial name and 4 is last editor. Any other value adds no text
                    // filter.
                    switch (search.search_param)
                    {
                        // The number is compared as text, so a search for "12" matches modules
                        // numbered 12, 112 or 120.
                        case 0: predicate = predicate.And(m => (m.Module.Num.HasValue && m.Module.Num.ToString().Contains(search.search_data)) || m.Module.Name.ToLower().Contains(search.search_data)); break;
                        case 1:
                            {
                                // In exact-number mode, text that does not parse (for example
                                // "abc") leaves out the text filter, so every module of the course
                                // in the date window is listed.
                                if (!int.TryParse(search.search_data, out var num)) break;
                                predicate = predicate.And(m => m.Module.Num.HasValue && m.Module.Num == num);
                            }
                            break;
                        case 2: predicate = predicate.And(m => m.Module.Name.ToLower().Contains(search.search_data)); break;
                        // The FilialId check keeps modules without a data area out of the match
                        // before Filial.Name is read.
                        case 3: predicate = predicate.And(m => m.Module.FilialId.HasValue && m.Module.Filial.Name.ToLower().Contains(search.search_data)); break;
                        case 4: predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data)); break;
                    }
                }

                // The change-date window from dt_start and dt_end narrows the result in every
                // search mode.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicate;
            }
            catch
            {
                // Rethrows the exception unchanged with its stack, adding no logging here.
                throw;
            }
        }

        /// <summary>
        /// Метод формирования предиката для сортировки учебных модулей учебного курса.
        /// </summary>
        /// <param name="search">Параметры сортировки.</param>
        /// <returns>Предикат.</returns>
        private Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>>? GetProgramModulesOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>>? orderBy = null;

                // Only the exact string "asc" gives ascending order; any other sord value,
                // including null or "ASC", falls through to descending.
                if (search.sord == "asc")
                {
                    // An unknown or missing sidx falls back to sorting by change date.
                    // "componentName" sorts by the stored component type value, not by a displayed
                    // name.
                    orderBy = search.sidx switch
                    {
                        "numInCourse" => x => x.OrderBy(m => m.Num),
                        "num" => x => x.OrderBy(m => m.Module.Num),
                        "name" => x => x.OrderBy(m => m.Module.Name),
                        "filialName" => x => x.OrderBy(m => m.Module.Filial.Name),
                        "internal" => x => x.OrderBy(m => m.Module.Internal),
                        "showProtocol" => x => x.OrderBy(m => m.Module.ShowProtocol),
                        "includeInControlAll" => x => x.OrderBy(m => m.Module.IncludeInControlAll),
                        "saveMaximumRating" => x => x.OrderBy(m => m.Module.SaveMaximumRating),
                        "componentName" => x => x.OrderBy(m => m.Module.ComponentType),
                        "owner" => x => x.OrderBy(m => m.Owner),
                        "userHasChanged" => x => x.OrderBy(m => m.UserHasChanged),
                        _ => x => x.OrderBy(m => m.DateOfChange)
                    };
                }
                else
                {
                    orderBy = search.sidx switch
                    {
                        "numInCourse" => x => x.OrderByDescending(m => m.Num),
                        "num" => x => x.OrderByDescending(m => m.Module.Num),
                        "name" => x => x.OrderByDescending(m => m.Module.Name),
                        "filialName" => x => x.OrderByDescending(m => m.Module.Filial.Name),
                        "internal" => x => x.OrderByDescending(m => m.Module.Internal),
                        "showProtocol" => x => x.OrderByDescending(m => m.Module.ShowProtocol),
                        "includeInControlAll" => x => x.OrderByDescending(m => m.Module.IncludeInControlAll),
                        "saveMaximumRating" => x => x.OrderByDescending(m => m.Module.SaveMaximumRating),
                        "componentName" => x => x.OrderByDescending(m => m.Module.ComponentType),
                        "owner" => x => x.OrderByDescending(m => m.Owner),
                        "userHasChanged" => x => x.OrderByDescending(m => m.UserHasChanged),
                        _ => x => x.OrderByDescending(m => m.DateOfChange)
                    };
                }

                // Both branches assign a delegate that has a default arm, so the result is never
                // null despite the nullable type.
                return orderBy;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region .методы - public.
        /// <summary>
        /// Метод получения записей учебных модулей учебного курса.
        /// </summary>
        /// <param name="search">Параметры поиска.</param>
        /// <param name="programId">ID учебного курса.</param>
        /// <returns>Записи.</returns>
        public async Task<DataTableResponseDto<CourseModuleTableDto>> GetProgramModulesAsync(SearchTableDto search, Guid programId)
        {
            try
            {
                var predicate = GetProgramModulesSearchPredicate(search, programId);
                var orderBy = GetProgramModulesOrderPredicate(search);

                // The count uses the same predicate as the page query, so the totals agree with
                // the filtered rows.
                var recordsCount = await _repositoryManager.CourseModuleRepository.CountAsync(predicate);
                // Example: 45 records with 20 rows per page give 45/20 = 2.25, rounded up to 3
                // pages. When there are no records the result is 0 pages.
                var totalPages = recordsCount > 0 ? (int)Math.Ceiling((double)recordsCount / search.rows) : 0;

                // Pages are 1-based. Page 3 with 20 rows skips (3-1)*20 = 40 records and takes 20.
                var queryResult = await _repositoryManager.CourseModuleRepository.GetCourseModulesAsync(predicate, orderBy, ((search.page - 1) * search.rows), search.rows);

                // The response carries the page count, the requested page, the filtered total and
                // the mapped rows.
                var result = new DataTableResponseDto<CourseModuleTableDto>(totalPages, search.page, recordsCount, ServiceMapper.Mapper.Map<IReadOnlyList<CourseModuleTableDto>>(queryResult));

                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Метод получения уникальных записей автозаполнения по учебным модулям учебного курса.
        /// </summary>
        /// <param name="search">Параметры поиска.</param>
        /// <param name="programId">ID учебного курса.</param>
        /// <returns>Уникальные записи автозаполнения.</returns>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetProgramModuleAutocompleteRecordsAsync(SearchTableDto search, Guid programId)
        {
            try
            {
                // Without search text the term stays empty, so each Contains filter below matches
                // every row that has a value in that column.
                var term = "";
                if (!string.IsNullOrWhiteSpace(search.search_data)) term = search.search_data.ToLower().Trim();

                // fio is the column whose distinct values become suggestions. It defaults to the
                // module name with name ordering, and each case below switches the column, the
                // order and the filter together.
                Expression<Func<ProgramModule, string>> fio = x => x.Module.Name;

                var predicate = PredicateBuilder.True<ProgramModule>();
                predicate = predicate.And(m => m.ProgramId == programId);

                Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>>? orderBy = x => x.OrderBy(m => m.Module.Name);

                // An unrecognized search_param keeps the name column and adds no text filter.
                switch (search.search_param)
                {
                    case 0:
                        predicate = predicate.And(m => m.Module.Name.ToLower().Contains(term) || (m.Module.Num.HasValue && m.Module.Num.ToString().Contains(term)));
                        break;
                    case 1:
                        // Number suggestions come back as strings, but they are ordered by the
                        // numeric value.
                        fio = x => x.Module.Num.ToString();
                        orderBy = x => x.OrderBy(m => m.Module.Num);
                        predicate = predicate.And(m => m.Module.Num.HasValue && m.Module.Num.ToString().Contains(term));
                        break;
                    case 2:
                        predicate = predicate.And(m => m.Module.Name.ToLower().Contains(term));
                        break;
                    case 3:
                        fio = x => x.Module.Filial.Name;
                        orderBy = x => x.OrderBy(m => m.Module.Filial.Name);
                        predicate = predicate.And(m => m.Module.FilialId.HasValue && m.Module.Filial.Name.ToLower().Contains(term));
                        break;
                    case 4:
                        fio = x => x.UserHasChanged;
                        orderBy = x => x.OrderBy(m => m.UserHasChanged);
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }

                // The same change-date window as the table is applied, so suggestions stay
                // consistent with the rows the table would show.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // At most 15 distinct values are requested.
                var result = await _repositoryManager.CourseModuleRepository.GetUniqueElementsAsync(predicate, orderBy, fio, 15);

                return new EntityResponseDto<IReadOnlyList<string>>(result);
            }
            catch (Exception ex)
            {
                // The failure is written to the system log under the admin subsystem before it is
                // rethrown.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.AdminPart, OperationType.Read, DebugLevel.ERROR, "Получение записей автозавершения при поиске учебных модулей учебного курса", ex);
                throw;
            }
        }

        /// <summary>
        /// Метод получения учебного модуля учебного курса по ID.
        /// </summary>
        /// <param name="programid">ID учебного курса.</param>
        /// <param name="moduleid">ID учебного модуля.</param>
        /// <returns>Учебный модуль.</returns>
        public async Task<EntityResponseDto<CourseModuleTableDto>> GetProgramModuleAsync(Guid programid, Guid moduleid)
        {
            try
            {
                // The record is looked up by both the course ID and the module ID, so a module
                // that is not linked to this course is not found.
                var dbQueryResult = await _repositoryManager.CourseModuleRepository.GetCourseModuleAsync(programid, moduleid);

                // A missing record raises a generic exception, which the catch below logs with
                // both IDs.
                if (dbQueryResult == null) throw new Exception("Запись не найдена");

                var result = ServiceMapper.Mapper.Map<CourseModuleTableDto>(dbQueryResult);

                // The item counts depend on the module's component type, taken from the stored
                // record. The returned array fills the two count fields of the DTO in order.
                var itemsCount = await GetTotalItemsInTestByModuleCountAsync(moduleid, dbQueryResult.ComponentType);

                result.ItemCount = itemsCount[0];
                result.ItemInIestCount = itemsCount[1];

                return new EntityResponseDto<CourseModuleTableDto>(result);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.AdminPart, OperationType.Read, DebugLevel.ERROR, $"Получение учебного модуля {moduleid} учебного курса {programid}", ex);
                throw;
            }
        }

        /// <summary>
        /// Метод получения следующего по возрастанию порядкового номера учебного модуля учебного курса.
        /// </summary>
        /// <param name="programid">ID учебного курса.</param>
        /// <param name="userName">Имя пользователя.</param>
        /// <returns>Следующий номер.</returns>
        public async Task<EntityResponseDto<int[]>> GetProgramModuleNextRecordNumberAsync(Guid programid, string userName)
        {
            try
            {
                // The course's data area is resolved first because the module number is requested
                // for that area, while the position number is requested for the course itself.
                var filialId = await _repositoryManager.CourseRepository.GetFilialIdAsync(programid);

                var moduleInDBNextNumber = await _repositoryManager.ModuleRepository.GetNextNumberAsync(filialId);
                var programModuleNextNumber = await _repositoryManager.CourseModuleRepository.GetNextNumberAsync(programid);
                // The array holds the next module number in the data area first, then the next
                // position within the course.
                return new EntityResponseDto<int[]>(new int[] { moduleInDBNextNumber, programModuleNextNumber });
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.AdminPart, OperationType.Read, DebugLevel.ERROR, $"Получение следующего номера модуля в учебном курсе {programid}", ex);
                throw;
            }
        }

        /// <summary>
        /// Метод обновления учебного модуля учебного курса.
        /// </summary>
        /// <param name="programModule">Учебный модуль учебного курса.</param>
        /// <param name="userName">Имя пользователя.</param>
        /// <returns>Учебный курс.</returns>
        public async Task<CourseDto> UpdateProgramModuleAsync(CourseModuleDto programModule, string userName)
        {
            try
            {
                // A null model or an empty Name is rejected before any database access.
                if (programModule == null || string.IsNullOrEmpty(programModule.Name)) throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

                // programModule.Id identifies the course-module link record, not the module
                // itself.
                var dbProgramModule = await _repositoryManager.CourseModuleRepository.GetAsync(programModule.Id);

                if (dbProgramModule == null) throw new Exception("Запись не найдена");

                var filialId = await _repositoryManager.CourseModuleRepository.GetFilialIdAsync(programModule.Id);
                // Modules of the root data area are refused before the missing-area check. An area
                // that is null or an empty Guid is refused next.
                if (filialId == ReferenceKeys.DataArea.Root) throw new Exception("Редактирование учебного курса корневой области данных запрещено");
                if (!filialId.HasValue || filialId == Guid.Empty) throw new Exception("Не удалось определить принадлежность учебного курса к области данных");

                // The rights check is made for this user on the module's data area. Its
                // ProfileName is then used as the editor stamp on every record saved below.
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
                if (user == null || !user.Allowed) throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Only the position within the course changes on the link record.
                dbProgramModule.Update(programModule.NumInCourse, user.ProfileName);
                await _repositoryManager.CourseModuleRepository.UpdateAsync(dbProgramModule);

                var dbModule = await _repositoryManager.ModuleRepository.GetAsync(dbProgramModule.ModuleId);

                if (dbModule == null) throw new Exception("Запись не найдена");

                // When the component type changes, the content stored for the old type is deleted
                // before the module is saved with the new type.
                if (programModule.ComponentType != dbModule.ComponentType)
                {
                    switch (dbModule.ComponentType)
                    {
                        // Theory content is held in two places, so both questions and documents
                        // are deleted. A calculation task's content is deleted through the
                        // programmable-task repository. Old types not listed here delete nothing.
                        case ComponentType.Theory:
                            {
                                await _repositoryManager.ModuleQuestionRepository.DeleteByModuleIdAsync(dbModule.Id);
                                await _repositoryManager.ModuleDocumentRepository.DeleteByModuleIdAsync(dbModule.Id);
                            }
                            break;
                        case ComponentType.Training: await _repositoryManager.ModuleTrainingRepository.DeleteByModuleIdAsync(dbModule.Id); break;
                        case ComponentType.SequenceTask: await _repositoryManager.ModuleSequenceTaskRepository.DeleteByModuleIdAsync(dbModule.Id); break;
                        case ComponentType.CalculationTask: await _repositoryManager.ModuleProgrammableTaskRepository.DeleteByModuleIdAsync(dbModule.Id); break;
                    }
                }

                // The module keeps its stored FilialId, so an update cannot move it to another
                // data area.
                dbModule.Update(programModule.Num, programModule.Name, programModule.Internal, programModule.IncludeInControlAll, programModule.ShowProtocol, programModule.SaveMaximumRating, programModule.IntermediateAttestation, programModule.ComponentType, dbModule.FilialId, user.ProfileName);
                await _repositoryManager.ModuleRepository.UpdateAsync(dbModule);

                // The parent course is re-saved with the editor's name, so its change stamp
                // reflects the module edit.
                var dbProg = await _repositoryManager.CourseRepository.GetAsync(dbProgramModule.ProgramId);
                dbProg.Update(user.ProfileName);
                await _repositoryManager.CourseRepository.UpdateAsync(dbProg);

                // The caller receives the updated course, not the module.
                return ServiceMapper.Mapper.Map<CourseDto>(dbProg);
            }
            catch (Exception ex)
            {
                // programModule?.Id guards the log call for the case where the null-model check
                // above threw. The user name is logged with the error.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.AdminPart, OperationType.Update, DebugLevel.ERROR, $"Обновление учебного модуля {programModule?.Id} учебного курса", ex, userName);
                throw;
            }
        }
        #endregion
    }
}
