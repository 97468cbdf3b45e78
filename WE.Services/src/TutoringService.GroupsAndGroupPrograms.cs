/*
 * Manages attestation programs (Group entities) and the training courses (GroupProgram rows)
 * attached to them. The create, update and copy methods first validate the incoming GroupDto and
 * reject the root data area. They then ask the user repository whether the caller may edit the
 * target filial, and save through the repository manager, stamping records with the returned
 * profile name. The read methods turn a SearchTableDto into a filter expression and an ordering
 * function, then pass both with paging values to a repository. Each public method logs any
 * exception to the system log under the reference-catalog subsystem and rethrows it.
 */
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Reports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace WE.Services
{
    internal sealed partial class TutoringService : Interfaces.Business.ITutoringService
    {
        /// <summary>
        /// Добавление новой программы аттестации
        /// </summary>
        /// <param name="group">Модель данных</param>
        public async Task AddGroupAsync(GroupDto group, string userName)
        {
            // Every failure below, including the validation exceptions thrown here, falls to the
            // catch block, which logs it with the caller's name and rethrows.
            try
            {
                // A null model or an empty name is rejected before any repository call; a name
                // made only of spaces passes this check.
                if (group == null ||
                     string.IsNullOrEmpty(group.Name))
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                // Checked before the rights lookup so an explicit root filial is refused at once;
                // a null FilialId passes here and is checked again after it is filled in.
                if (group.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание новой программы аттестации в корневой области данных запрещено");
                }

                // The rights lookup receives the DTO's FilialId as given, possibly null; the
                // returned profile supplies the permission flag, a fallback filial and the profile
                // name used as the author.
                var profile = await _repositoryManager.UserRepository
                    .GetRightsToEditFilialDataAsync(userName, group.FilialId);

                if (profile == null || !profile.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // When no filial was chosen, the group goes to the filial of the caller's profile,
                // so the root check must run again below; otherwise a profile whose own filial is
                // the root would pass.
                if (group.FilialId == null) group.FilialId = profile.FilialId;

                if (group.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание новой программы аттестации в корневой области данных запрещено");
                }

                // Number, name and alert flag come from the DTO, while the author is the profile
                // name rather than the raw userName.
                var dbGroup = new Domain.Core.Entities.Group(
                    group.Num,
                    group.Name,
                    group.AlertAboutEnd,
                    group.FilialId,
                    profile.ProfileName);

                await _repositoryManager.GroupRepository.AddAsync(dbGroup);
            }
            catch (Exception ex)
            {
                // Logged as a Create operation with the user's name; the bare throw then rethrows
                // the original exception with its stack trace.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.CategoryReferences,
                    OperationType.Create,
                    DebugLevel.ERROR,
                    "Создание новой программы аттестации",
                    ex,
                    userName);

                throw;
            }
        }

        /// <summary>
        /// Обновление выбранной программы аттестации
        /// </summary>
        /// <param name="group">Модель данных</param>
        public async Task UpdateGroupAsync(GroupDto group, string userName)
        {
            try
            {
                // Same validation as for creation; the DTO's Id is then used to load the stored
                // record.
                if (group == null ||
                     string.IsNullOrEmpty(group.Name))
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                // Only Num, Name and AlertAboutEnd are taken from the DTO; everything else,
                // including the filial, comes from this stored entity.
                var dbGroup = await _repositoryManager.GroupRepository.GetAsync(group.Id);

                if (dbGroup == null)
                {
                    throw new Exception("Запись не найдена");
                }

                // The root check is made on the stored filial, not on the DTO, so a root-area
                // record cannot be edited even if the request names another filial.
                if (dbGroup.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование программы аттестации корневой области данных запрещено");
                }

                // Rights are checked against the filial the record already belongs to.
                var profile = await _repositoryManager.UserRepository
                    .GetRightsToEditFilialDataAsync(userName, dbGroup.FilialId);

                if (profile == null || !profile.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Passing dbGroup.FilialId back keeps the group in its current filial; a different
                // FilialId in the DTO has no effect.
                dbGroup.Update(
                    group.Num,
                    group.Name,
                    group.AlertAboutEnd,
                    dbGroup.FilialId,
                    profile.ProfileName);

                await _repositoryManager.GroupRepository.UpdateAsync(dbGroup);
            }
            catch (Exception ex)
            {
                // group?.Id keeps the logging call from throwing a NullReferenceException when the
                // failure was a null model, which would replace the original exception.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.CategoryReferences,
                    OperationType.Update,
                    DebugLevel.ERROR,
                    $"Обновление программы аттестации {group?.Id}",
                    ex,
                    userName);

                throw;
            }
        }

        /// <summary>
        /// Копирование программы аттестации с её учебными курсами и участниками
        /// </summary>
        /// <param name="group">Модель данных копии; Id - код копируемой программы</param>
        public async Task CopyGroupAsync(GroupDto group, string userName)
        {
            try
            {
                // Here group.Id is not the new record's key but the key of the program to copy,
                // while the other DTO fields describe the copy.
                if (group == null || string.IsNullOrEmpty(group.Name))
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                // The full data set is loaded because its Programs and Members collections are
                // copied below; a missing source ends the copy before any rights check.
                var source = await _repositoryManager.GroupRepository.GetGroupFullDataSetAsync(group.Id);
                if (source == null)
                {
                    throw new Exception("Запись не найдена");
                }

                // Same order as in AddGroupAsync: an explicit root filial is refused, rights are
                // checked for the requested filial, then a null filial falls back to the profile's
                // and is checked once more.
                if (group.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание новой программы аттестации в корневой области данных запрещено");
                }

                var profile = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, group.FilialId);
                if (profile == null || !profile.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Unlike AddGroupAsync, the DTO is not modified; the resolved filial is kept in a
                // local variable.
                var filialId = group.FilialId ?? profile.FilialId;
                if (filialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание новой программы аттестации в корневой области данных запрещено");
                }

                // The copy takes its number, name and alert flag from the DTO and none of them
                // from the source.
                var dbGroup = new Domain.Core.Entities.Group(group.Num, group.Name, group.AlertAboutEnd, filialId, profile.ProfileName);
                // Each course is recreated with the source's program, dates and training form,
                // linked through dbGroup.Id and stamped with the copying user's profile name
                // instead of the source's author.
                foreach (var program in source.Programs)
                {
                    dbGroup.Programs.Add(new GroupProgram(program.ProgramId, dbGroup.Id, program.StartDate, program.EndDate, program.TrainingForm, profile.ProfileName));
                }
                // Members are copied the same way, keeping UserId and Represent.
                foreach (var member in source.Members)
                {
                    dbGroup.Members.Add(new GroupMember(member.UserId, dbGroup.Id, member.Represent, profile.ProfileName));
                }

                // The group and all new child rows are passed to the repository in one AddAsync
                // call.
                await _repositoryManager.GroupRepository.AddAsync(dbGroup);
            }
            catch (Exception ex)
            {
                // Logged as a Create operation with the source Id and user name, then rethrown.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.CategoryReferences, OperationType.Create, DebugLevel.ERROR, $"Копирование программы аттестации {group?.Id}", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Получение следующего номера программы аттестации
        /// </summary>
        public async Task<SimpleResponseDto<int>> GetNextGroupNumberAsync(Guid? filialId)
        {
            try
            {
                // filialId is passed through unchanged, null included; the service only wraps the
                // repository's number in a response object.
                var number = await _repositoryManager.GroupRepository.GetNextNumberAsync(filialId);
                return new SimpleResponseDto<int>(number);
            }
            catch (Exception ex)
            {
                // Read operations here log without a user name.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.CategoryReferences,
                    OperationType.Read,
                    DebugLevel.ERROR,
                    "Получение следующего номера программы аттестации",
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Формирует файл отчета по справочнику программ аттестации 
        /// </summary>
        /// <param name="search">Данные для поиска</param>
        /// <returns>Файл отчета</returns>
        public async Task<FileDto> GetGroupReportAsync(SearchTableDto search, string format, string template)
        {
            try
            {
                // Filter and order come from the group-catalog helpers of this class, built from
                // the same SearchTableDto as the on-screen table.
                Expression<Func<Domain.Core.Entities.Group, bool>> predicate = GetGroupSearchPredicate(search);
                var orderBy = GetGroupOrderPredicate(search);

                // The table's paging applies, so the report holds only the requested page: page 2
                // with rows 50 skips 50 records and takes the next 50.
                IReadOnlyList<QmGroupTable> dbRecords = await _repositoryManager.GroupRepository.GetGroupsAsync(
                    predicate,
                    orderBy,
                    (search.page - 1) * search.rows,
                    search.rows);

                // Query-model rows are mapped to GroupTableDto before the generator builds file
                // content in the requested format from the named template.
                var resultFile = _reportGenerator.BuildGroupReport(
                    Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<GroupTableDto>>(dbRecords),
                    format,
                    template);

                // The file name is fixed; the format string is passed on as given.
                return new FileDto("Программы аттестации", format, resultFile);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.CategoryReferences,
                    OperationType.Read,
                    DebugLevel.ERROR,
                    "Экспорт справочника программ аттестации",
                    ex);
                throw;
            }
        }

        #region Учебные курсы программы

        /// <summary>
        /// Builds the filter for the course table of one group. The group condition is always
        /// present, a text condition is added only when search_data is non-empty, and the
        /// date-of-change range is applied last.
        /// </summary>
        private Expression<Func<GroupProgram, bool>> GetGroupProgramSearchPredicate(SearchTableDto search, Guid groupId)
        {
            try
            {
                // Starts from an always-true expression so each condition can be joined with And,
                // whichever of them apply.
                var predicate = PredicateBuilder.True<GroupProgram>();
                predicate = predicate.And(m => m.GroupId == groupId);

                #region Predicate

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // The normalized text is written back into the search object, so the caller's
                    // SearchTableDto carries the lowered, trimmed value afterwards, and the
                    // lambdas below read search.search_data from that object.
                    search.search_data = search.search_data.ToLower().Trim();

                    // search_param picks the column: 0 matches number or name, 1 an exact number,
                    // 2 the name, 3 the testing regulation name, 4 the changing user; any other
                    // value adds no text condition.
                    switch (search.search_param)
                    {
                        // The number is compared as text, so the search "12" also matches numbers
                        // 112 and 120.
                        case 0:
                        {
                            predicate = predicate.And(m =>
                                ((m.Program.Num != null) && m.Program.Num.ToString().Contains(search.search_data)) ||
                                m.Program.Name.ToLower().Contains(search.search_data));
                            break;
                        }
                        case 1:
                        {
                            // Text that is not an integer adds no condition, so every course of
                            // the group still matches; "1a" filters nothing, while "15" keeps
                            // number 15 only.
                            if (int.TryParse(search.search_data, out int num))
                            {
                                predicate = predicate.And(m => (m.Program.Num != null && m.Program.Num == num));
                            }

                            break;
                        }
                        case 2:
                        {
                            predicate = predicate.And(m => m.Program.Name.ToLower().Contains(search.search_data));
                            break;
                        }
                        case 3:
                        {
                            // Courses whose program has no testing regulation are excluded when
                            // this column is searched.
                            predicate = predicate.And(m => (m.Program.TestingRegulationId != null) && m.Program.TestingRegulation.Name.ToLower().Contains(search.search_data));
                            break;
                        }
                        case 4:
                        {
                            // Rows without a recorded changing user are excluded.
                            predicate = predicate.And(m => (m.UserHasChanged != null) && m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                        }
                    }
                }

                #endregion

                #region DateBetween

                // The DateOfChange range is added through the WhereDateBetween extension with the
                // dt_start and dt_end bounds of the search.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                #endregion

                return predicate;
            }
            catch
            {
                // The catch only rethrows, so errors reach the public caller, which does the
                // logging.
                throw;
            }
        }
        
        /// <summary>
        /// Maps the grid's sort column name (sidx) and direction (sord) to an ordering function
        /// that the repository applies to its query.
        /// </summary>
        private Func<IQueryable<GroupProgram>, IOrderedQueryable<GroupProgram>> GetGroupProgramOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<GroupProgram>, IOrderedQueryable<GroupProgram>> orderBy = null;

                // Only the exact string "asc" sorts ascending; any other sord, null included, goes
                // to the descending branch.
                if (search.sord == "asc")
                {
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = (x => x.OrderBy(n => n.Program.Num));
                            break;

                        case "programName":
                            orderBy = (x => x.OrderBy(n => n.Program.Name));
                            break;

                        case "startDate":
                            orderBy = (x => x.OrderBy(n => n.StartDate));
                            break;

                        case "endDate":
                            orderBy = (x => x.OrderBy(n => n.EndDate));
                            break;

                        case "trainingFormName":
                            orderBy = (x => x.OrderBy(n => n.TrainingForm));
                            break;

                        case "testingRegulationName":
                            orderBy = (x => x.OrderBy(n => n.Program.TestingRegulation.Name));
                            break;

                        case "filialName":
                            orderBy = (x => x.OrderBy(n => n.Program.Filial.Name));
                            break;

                        case "internal":
                            orderBy = (x => x.OrderBy(n => n.Program.Internal));
                            break;

                        case "showProtocol":
                            orderBy = (x => x.OrderBy(n => n.Program.ShowProtocol));
                            break;

                        case "includeInControlAll":
                            orderBy = (x => x.OrderBy(n => n.Program.IncludeInControlAll));
                            break;

                        // The module and ticket columns sort on how many the program has, not on
                        // the items themselves.
                        case "moduleCount":
                            orderBy = (x => x.OrderBy(n => n.Program.Modules.Count));
                            break;

                        case "ticketCount":
                            orderBy = (x => x.OrderBy(n => n.Program.Tickets.Count));
                            break;

                        case "userHasChanged":
                            orderBy = (x => x.OrderBy(n => n.UserHasChanged));
                            break;

                        // An unknown or null column name falls back to program name order; the
                        // descending branch does the same.
                        default:
                            orderBy = (x => x.OrderBy(n => n.Program.Name));
                            break;
                    }
                }
                else
                {
                    // Mirrors the ascending branch case by case with OrderByDescending.
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = (x => x.OrderByDescending(n => n.Program.Num));
                            break;

                        case "programName":
                            orderBy = (x => x.OrderByDescending(n => n.Program.Name));
                            break;

                        case "startDate":
                            orderBy = (x => x.OrderByDescending(n => n.StartDate));
                            break;

                        case "endDate":
                            orderBy = (x => x.OrderByDescending(n => n.EndDate));
                            break;

                        case "trainingFormName":
                            orderBy = (x => x.OrderByDescending(n => n.TrainingForm));
                            break;

                        case "testingRegulationName":
                            orderBy = (x => x.OrderByDescending(n => n.Program.TestingRegulation.Name));
                            break;

                        case "filialName":
                            orderBy = (x => x.OrderByDescending(n => n.Program.Filial.Name));
                            break;

                        case "internal":
                            orderBy = (x => x.OrderByDescending(n => n.Program.Internal));
                            break;

                        case "showProtocol":
                            orderBy = (x => x.OrderByDescending(n => n.Program.ShowProtocol));
                            break;

                        case "includeInControlAll":
                            orderBy = (x => x.OrderByDescending(n => n.Program.IncludeInControlAll));
                            break;

                        case "moduleCount":
                            orderBy = (x => x.OrderByDescending(n => n.Program.Modules.Count));
                            break;

                        case "ticketCount":
                            orderBy = (x => x.OrderByDescending(n => n.Program.Tickets.Count));
                            break;

                        case "userHasChanged":
                            orderBy = (x => x.OrderByDescending(n => n.UserHasChanged));
                            break;

                        default:
                            orderBy = (x => x.OrderByDescending(n => n.Program.Name));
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
        /// Получение списка учебных курсов, которые будут найдены по заданным критериям поиска
        /// </summary>
        /// <param name="search">Критерии поиска</param>
        /// <param name="groupid">Id программы</param>
        /// <returns>Данные для отображения реузультатов поиска</returns>
        public async Task<DataTableResponseDto<GroupCourseTableDto>> GetGroupProgramsAsync(SearchTableDto search, Guid groupid)
        {
            try
            {
                // The same predicate serves the count and the page query, so both describe one set
                // of rows.
                Expression<Func<GroupProgram, bool>> predicate = GetGroupProgramSearchPredicate(search, groupid);
                var orderBy = GetGroupProgramOrderPredicate(search);

                // Counts all matching rows, not just the page, to size the pager.
                int totalRecords = await _repositoryManager.GroupCourseRepository.CountAsync(predicate);
                // Rounds up: 45 rows with rows = 20 gives ceil(2.25) = 3 pages; zero rows gives
                // zero pages without dividing.
                var totalPages = totalRecords == 0 ? 0 : (int)Math.Ceiling((double)totalRecords / search.rows);

                // Page numbers start at 1: page 3 with rows 20 skips 40 rows and takes at most 20.
                IReadOnlyList<QmGroupCourseTable> dbRecords = await _repositoryManager.GroupCourseRepository.GetGroupCoursesAsync(
                        predicate,
                        orderBy,
                        (search.page - 1) * search.rows,
                        search.rows);

                // The requested page number is echoed back even when it lies beyond totalPages.
                return new DataTableResponseDto<GroupCourseTableDto>(
                    totalPages,
                    search.page,
                    totalRecords,
                    Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<GroupCourseTableDto>>(dbRecords));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.CategoryReferences,
                    OperationType.Read,
                    DebugLevel.ERROR,
                    "Получение списка учебных курсов программы аттестации",
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Получение списка учебных курсов для автозавершения, которые будут найдены по заданным критериям поиска
        /// </summary>
        /// <param name="search">Критерии поиска</param>
        /// <param name="groupId">Id группы</param>
        /// <returns>Данные для отображения реузультатов поиска</returns>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetGroupProgramAutocompleteRecordsAsync(SearchTableDto search, Guid groupId)
        {
            try
            {
                // Stays as initialized when search_data is null or whitespace; otherwise it holds
                // the lowered, trimmed text, and search itself is not changed.
                string term = "";

                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                // Selects the value shown as a suggestion; program name by default, and switched
                // per column below together with the matching order.
                Expression<Func<GroupProgram, string>> fio = (x => x.Program.Name);
                Expression<Func<GroupProgram, bool>> predicate = PredicateBuilder.True<GroupProgram>();

                #region Predicate & OrderBy

                Func<IQueryable<GroupProgram>, IOrderedQueryable<GroupProgram>> orderBy = (x => x.OrderBy(m => m.Program.Name));

                predicate = predicate.And(m => m.GroupId == groupId);

                // Same column codes as the table filter, but this switch runs whether or not
                // search_data was given, and an unknown code leaves only the group and date
                // conditions.
                switch (search.search_param)
                {
                    case 0:
                    {
                        predicate = predicate.And(m => m.Program.Name.ToLower().Contains(term) || ((m.Program.Num != null) && m.Program.Num.ToString().Contains(term)));
                        break;
                    }
                    case 1:
                    {
                        // For the number column the suggestions are the numbers as text, ordered
                        // numerically rather than alphabetically.
                        fio = (x => x.Program.Num.ToString());

                        orderBy = (x => x.OrderBy(m => m.Program.Num));

                        predicate = predicate.And(m => ((m.Program.Num != null) && m.Program.Num.ToString().Contains(term)));

                        break;
                    }
                    case 2:
                    {
                        predicate = predicate.And(m => m.Program.Name.ToLower().Contains(term));
                        break;
                    }
                    case 3:
                    {
                        // Suggestions become regulation names; courses without a regulation are
                        // removed by the condition below.
                        fio = (x => x.Program.TestingRegulation.Name);

                        orderBy = (x => x.OrderBy(m => m.Program.TestingRegulation.Name));

                        predicate = predicate.And(m => (m.Program.TestingRegulationId != null) && m.Program.TestingRegulation.Name.ToLower().Contains(term));
                        break;
                    }
                    case 4:
                    {
                        // Suggestions become the names of changing users, ordered by that name.
                        fio = (x => x.UserHasChanged);

                        orderBy = (x => x.OrderBy(m => m.UserHasChanged));

                        // Null and empty user names are excluded so they never appear as
                        // suggestions.
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        
                        break;
                    }
                }
                #endregion

                #region DateBetween

                // The same date-of-change range as in the table filter also limits the
                // suggestions.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                #endregion
                // Passed to the repository as the number of suggestions requested.
                int count = 15;

                // Distinct selection is left to GetUniqueElementsAsync, which receives the filter,
                // order, selector and count together.
                return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.GroupCourseRepository.GetUniqueElementsAsync(predicate, orderBy, fio, count));
            }
            catch (Exception ex)
            {
                // Logged without a user name, then rethrown.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.CategoryReferences,
                    OperationType.Read,
                    DebugLevel.ERROR,
                    "Получение записей автозавершения при поиске учебных курсов программы аттестации",
                    ex);
                throw;
            }
        }

        #endregion
    }
}
