/*
 * Serves the group-member and statistics operations of the tutoring service. It builds
 * autocomplete lists and a paged member report, removes members, adds members, and switches the
 * representative flag. It also deletes grade statistics and exports training-statistics reports.
 * Each mutating method follows the same order: reject empty input, refuse records of the root data
 * area, then require edit rights through UserRepository.GetRightsToEditFilialDataAsync before
 * touching data. Every public method wraps its body in try/catch, writes the exception to
 * SystemLogRepository and rethrows it. The four statistics exports only gather program ids, user
 * ids and a title, then hand them to GetTrainingStatisticsReportAsync.
 */
using System.Linq.Expressions;
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;
using WE.Domain.Core.Entities;

namespace WE.Services
{
    /// <summary>
    /// Работа с группами.
    /// </summary>
    internal sealed partial class TutoringService : ITutoringService
    {
        /// <summary>
        /// Получить записи автозавершения при поиске участников группы.
        /// </summary>
        /// <param name="search">Объект, определяющий параметры фильтрации записей .</param>
        /// <param name="groupId">Идентификатор группы.</param>
        /// <returns>Список записей.</returns>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetGroupMemberAutocompleteRecordsAsync(SearchTableDto search, Guid groupId)
        {
            try
            {
                // The term starts empty so that a null or blank search_data still gives the
                // Contains filters below a non-null argument.
                var term = "";

                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    // The term is lower-cased and trimmed once here, so the text filters below
                    // compare it against lower-cased columns. For example, "  Ivan " becomes
                    // "ivan".
                    term = search.search_data.ToLower().Trim();
                }

                // The default projection returns member names. Cases 1 and 3–8 replace it so that
                // the suggested strings match the column being searched.
                var selector = (Expression<Func<GroupMember, string>>)(x => x.User.Name);
                // The filter starts from an always-true predicate so each condition can be chained
                // with And. Its first condition limits results to the requested group.
                var filter = PredicateBuilder.True<GroupMember>();
                filter = filter.And(m => m.GroupId == groupId);

                // The default ordering by name pairs with the default selector. Any case that
                // changes the selector also changes this ordering to sort by the same column.
                Func<IQueryable<GroupMember>, IOrderedQueryable<GroupMember>> orderPredicate =
                    x => x.OrderBy(m => m.User.Name);

                // search_param picks the searched column. A value outside 0–8 matches no case, so
                // only the group and date filters apply and names are returned.
                switch (search.search_param)
                {
                    case 0:
                        // Case 0 matches either the lower-cased name or the member's number
                        // rendered as text. The null check on Num keeps members without a number
                        // out of the number branch.
                        filter = filter.And(m => m.User.Name.ToLower().Contains(term)
                                                 || m.User.Num != null && m.User.Num.ToString()!.Contains(term));
                        break;

                    case 1:
                        // Case 1 returns numbers as strings but sorts by the numeric Num. So "9"
                        // comes before "10", unlike a text sort.
                        selector = (Expression<Func<GroupMember, string>>)(x => x.User.Num.ToString());

                        orderPredicate = x => x.OrderBy(m => m.User.Num);
                        filter = filter.And(m => m.User.Num != null && m.User.Num.ToString()!.Contains(term));
                        break;

                    case 2:
                        // Case 2 keeps the default name selector and ordering and only narrows the
                        // filter to names containing the term.
                        filter = filter.And(m => m.User.Name.ToLower().Contains(term));
                        break;

                    case 3:
                        // Case 3 switches selector, order and filter to the login column together
                        // so that all three stay consistent.
                        selector = (Expression<Func<GroupMember, string>>)(x => x.User.Login);
                        orderPredicate = x => x.OrderBy(m => m.User.Login);
                        filter = filter.And(m => m.User.Login.ToLower().Contains(term));
                        break;

                    case 4:
                        selector = (Expression<Func<GroupMember, string>>)(x => x.User.Email);
                        orderPredicate = x => x.OrderBy(m => m.User.Email);
                        // The email filter first excludes null or empty emails before calling
                        // ToLower. An empty term still matches every non-empty email, because
                        // Contains("") is true.
                        filter = filter.And(m => !string.IsNullOrEmpty(m.User.Email)
                                                 && m.User.Email.ToLower().Contains(term));
                        break;

                    case 5:
                        selector = (Expression<Func<GroupMember, string>>)(x => x.User.Filial.Name);
                        orderPredicate = x => x.OrderBy(m => m.User.Filial.Name);
                        // Cases 5–7 check the foreign key (FilialId, DepartmentId, PostId) before
                        // reading the related name. Members without a branch, department or post
                        // are skipped rather than compared.
                        filter = filter.And(m => m.User.FilialId != null
                                                 && m.User.Filial.Name.ToLower().Contains(term));
                        break;

                    case 6:
                        selector = (Expression<Func<GroupMember, string>>)(x => x.User.Department.Name);
                        orderPredicate = x => x.OrderBy(m => m.User.Department.Name);
                        filter = filter.And(m => m.User.DepartmentId != null
                                                 && m.User.Department.Name.ToLower().Contains(term));
                        break;

                    case 7:
                        selector = (Expression<Func<GroupMember, string>>)(x => x.User.Post.Name);
                        orderPredicate = x => x.OrderBy(m => m.User.Post.Name);
                        filter = filter.And(m => m.User.PostId != null
                                                 && m.User.Post.Name.ToLower().Contains(term));
                        break;

                    case 8:
                        selector = (Expression<Func<GroupMember, string>>)(x => x.UserHasChanged);
                        orderPredicate = x => x.OrderBy(m => m.UserHasChanged);
                        // Case 8 searches the UserHasChanged text stored on the membership row
                        // itself, excluding rows where it is null or empty.
                        filter = filter.And(m => !string.IsNullOrEmpty(m.UserHasChanged)
                                                 && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }

                // The date-of-change range from the search object is applied to every case, after
                // the column-specific filter.
                filter = filter.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // The repository receives the filter, ordering and projection built above, with 15
                // as its final argument.
                var result = await _repositoryManager.GroupMemberRepository
                    .GetUniqueElementsAsync(filter, orderPredicate, selector, 15);

                return new EntityResponseDto<IReadOnlyList<string>>(result);
            }
            catch (Exception ex)
            {
                // A failure is logged as a WebApi read error before being rethrown, so callers
                // still see the original exception.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Read,
                    DebugLevel.ERROR,
                    "Получение записей автозавершения при поиске участников программы аттестации",
                    ex);

                // A bare throw rethrows the caught exception with its original stack trace,
                // instead of starting a new one here.
                throw;
            }
        }

        /// <summary>
        /// Экспортировать отчет о составе группы.
        /// </summary>
        /// <param name="search">Объект, определяющий параметры фильтрации записей .</param>
        /// <param name="groupid">Идентификатор группы.</param>
        /// <param name="format">Текстовое значение, определяющее формат документа.</param>
        /// <param name="template">Текстовое значение, определяющее шаблон документа.</param>
        /// <returns>Объект, содержащий байты документа.</returns>
        public async Task<FileDto> GetGroupMemberReportAsync(SearchTableDto search, Guid groupid, string format,
            string template)
        {
            try
            {
                // The group is loaded first because its number and name form the report title. A
                // missing group stops the export with a "not found" exception.
                var org = await _repositoryManager.GroupRepository.GetAsync(groupid);

                if (org == null)
                {
                    throw new Exception("Запись не найдена");
                }

                // The member filter and sort order come from the same search object the table view
                // uses, so the report matches what is on screen.
                var predicate = GetGroupMembersSearchPredicate(search, groupid);

                var orderPredicate = GetGroupMembersOrderPredicate(search);

                // Only one page is exported. Skip is (page - 1) * rows and take is rows, so page 3
                // with 20 rows skips 40 members and returns members 41–60. A page of 0 would give
                // a negative skip.
                var list = await _repositoryManager.GroupMemberRepository
                    .GetGroupMembersAsync(predicate, orderPredicate, (search.page - 1) * search.rows, search.rows);

                // The mapped rows, a "Num. Name" title, the format and the template go to the
                // report generator, which returns the document bytes.
                var data = _reportGenerator.BuildGroupMemberReport(
                    ServiceMapper.Mapper.Map<IReadOnlyList<GroupMemberTableDto>>(list),
                    $"{org.Num}. {org.Name}", format, template);

                // The file name is fixed and does not depend on the group; only the format varies.
                return new FileDto("Учебная группа", format, data);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Read,
                    DebugLevel.ERROR,
                    "Экспорт списка участников программы аттестации",
                    ex);

                throw;
            }
        }

        /// <summary>
        /// Удалить участников группы.
        /// </summary>
        /// <param name="ids">Массив идентификаторов записей.</param>
        /// <param name="userName">Имя пользователя.</param>
        /// <returns>Модифицированные записи.</returns>
        public async Task<IReadOnlyList<GroupMemberDto>> DeleteGroupMembersAsync(Guid[] ids, string userName)
        {
            try
            {
                // An empty id array is rejected up front, because ids[0] below would otherwise
                // throw an index error.
                if (ids.Length == 0)
                {
                    throw new Exception("Полученный список ключей пуст");
                }

                // The first id's branch becomes the reference branch. Rights are checked once for
                // it, and later ids in the same branch reuse that check.
                var filialId = await _repositoryManager.GroupMemberRepository.GetFilialIdAsync(ids[0]);

                // Members of the root data area may never be deleted, whatever the caller's
                // rights.
                if (filialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception(
                        "Удаление участников из программы аттестации корневой области данных запрещено");
                }

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);

                // A null rights object and Allowed == false are both treated as a denial by this
                // property pattern.
                if (user is not {Allowed: true})
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // The remaining ids are deduplicated. Each one whose branch differs from the first
                // gets its own root check and rights lookup, so a mixed batch needs permission in
                // every branch it touches.
                foreach (var id in ids.Skip(1).Distinct())
                {
                    var memberFilialId = await _repositoryManager.GroupMemberRepository.GetFilialIdAsync(id);

                    // Members in the reference branch were already authorised above, so they skip
                    // the repeat lookup. This includes a repeat of ids[0].
                    if (memberFilialId == filialId)
                    {
                        continue;
                    }

                    if (memberFilialId == ReferenceKeys.DataArea.Root)
                    {
                        throw new Exception(
                            "Удаление участников из программы аттестации корневой области данных запрещено");
                    }

                    var memberRights = await _repositoryManager.UserRepository
                        .GetRightsToEditFilialDataAsync(userName, memberFilialId);

                    if (memberRights is not {Allowed: true})
                    {
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                    }
                }

                // Deletion happens only after every id has passed the checks. The rows are loaded
                // first so they can be returned to the caller after removal.
                var rows = await _repositoryManager.GroupMemberRepository.GetAsync(ids);

                await _repositoryManager.GroupMemberRepository.DeleteAsync(rows);

                // The returned DTOs describe the rows as they were loaded before deletion. Ids
                // that matched no row simply do not appear.
                return ServiceMapper.Mapper.Map<IReadOnlyList<GroupMemberDto>>(rows);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Delete,
                    DebugLevel.ERROR,
                    "Удаление участников программы аттестации",
                    ex,
                    userName);

                throw;
            }
        }

        /// <summary>
        /// Включить участников в группу.
        /// </summary>
        /// <param name="ids">Массив идентификаторов записей.</param>
        /// <param name="groupid">Идентификатор группы.</param>
        /// <param name="userName">Имя пользователя.</param>
        /// <returns>Модифицированные записи.</returns>
        public async Task<IReadOnlyList<GroupMemberDto>> IncludeMembersToGroupAsync(Guid[] ids, Guid groupid,
            string userName)
        {
            try
            {
                // An empty id list is rejected before any database access.
                if (ids.Length == 0)
                {
                    throw new Exception("Полученный список ключей пуст");
                }

                var dbGrp = await _repositoryManager.GroupRepository.GetAsync(groupid);

                if (dbGrp == null)
                {
                    throw new Exception("Запись не найдена");
                }


                // Unlike removal, adding members is checked against the target group's branch, not
                // the members' own branches. Root-area groups are refused first.
                if (dbGrp.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception(
                        "Добавление участников в программу аттестации корневой области данных запрещено");
                }

                // A group with no branch, or an empty Guid as its branch, cannot be checked for
                // rights, so it is rejected before the rights lookup.
                if (dbGrp.FilialId == null || dbGrp.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность программы аттестации к структурной единице");
                }

                var user = await _repositoryManager.UserRepository
                    .GetRightsToEditFilialDataAsync(userName, dbGrp.FilialId);

                if (user is not {Allowed: true})
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                var groupMembers = new List<GroupMember>();

                // Each incoming id becomes a new membership in the group, stamped with the
                // caller's profile name. The ids are not deduplicated here.
                foreach (var t in ids)
                {
                    groupMembers.Add(new GroupMember(t, groupid, user.ProfileName));
                }

                // The members are stored first. Then the group itself is marked as changed by the
                // same profile and saved, so both writes follow a successful rights check.
                await _repositoryManager.GroupMemberRepository.AddAsync(groupMembers);

                dbGrp.Update(user.ProfileName);

                await _repositoryManager.GroupRepository.UpdateAsync(dbGrp);

                // The newly created entities, not re-read database rows, are mapped and returned.
                return ServiceMapper.Mapper.Map<IReadOnlyList<GroupMemberDto>>(groupMembers);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Create,
                    DebugLevel.ERROR,
                    "Включение участников в учебную группу",
                    ex);

                throw;
            }
        }

        /// <summary>
        /// Назначить/отозвать представителей.
        /// </summary>
        /// <param name="ids">Массив идентификаторов записей.</param>
        /// <param name="represent">Булево значение, определяющее состояние обработки представителя.</param>
        /// <param name="userName">Имя пользователя.</param>
        public async Task MakeATutorAsync(Guid[] ids, bool represent, string userName)
        {
            try
            {
                if (ids.Length == 0)
                {
                    throw new Exception("Полученный список ключей пуст");
                }

                // Changing the representative flag uses the same per-branch authorisation as
                // member deletion. The first id fixes the reference branch, and other branches are
                // checked one by one.
                var filialId = await _repositoryManager.GroupMemberRepository.GetFilialIdAsync(ids[0]);

                if (filialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception(
                        "Редактирование статуса участников программы аттестации корневой области данных запрещено");
                }

                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);

                if (user is not {Allowed: true})
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                foreach (var id in ids.Skip(1).Distinct())
                {
                    var memberFilialId = await _repositoryManager.GroupMemberRepository.GetFilialIdAsync(id);

                    if (memberFilialId == filialId)
                    {
                        continue;
                    }

                    if (memberFilialId == ReferenceKeys.DataArea.Root)
                    {
                        throw new Exception(
                            "Редактирование статуса участников программы аттестации корневой области данных запрещено");
                    }

                    var memberRights = await _repositoryManager.UserRepository
                        .GetRightsToEditFilialDataAsync(userName, memberFilialId);

                    if (memberRights is not {Allowed: true})
                    {
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                    }
                }

                var data = await _repositoryManager.GroupMemberRepository.GetAsync(ids);

                // If none of the ids resolve to a membership the call fails, rather than finishing
                // with no effect.
                if (data.Count == 0)
                {
                    throw new Exception("Записи не найдены");
                }

                // Every loaded membership gets the same flag value and editor name. True assigns
                // the representative role and false withdraws it, and all rows are saved in one
                // UpdateAsync call.
                foreach (var q in data)
                {
                    q.Update(represent, user.ProfileName);
                }

                await _repositoryManager.GroupMemberRepository.UpdateAsync(data);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Update,
                    DebugLevel.ERROR,
                    "Назначить представителей\\Отозвать назначение",
                    ex,
                    userName);

                throw;
            }
        }

        /// <summary>
        /// Удалить статистику прохождения.
        /// </summary>
        /// <param name="programIds">Идентификаторы программ.</param>
        /// <param name="userName">Имя пользователя.</param>
        public async Task DeleteGradeStatisticsAsync(Guid[] programIds, string userName)
        {
            try
            {
                // The programs are resolved into records carrying a branch id and a collection of
                // Guids whose statistics will be deleted.
                var progInfos = await _repositoryManager.CourseRepository
                    .GetCoursesModuleIdsAsync(programIds);

                // The records must share exactly one branch. Two programs from different branches
                // give two groups and are refused. An empty result gives zero groups and is
                // refused as well, which also keeps progInfos[0] below from failing.
                if(progInfos.GroupBy(m=>m.FilialId).Count()!=1)
                {
                    throw new Exception("Операция множественного удаления " +
                                        "доступна для записей, относящихся к одной структурной единице");
                }

                // With a single branch guaranteed, the first record's branch stands for the whole
                // batch in the rights check.
                var user = await _repositoryManager.UserRepository
                    .GetRightsToEditFilialDataAsync(userName, progInfos[0].FilialId);

                if (user is not {Allowed: true})
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                }

                // All Guids from every program are flattened into one list and deleted in a single
                // repository call.
                await _repositoryManager.GradeStatisticRepository.DeleteGradeStatisticAsync(
                    progInfos.SelectMany(x=>x.Guids).ToList());
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Delete,
                    DebugLevel.ERROR,
                    "Удаление результатов самоконтроля",
                    ex,
                    userName);

                throw;
            }
        }

        /// <summary>
        /// Экспортировать статистику прохождения, относящейся к курсу с идентификатором.
        /// </summary>
        /// <param name="programid">Идентификатор программы.</param>
        /// <param name="format">Тип документы экспорта.</param>
        /// <param name="template">Шаблон документа.</param>
        public async Task<FileDto> GetProgramTrainingStatisticsReportAsync(
            Guid programid, string format, string template)
        {
            try
            {
                // A single program with an empty user array is passed on. How an empty user list
                // is treated is decided by GetTrainingStatisticsReportAsync.
                return await GetTrainingStatisticsReportAsync(new[] { programid }, Array.Empty<Guid>(), 
                    "Статистика контроля по учебному курсу", format, template);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Read,
                    DebugLevel.ERROR,
                    "Статистика контроля по учебному курсу",
                    ex);

                throw;
            }
        }

        /// <summary>
        /// Экспортировать статистику прохождения, относящейся к курсу с идентификатором для пользователя.
        /// </summary>
        /// <param name="programid">Идентификатор программы.</param>
        /// <param name="userName">Имя пользователя.</param>
        /// <param name="format">Тип документы экспорта.</param>
        /// <param name="template">Шаблон документа.</param>
        public async Task<FileDto> GetProgramUserTrainingStatisticsReportAsync(Guid programid, string userName,
            string format, string template)
        {
            try
            {
                // The caller's login is resolved to a user id so that the report covers only that
                // user's results for the program.
                var userId = await _repositoryManager.UserRepository.GetIdByLoginAsync(userName);

                return await GetTrainingStatisticsReportAsync(new[] { programid }, new[] { userId },
                    "Статистика контроля по учебному курсу", format, template);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Read,
                    DebugLevel.ERROR,
                    "Статистика контроля по учебному курсу",
                    ex);

                throw;
            }
        }

        /// <summary>
        /// Экспортировать статистику прохождения, относящейся к группе с идентификатором для указанного пользователя.
        /// </summary>
        /// <param name="groupid">Идентификатор группы.</param>
        /// <param name="userName">Имя пользователя.</param>
        /// <param name="format">Тип документы экспорта.</param>
        /// <param name="template">Шаблон документа.</param>
        public async Task<FileDto> GetGroupUserTrainingStatisticsReportAsync(Guid groupid, string userName,
            string format, string template)
        {
            try
            {
                var userId = await _repositoryManager.UserRepository.GetIdByLoginAsync(userName);

                // Group-level exports gather every remote course id linked to the group and the
                // group's name, which is quoted in the report title.
                var progIds = await _repositoryManager.GroupCourseRepository.GetGroupRemoteCourseIdsAsync(groupid);

                var name = await _repositoryManager.GroupRepository.GetNameAsync(groupid);

                return await GetTrainingStatisticsReportAsync(progIds, new[] { userId },
                    $"Статистика контроля по программе аттестации «{name}»", format, template);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Read,
                    DebugLevel.ERROR,
                    "Статистика контроля по программе аттестации",
                    ex);

                throw;
            }
        }

        /// <summary>
        /// Экспортировать статистику прохождения, относящейся к группе с идентификатором.
        /// </summary>
        /// <param name="groupid">Идентификатор группы.</param>
        /// <param name="format">Тип документы экспорта.</param>
        /// <param name="template">Шаблон документа.</param>
        public async Task<FileDto> GetGroupTrainingStatisticsReportAsync(Guid groupid, string format, string template)
        {
            try
            {
                var progIds = await _repositoryManager.GroupCourseRepository.GetGroupRemoteCourseIdsAsync(groupid);

                // For the whole-group export, the user list is the group's member ids, so the
                // report covers each member over each of the group's courses.
                var memberIds = await _repositoryManager.GroupMemberRepository.GetGroupMemberIdsAsync(groupid);

                var name = await _repositoryManager.GroupRepository.GetNameAsync(groupid);

                return await GetTrainingStatisticsReportAsync(progIds, memberIds.ToArray(),
                    $"Статистика контроля по программе аттестации «{name}»", format, template);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Read,
                    DebugLevel.ERROR,
                    "Статистика контроля по программе аттестации",
                    ex);

                throw;
            }
        }
    }
}
