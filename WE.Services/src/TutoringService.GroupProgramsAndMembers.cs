/*
 * Manages the courses attached to an attestation program (GroupProgram records that link a program
 * to a Group) and lists the members of a program with search, sorting and paging. Each write
 * follows the same order: validate the DTO, load the parent Group, refuse the root data area, and
 * check the user's edit rights for the group's filial. Only then does it save the record and
 * re-stamp the parent group with the author from the rights record. Every public method logs a
 * failure to SystemLogRepository and rethrows it. Read and export paths build a filter expression
 * and an ordering function and pass them to the repositories with skip = (page - 1) * rows.
 */
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;
using System.Linq.Expressions;

namespace WE.Services
{
    internal sealed partial class TutoringService : ITutoringService
    {
        #region Учебные курсы программы аттестации

        /// <summary>
        /// Метод для получения учебного курса программы аттестации по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор записи</param>
        /// <returns>Объект типа ProgGroupDto</returns>
        public async Task<EntityResponseDto<GroupCourseDto>> GetGroupProgramAsync(Guid id)
        {
            // Any failure is logged with the requested id and then rethrown unchanged, including
            // the not-found case raised below.
            try
            {
                #region Получение записи

                QmGroupCourse? prog = await _repositoryManager.GroupCourseRepository.GetGroupCourseAsync(id);

                // A null from the repository becomes a plain Exception, so callers cannot tell
                // "not found" from other failures by exception type.
                if(prog == null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<GroupCourseDto>(ServiceMapper.Mapper.Map<GroupCourseDto>(prog));

                #endregion
            }
            catch (Exception error)
            {
                // Logged as a Read operation without a user name, because this method does not
                // receive one.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ServerSide, OperationType.Read, 
                    DebugLevel.ERROR, $"Получение учебного курса программы аттестации {id}", error);
                throw;
            }
        }

        /// <summary>
        /// Метод для добавления учебного курса программы аттестации
        /// </summary>
        /// <param name="progGroup">Модель с данными учебных курсов программы аттестации</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task AddGroupProgramAsync(GroupCourseDto progGroup, string userName)
        {
            try
            {
                #region Проверка модели

                // A new record gets its identity here, so only the two link keys are required; the
                // DTO's own Id is neither checked nor used.
                if (progGroup == null || progGroup.ProgramId == Guid.Empty || progGroup.GroupId == Guid.Empty)
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                #endregion

                #region Проверка наличия в БД

                // проверяем есть ли запись в БД
                if (await _repositoryManager.GroupCourseRepository.ExistsAsync(progGroup.GroupId, progGroup.ProgramId))
                    throw new Exception("Выбранный учебный курс уже добавлен в программу аттестации");

                // получаем родителя
                Group? dbGroup = await _repositoryManager.GroupRepository.GetAsync(progGroup.GroupId);
                // The parent group is loaded after the duplicate check, so adding an existing
                // program–group pair fails with the duplicate message even if the group is
                // otherwise unusable.
                if (dbGroup == null)
                    throw new Exception("Запись не найдена");

                // The root data area is rejected before rights are checked, so no user, whatever
                // their rights, can add courses to a root-area group.
                if (dbGroup.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Добавление учебного курса в программу аттестации корневой области данных запрещено");

                // получаем и проверяем права доступа пользователя
                QmUserRights? user = await _repositoryManager.UserRepository
                    .GetRightsToEditFilialDataAsync(userName, dbGroup.FilialId);
                // Rights are resolved for the group's filial, not the user's own; a null result
                // and a result with Allowed false are treated the same.
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                #endregion

                #region Добавление записи

                // The new record is authored with user.ProfileName from the rights lookup rather
                // than the raw userName argument.
                await _repositoryManager.GroupCourseRepository.AddAsync(
                    new GroupProgram(progGroup.ProgramId, progGroup.GroupId, progGroup.StartDate, 
                    progGroup.EndDate, progGroup.TrainingForm, user.ProfileName));
                // The parent group's change stamp is updated too, and it is saved after the course
                // record, so adding a course also shows as a change to the group.
                dbGroup.Update(user.ProfileName);
                await _repositoryManager.GroupRepository.UpdateAsync(dbGroup);

                #endregion
            }
            catch (Exception error)
            {
                // Logged as a Create operation and, unlike the read methods, includes the user
                // name.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ServerSide, OperationType.Create,
                    DebugLevel.ERROR, $"Добавление учебного курса в программу аттестации", error, userName);
                throw;
            }
        }

        /// <summary>
        /// Метод для обновления учебного курса программы аттестации
        /// </summary>
        /// <param name="progGroup">Модель с данными учебных курсов программы аттестации</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task UpdateGroupProgramAsync(GroupCourseDto progGroup, string userName)
        {
            try
            {
                #region Проверка модели

                // progGroup.GroupId must be non-empty here, but everything below uses the stored
                // record's GroupId, so an update cannot move a course to another group.
                if (progGroup == null || progGroup.ProgramId == Guid.Empty || progGroup.GroupId == Guid.Empty)
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                #endregion

                #region Проверка наличия в БД

                // получаем родительскую запись объекта
                GroupProgram? dbProgGroup = await _repositoryManager.GroupCourseRepository.GetAsync(progGroup.Id);
                // The record is found by progGroup.Id. The duplicate check runs only when
                // ProgramId changes, so re-saving the same program does not collide with the
                // record itself.
                if (dbProgGroup == null)
                    throw new Exception("Запись не найдена");

                // если при изменении указан еще не существующий в БД учебный курс
                if (progGroup.ProgramId != dbProgGroup.ProgramId)
                    if (await _repositoryManager.GroupCourseRepository.ExistsAsync(dbProgGroup.GroupId, progGroup.ProgramId))
                        throw new Exception("Выбранный учебный курс уже добавлен в программу аттестации");

                // получаем родительскую запись объекта
                Group? dbGroup = await _repositoryManager.GroupRepository.GetAsync(dbProgGroup.GroupId);
                // The parent is looked up from the stored GroupId, so the filial whose rights are
                // checked is the one the record actually belongs to.
                if (dbGroup == null)
                    throw new Exception("Запись не найдена");

                // Editing is blocked for root-area groups, in the same way as adding.
                if (dbGroup.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Редактирование учебного курса программы аттестации корневой области данных запрещено");

                // получаем и проверяем права доступа пользователя
                QmUserRights? user = await _repositoryManager.UserRepository
                    .GetRightsToEditFilialDataAsync(userName, dbGroup.FilialId);
                // Rights are checked only after the record, any duplicate and the group have been
                // resolved, so those errors can surface before a permission error.
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                #endregion

                #region Обновление записи

                // Program, dates, training form and author are replaced; GroupId is not passed,
                // which keeps the link to the same group.
                dbProgGroup.Update(progGroup.ProgramId, progGroup.StartDate, progGroup.EndDate, progGroup.TrainingForm, user.ProfileName);
                await _repositoryManager.GroupCourseRepository.UpdateAsync(dbProgGroup);
                // The group is re-stamped and saved after the course record, as in
                // AddGroupProgramAsync.
                dbGroup.Update(user.ProfileName);
                await _repositoryManager.GroupRepository.UpdateAsync(dbGroup);

                #endregion
            }
            catch (Exception error)
            {
                // The null-conditional progGroup?.Id is needed because this catch also handles the
                // null-model case, and a plain .Id would throw a NullReferenceException inside the
                // handler.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ServerSide, OperationType.Update,
                    DebugLevel.ERROR, $"Обновление учебного курса программы аттестации {progGroup?.Id}", error, userName);
                throw;
            }
        }

        /// <summary>
        /// Метод для удаления учебных курсов программы аттестации
        /// </summary>
        /// <param name="ids">Ключи удаляемых записей</param>
        public async Task DeleteGroupProgramsAsync(Guid[] ids, string userName)
        {
            try
            {
                #region Проверка прав и удаление

                // An empty array is rejected; a null array throws a NullReferenceException on
                // .Length, which is then logged and rethrown like any other error.
                if (ids.Length == 0)
                    throw new Exception("Полученный список ключей пуст");

                // получаем идентификаторы областей видимости записей
                HashSet<Guid?> filialIds = new HashSet<Guid?>();
                // One filial lookup is made per id, one after another, and the HashSet removes
                // duplicates so rights are checked once per distinct filial. For example, 5 ids
                // spread over 2 filials give 5 lookups and 2 rights checks.
                foreach (Guid id in ids)
                    filialIds.Add(await _repositoryManager.GroupCourseRepository.GetFilialIdAsync(id));

                // Every filial is checked before anything is deleted, so a single root-area or
                // forbidden filial aborts the whole batch with no records removed.
                foreach (Guid? filialId in filialIds)
                {
                    // A null filial id is kept as its own set entry; it does not equal Root, so it
                    // reaches the rights check as null.
                    if (filialId == ReferenceKeys.DataArea.Root)
                        throw new Exception("Удаление учебных курсов из программы аттестации корневой области данных запрещено");

                    // получаем и проверяем права доступа пользователя
                    QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
                    // The rights lookup is repeated for each distinct filial, and the first
                    // refusal stops the loop.
                    if (user == null || !user.Allowed)
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // удаляем записи
                await _repositoryManager.GroupCourseRepository.DeleteAsync(ids);

                #endregion
            }
            catch (Exception error)
            {
                // Logged as a Delete operation with the user name; the individual ids are not
                // included in the message.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ServerSide, OperationType.Delete,
                    DebugLevel.ERROR, $"Удаление учебных курсов из программы аттестации", error, userName);
                throw;
            }
        }

        /// <summary>
        /// Метод для экспорта учебных курсов программы аттестации
        /// </summary>
        /// <param name="search">Данные для поиска учебных курсов программы аттестации</param>
        /// <param name="groupid">Идентификатор программы для которой выводится список учебных курсов</param>
        /// <param name="format">Формат выходного документа</param>
        /// <param name="template">Шаблон экспорта</param>
        /// <returns>Объект типа FileDto</returns>
        public async Task<FileDto> GetGroupProgramReportAsync(SearchTableDto search, Guid groupid, string format, string template)
        {
            try
            {
                #region Проверка наличия группы и получение данных

                // The group must exist, because its number and name form the report subtitle.
                Group? grp = await _repositoryManager.GroupRepository.GetAsync(groupid);
                if (grp == null)
                    throw new Exception("Запись не найдена");

                // Filtering and ordering come from the course-specific predicate builders, which
                // take the same SearchTableDto as the on-screen table.
                var predicate = GetGroupProgramSearchPredicate(search, groupid);
                var orderBy = GetGroupProgramOrderPredicate(search);

                // Paging is applied here as well: page 3 with 20 rows skips 40 records and takes
                // 20, so the export holds only the current page, not every matching course.
                IReadOnlyList<QmGroupCourseTable> groupProgs = await _repositoryManager.GroupCourseRepository
                    .GetGroupCoursesAsync(predicate, orderBy, ((search.page - 1) * search.rows), search.rows);

                // The subtitle is "Num. Name"; for example, group number 7 named "Basics" gives
                // "7. Basics". The format and template are passed through to the report generator.
                var result = _reportGenerator.BuildGroupProgramReport(ServiceMapper.Mapper.Map<IReadOnlyList<GroupCourseTableDto>>(groupProgs), 
                    $"{grp.Num}. {grp.Name}", format, template);

                #endregion

                // The file title is fixed and the requested format is carried into the FileDto
                // together with the generated content.
                return new FileDto("Учебные курсы программы аттестации", format, result);
            }
            catch (Exception error)
            {
                // Logged as a Read operation without a user name.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ServerSide, OperationType.Read,
                    DebugLevel.ERROR, $"Экспорт учебных курсов программы аттестации", error);
                throw;
            }
        }

        #endregion

        #region Участники программы аттестации

        /// <summary>
        /// Метод для получения выражения поиска участников программы аттестации
        /// </summary>
        /// <param name="search">Модель с данными для поиска</param>
        /// <param name="groupid">Идентификатор программы аттестации</param>
        /// <returns>Выражение для фильтрации</returns>
        private Expression<Func<GroupMember, bool>> GetGroupMembersSearchPredicate(SearchTableDto search, Guid groupid)
        {
            try
            {
                // The predicate starts from an always-true expression so that each condition can
                // be joined with And; the group filter is always applied first.
                var predicate = PredicateBuilder.True<GroupMember>();
                predicate = predicate.And(m => m.GroupId == groupid);

                // Text search applies only when search_data has content; otherwise only the group
                // and date filters remain.
                if (!String.IsNullOrEmpty(search.search_data))
                {
                    // The search text is normalised in place on the caller's search object. The
                    // lambdas below read search.search_data through the captured object, so they
                    // see this lowered, trimmed value.
                    search.search_data = search.search_data.ToLower().Trim();

                    // search_param picks the field to search; a value not listed here adds no text
                    // filter at all.
                    switch (search.search_param)
                    {
                        // Case 0 matches either the user's number as text or a substring of the
                        // name, so "12" matches numbers 12 and 120.
                        case 0:
                            predicate = predicate.And(m =>
                                (m.User.Num.HasValue && m.User.Num.ToString().Contains(search.search_data)) ||
                                m.User.Name.ToLower().Contains(search.search_data));
                            break;
                        case 1:
                            // Case 1 requires an exact numeric match; if the text does not parse
                            // as an integer, no filter is added and every member of the group is
                            // returned.
                            int num;
                            if (Int32.TryParse(search.search_data, out num))
                                predicate = predicate.And(m => m.User.Num.HasValue && m.User.Num == num);
                            break;
                        case 2:
                            predicate = predicate.And(m => m.User.Name.ToLower().Contains(search.search_data));
                            break;
                        case 3:
                            // Login is lowered before the comparison, like the other text fields,
                            // so matching ignores case.
                            predicate = predicate.And(m => m.User.Login.ToLower().Contains(search.search_data));
                            break;
                        case 4:
                            // Email is optional, so empty values are excluded before Contains is
                            // applied.
                            predicate = predicate.And(m => !String.IsNullOrEmpty(m.User.Email) &&
                                m.User.Email.ToLower().Contains(search.search_data));
                            break;
                        case 5:
                            // The filial name is searched only for users that have a filial; cases
                            // 6 and 7 guard the department and post in the same way.
                            predicate = predicate.And(m => m.User.FilialId != null &&
                                m.User.Filial.Name.ToLower().Contains(search.search_data));
                            break;
                        case 6:
                            predicate = predicate.And(m => m.User.DepartmentId != null &&
                                m.User.Department.Name.ToLower().Contains(search.search_data));
                            break;
                        case 7:
                            predicate = predicate.And(m => m.User.PostId != null &&
                                m.User.Post.Name.ToLower().Contains(search.search_data));
                            break;
                        case 8:
                            // Case 8 searches the author of the last change to the membership
                            // record, not a field of the user.
                            predicate = predicate.And(m => !String.IsNullOrEmpty(m.UserHasChanged) &&
                                m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                    }
                }

                // The date range filters on the membership's DateOfChange and applies whether or
                // not text search was used.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicate;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Метод для получения выражения сортировки участников программы аттестации
        /// </summary>
        /// <param name="search">Модель с данными для поиска</param>
        /// <returns>Выражение для сортировки</returns>
        private Func<IQueryable<GroupMember>, IOrderedQueryable<GroupMember>>? GetGroupMembersOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<GroupMember>, IOrderedQueryable<GroupMember>>? orderby = null;

                // Only the exact string "asc" sorts ascending; any other value, including null,
                // uses the descending branch.
                if (search.sord == "asc")
                {
                    switch (search.sidx)
                    {
                        case "num":
                            orderby = x => x.OrderBy(m => m.User.Num);
                            break;
                        case "name":
                            orderby = x => x.OrderBy(m => m.User.Name);
                            break;
                        case "login":
                            orderby = x => x.OrderBy(m => m.User.Login);
                            break;
                        case "email":
                            orderby = x => x.OrderBy(m => m.User.Email);
                            break;
                        case "filialName":
                            orderby = x => x.OrderBy(m => m.User.Filial.Name);
                            break;
                        case "departmentName":
                            orderby = x => x.OrderBy(m => m.User.Department.Name);
                            break;
                        case "postName":
                            orderby = x => x.OrderBy(m => m.User.Post.Name);
                            break;
                        case "represent":
                            orderby = x => x.OrderBy(m => m.Represent);
                            break;
                        case "userHasChanged":
                            orderby = x => x.OrderBy(m => m.UserHasChanged);
                            break;
                        // An unknown or missing sidx in the ascending branch falls back to
                        // newest-first by DateOfChange.
                        default:
                            orderby = x => x.OrderByDescending(m => m.DateOfChange);
                            break;
                    }
                }
                else
                {
                    switch (search.sidx)
                    {
                        case "num":
                            orderby = x => x.OrderByDescending(m => m.User.Num);
                            break;
                        case "name":
                            orderby = x => x.OrderByDescending(m => m.User.Name);
                            break;
                        case "login":
                            orderby = x => x.OrderByDescending(m => m.User.Login);
                            break;
                        case "email":
                            orderby = x => x.OrderByDescending(m => m.User.Email);
                            break;
                        case "filialName":
                            orderby = x => x.OrderByDescending(m => m.User.Filial.Name);
                            break;
                        case "departmentName":
                            orderby = x => x.OrderByDescending(m => m.User.Department.Name);
                            break;
                        case "postName":
                            orderby = x => x.OrderByDescending(m => m.User.Post.Name);
                            break;
                        case "represent":
                            orderby = x => x.OrderByDescending(m => m.Represent);
                            break;
                        case "userHasChanged":
                            orderby = x => x.OrderByDescending(m => m.UserHasChanged);
                            break;
                        default:
                            // The descending branch's fallback is oldest-first by DateOfChange,
                            // the reverse of the ascending branch's fallback.
                            orderby = x => x.OrderBy(m => m.DateOfChange);
                            break;
                    }
                }

                // Both switches have a default branch, so the returned function is never null
                // despite the nullable type.
                return orderby;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Метод для получения списка участников программы аттестации
        /// </summary>
        /// <param name="search">Модель с данными для поиска участников</param>
        /// <param name="groupid">Идентификатор записи</param>
        /// <returns>DataTables-таблица, содержащая участников программой аттестации</returns>
        public async Task<DataTableResponseDto<GroupMemberTableDto>> GetGroupMembersAsync(SearchTableDto search, Guid groupid)
        {
            try
            {
                #region Получение записей

                var predicate = GetGroupMembersSearchPredicate(search, groupid);
                var orderBy = GetGroupMembersOrderPredicate(search);

                // The total is counted with the same predicate before paging, so it reflects every
                // match, not only the page.
                int totalRecords = await _repositoryManager.GroupMemberRepository.CountAsync(predicate);

                int totalPages = 0;
                // Pages are rounded up: 45 records with 20 rows per page give 2.25, which becomes
                // 3. With no records, totalPages stays 0.
                if (totalRecords > 0)
                    totalPages = (int)Math.Ceiling((double)totalRecords / (double)search.rows);

                // Skip is (page - 1) * rows: page 1 starts at 0 and page 2 with 20 rows starts at
                // 20.
                IReadOnlyList<QmGroupMember> groupMembers = await _repositoryManager.GroupMemberRepository
                    .GetGroupMembersAsync(predicate, orderBy, ((search.page - 1) * search.rows), search.rows);

                // The response echoes the requested page along with the computed page count and
                // total, for a DataTables-style grid.
                return new DataTableResponseDto<GroupMemberTableDto>(totalPages, search.page, totalRecords, 
                    ServiceMapper.Mapper.Map<IReadOnlyList<GroupMemberTableDto>>(groupMembers));

                #endregion
            }
            catch (Exception error)
            {
                // Logged as a Read operation without the group id or a user name.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ServerSide, OperationType.Read,
                    DebugLevel.ERROR, $"Получение списка участников программы аттестации", error);
                throw;
            }
        }

        #endregion
    }
}
