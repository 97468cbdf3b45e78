/*
 * Builds files and lists for the administration console: an export of a page of posts, a post
 * import template, an import of new posts from an uploaded stream, a sync of local posts with
 * corporate reference data, and paged user lists. The export and the paged user list share one
 * path: search parameters become a filter expression and an ordering function, the repository
 * returns one page, and the mapper turns entities into DTOs. Import and sync first check the
 * caller's right to edit the chosen filial. Every public method catches any exception, writes it
 * to the system log with a fixed description, and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;
using WE.Services.Interfaces.Reports;

namespace WE.Services
{
    internal sealed partial class AdminService : IAdminService
    {
        /// <summary>
        /// Exports only the requested page, not the whole filtered set: the skip is (page - 1) *
        /// rows and the take is rows, so page 3 with 20 rows skips 40 posts and renders up to 20.
        /// </summary>
        public async Task<FileDto> GetPostReportAsync(SearchTableDto search, string format, string template)
        {
            try
            {
                var predicate = GetPostSearchPredicate(search);
                var orderBy = GetPostOrderPredicate(search);
                var posts = await _repositoryManager.PostRepository.GetPostsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
                // The format and template strings are passed through unchecked, and the same
                // format string becomes the file's extension in the returned FileDto.
                var reportData = _reportGenerator.BuildPostReport(ServiceMapper.Mapper.Map<IReadOnlyList<PostTableDto>>(posts), format, template);
                return new FileDto("Должности", format, reportData);
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.AdministratingConsole, OperationType.Update, DebugLevel.ERROR, "Экспорт справочника должностей", exp);
                throw;
            }
        }

        /// <summary>
        /// Unlike the export, this always labels the result with a ".csv" extension, whatever
        /// format the generator produces.
        /// </summary>
        public async Task<FileDto> GetPostImportTemplateAsync()
        {
            try
            {
                var reportData = _reportGenerator.BuildPostImportTemplate();
                return new FileDto("Шаблон импорта должностей", ".csv", reportData);
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.AdministratingConsole, OperationType.Update, DebugLevel.ERROR, "Формирование шаблона импорта должностей", exp);
                throw;
            }
        }

        /// <summary>
        /// Returns how many posts were created: zero when the parsed file has no lines or when
        /// every line is blank or a duplicate, otherwise the size of the one batch that was saved.
        /// </summary>
        public async Task<int> ImportPostsAsync(System.IO.MemoryStream ms, Guid filialId, string userName)
        {
            try
            {
                // The root-area check comes before the rights lookup, so a request for the root
                // area fails without touching the user repository.
                if (filialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание новых должностей в корневой области данных запрещено");
                }
                
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Parsing errors from the generator are not caught here; they reach the catch
                // below, get logged and are rethrown.
                var importData = _reportGenerator.ParsePostImportTemplate(ms);
                if (importData.Count == 0)
                {
                    return 0;
                }
                var addPosts = new List<Post>();
                // Existing names are compared by exact equality with the trimmed, lowercased file
                // line, so a stored name matches only if it comes back from the repository in that
                // form.
                var dbPostsName = await _repositoryManager.PostRepository.GetNamesAsync(filialId);
                // Numbers are handed out one by one to accepted lines only: if the next number is
                // 15 and three of five lines are accepted, they get 15, 16 and 17, and skipped
                // lines use no number.
                var num = await _repositoryManager.PostRepository.GetNextNumberAsync(filialId);
                foreach (var str in importData)
                {
                    // A line is added only when it is not blank and equal to no existing name in
                    // the branch or earlier line of the file. The file line is compared after being
                    // trimmed and lowercased, but the post is created from the untrimmed line.
                    if (!string.IsNullOrWhiteSpace(str) && dbPostsName.Where(m => m == str.Trim().ToLower()).FirstOrDefault() == null
                        && addPosts.All(p => p.Name.Trim().ToLower() != str.Trim().ToLower()))
                    {
                        // The creator is recorded as the profile name from the rights check, not
                        // the login passed in.
                        addPosts.Add(new Post(num++, str, filialId, user.ProfileName));
                    }
                }
                if (addPosts.Count == 0)
                {
                    return 0;
                }
                
                // All new posts are written in one call, and the value it returns is discarded.
                _ = await _repositoryManager.PostRepository.AddAsync(addPosts);

                return addPosts.Count();
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.AdministratingConsole, OperationType.Create, DebugLevel.ERROR, "Создание новых должностей путем импорта из файла", exp);
                throw;
            }
        }

        /// <summary>
        /// Links each local post of the filial to a corporate post by global id or by name and
        /// copies the corporate id and name into it. An interaction log entry tracks the run from
        /// start to completed or failed.
        /// </summary>
        public async Task SyncPostsWithCorporateDataAsync(Guid filialId, string userName)
        {
            // Stays empty until the interaction log entry is created, so the catch marks that
            // entry as failed only for errors after it exists. Earlier failures, such as missing
            // rights or settings, go to the system log alone.
            var taskId = Guid.Empty;
            try
            {
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
                
                var interactionSetting = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.CS_ZUP);
                if (interactionSetting == null)
                {
                    throw new Exception("Не заданы параметры подключения к API ЦС «ЗУП»");
                }
                
                var filial = await _repositoryManager.FilialRepository.GetAsync(filialId);
                var globalId = filial.GlobalId;
                // Sync needs the filial's global id to be set, even though the corporate request
                // below is made with the connection settings only.
                if (string.IsNullOrWhiteSpace(globalId))
                {
                    throw new Exception("Выбранный филиал не синхронизирован с ЦС «ЗУП»");
                }

                taskId = Guid.NewGuid();

                var connection = ServiceMapper.Mapper.Map<CsZupConfigDto>(interactionSetting);
                // The run is logged as started before the corporate service is called, so a
                // failure in that call still has an entry to mark as failed.
                _ = await _repositoryManager.InteractionLogRepository.AddAsync(new InteractionLog
                    (taskId, ExternalSystemType.CS_ZUP.Description(), InteractionResultType.Run.Description(), connection.Endpoint ?? "", "Синхронизация справочника должностей с корпоративными данными", user.ProfileName));
                
                var corporateData = await _corporateReferenceInteractionService.GetPostsAsync(connection);
                // When the corporate service returns no posts, no local post is changed or
                // unlinked, and the run is still marked completed.
                if (corporateData.Any())
                {
                    var syncedPosts = new List<Post>();
                    var localPosts = await _repositoryManager.PostRepository.GetByFilialIdAsync(filialId);
                    foreach (var localPost in localPosts)
                    {
                        var isChanged = false;
                        // A corporate post matches on equal id or on names equal after
                        // upper-casing, and the first match in corporate order wins. For example,
                        // a local "Engineer" with no global id and a corporate "ENGINEER" with id
                        // X match by name.
                        var corpPost = corporateData.Where(x => x.Id == localPost.GlobalId || x.Name.ToUpper() == localPost.Name.ToUpper()).FirstOrDefault();
                        if (corpPost != null)
                        {
                            // In that example the local post takes id X here, and because the name
                            // check below is case-sensitive it is also renamed to "ENGINEER".
                            if (corpPost.Id != localPost.GlobalId)
                            {
                                localPost.UpdateGlobalId(corpPost.Id, user.ProfileName);
                                isChanged = true;
                            }
                            
                            if (corpPost.Name != localPost.Name)
                            {
                                localPost.Update(corpPost.Name, user.ProfileName);
                                isChanged = true;
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(localPost.GlobalId))
                        {
                            // A local post that was linked before but now matches nothing in the
                            // corporate list is unlinked by clearing its global id; it is not
                            // deleted.
                            localPost.UpdateGlobalId(null, user.ProfileName);
                            isChanged = true;
                        }

                        if (isChanged)
                        {
                            // Only posts with at least one change are collected, so the update
                            // call writes only those; it still runs when the list is empty.
                            syncedPosts.Add(localPost);
                        }
                    }

                    await _repositoryManager.PostRepository.UpdateAsync(syncedPosts);
                }

                // Marks the run completed only after the updates are saved; an exception in them
                // takes the catch path instead.
                await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId, InteractionResultType.Completed);
            }
            catch (Exception exp)
            {
                if (taskId != Guid.Empty)
                {
                    // Records the exception on the run's log entry before the general system log
                    // entry is written.
                    await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, exp);
                }
                
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.AdministratingConsole, OperationType.Update, DebugLevel.ERROR, "Синхронизация справочника должностей с корпоративными данными", exp);
                throw;
            }
        }

        /// <summary>
        /// Returns users as key/name pairs filtered by the term, with null passed as the first
        /// repository argument, wrapped in an EntityResponseDto. Failures are logged under the same
        /// description as the paged list below.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetUsersAsync(string term = "")
        {
            try
            {
                var users = await _repositoryManager.UserRepository.GetKeyNamesAsync(null, term);
                return new EntityResponseDto<IReadOnlyList<TextDto>>(ServiceMapper.Mapper.Map<List<TextDto>>(users));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.AdministratingConsole, OperationType.Update, DebugLevel.ERROR, "Получение списка пользователей", exp);
                throw;
            }
        }
        
        /// <summary>
        /// Starts from an always-true predicate and adds at most one text clause chosen by
        /// search_param, then the filial filter and the change-date range. An unknown search_param
        /// adds no text clause, so only the filial and date filters apply.
        /// </summary>
        private Expression<Func<User, bool>> GetUserSearchPredicate(SearchTableDto search)
        {
            try
            {
                var predicate = PredicateBuilder.True<User>();
                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // The normalized text is written back into the caller's search object, so the
                    // later lambdas and the caller both see the lowercased, trimmed value.
                    search.search_data = search.search_data.ToLower().Trim();
                    switch (search.search_param)
                    {
                        case 0:
                            {
                                // Matches the name or the number as text, so "12" finds numbers
                                // 12, 112 and 120 as well as any name containing "12".
                                predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data) ||
                                        (m.Num.HasValue && m.Num.ToString().Contains(search.search_data)));
                                break;
                            }

                        case 1:
                            {
                                // Text that is not an integer adds no clause here, so the search
                                // returns every record that passes the filial and date filters.
                                if (int.TryParse(search.search_data, out var num))
                                {
                                    predicate = predicate.And(m => m.Num.HasValue && m.Num == num);
                                }
                                break;
                            }

                        case 2:
                            {
                                predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
                                break;
                            }

                        case 3:
                            {
                                predicate = predicate.And(m => m.Login.ToLower().Contains(search.search_data));
                                break;
                            }

                        case 4:
                            {
                                predicate = predicate.And(m => !string.IsNullOrEmpty(m.Email) && m.Email.ToLower().Contains(search.search_data));
                                break;
                            }

                        case 5:
                            {
                                // Every role whose description contains the text is OR-ed into a
                                // flag value that starts at Roles.User. If no description matches,
                                // the value stays Roles.User and the filter keeps only users whose
                                // roles equal Roles.User. Otherwise a user is kept when the AND of
                                // their roles with the combined flags differs from Roles.User.
                                var roleIds = Enums.GetEnumMembersByPartialDescription<Roles>(search.search_data);
                                var roles = Roles.User;
                                foreach (var role in roleIds)
                                {
                                    roles |= role;
                                }
                                if (roles == Roles.User)
                                {
                                    predicate = predicate.And(m => m.Roles == Roles.User);
                                }
                                else
                                {
                                    predicate = predicate.And(m => (roles & m.Roles) != Roles.User);
                                }
                                break;
                            }

                        case 6:
                            {
                                // The HasValue check keeps users without a post out of the result
                                // before the post's name is read.
                                predicate = predicate.And(m => m.PostId.HasValue && m.Post.Name.ToLower().Contains(search.search_data));
                                break;
                            }

                        case 7:
                            {
                                // Users without a department are left out the same way before the
                                // department name is compared.
                                predicate = predicate.And(m => m.DepartmentId.HasValue && m.Department.Name.ToLower().Contains(search.search_data));
                                break;
                            }

                        case 8:
                            {
                                // Empty or null change-author values are excluded before the
                                // lowercase comparison.
                                predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                                break;
                            }
                    }
                }
                // The filial filter is added whether or not there is search text.
                if (search.filialid != null)
                {
                    predicate = predicate.And(m => m.FilialId == search.filialid.Value);
                }
                // The date range is applied to DateOfChange, using dt_start and dt_end as given in
                // the search.
                predicate = LinqQueries.WhereDateBetween(predicate, x => x.DateOfChange, search.dt_start, search.dt_end);
                return predicate;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Maps the sort column name to an ordering function. Only the exact string "asc" gives
        /// ascending order; any other value of sord, including null, gives descending. An unknown
        /// or null sidx falls back to ordering by Num in the chosen direction.
        /// </summary>
        private Func<IQueryable<User>, IOrderedQueryable<User>> GetUserOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<User>, IOrderedQueryable<User>> orderBy = null;
                
                if (search.sord == "asc")
                {
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = query => query.OrderBy(m => m.Num);
                            break;
                        case "name":
                            orderBy = query => query.OrderBy(m => m.Name);
                            break;
                        case "login":
                            orderBy = query => query.OrderBy(m => m.Login);
                            break;
                        case "email":
                            orderBy = query => query.OrderBy(m => m.Email);
                            break;
                        case "filialName":
                            orderBy = query => query.OrderBy(m => m.Filial.Name);
                            break;
                        case "departmentName":
                            orderBy = query => query.OrderBy(m => m.Department.Name);
                            break;
                        case "departmentCurator":
                            orderBy = query => query.OrderBy(m => m.DepartmentCurator);
                            break;
                        case "postName":
                            orderBy = query => query.OrderBy(m => m.Post.Name);
                            break;
                        case "userHasChanged":
                            orderBy = query => query.OrderBy(m => m.UserHasChanged);
                            break;
                        default:
                            orderBy = query => query.OrderBy(m => m.Num);
                            break;
                    }
                }
                else
                {
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = query => query.OrderByDescending(m => m.Num);
                            break;
                        case "name":
                            orderBy = query => query.OrderByDescending(m => m.Name);
                            break;
                        case "login":
                            orderBy = query => query.OrderByDescending(m => m.Login);
                            break;
                        case "email":
                            orderBy = query => query.OrderByDescending(m => m.Email);
                            break;
                        case "filialName":
                            orderBy = query => query.OrderByDescending(m => m.Filial.Name);
                            break;
                        case "departmentName":
                            orderBy = query => query.OrderByDescending(m => m.Department.Name);
                            break;
                        case "departmentCurator":
                            orderBy = query => query.OrderByDescending(m => m.DepartmentCurator);
                            break;
                        case "postName":
                            orderBy = query => query.OrderByDescending(m => m.Post.Name);
                            break;
                        case "userHasChanged":
                            orderBy = query => query.OrderByDescending(m => m.UserHasChanged);
                            break;
                        default:
                            orderBy = query => query.OrderByDescending(m => m.Num);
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
        /// Counts with the same predicate before taking the page, so the totals describe the whole
        /// filtered set and not just the rows returned.
        /// </summary>
        public async Task<DataTableResponseDto<UserProfileDto>> GetUsersAsync(SearchTableDto search)
        {
            try
            {
                var predicate = GetUserSearchPredicate(search);
                var orderBy = GetUserOrderPredicate(search);
                var totalRecords = await _repositoryManager.UserRepository.CountAsync(predicate);
                // The page count is rounded up: 45 records with 20 rows per page gives ceil(2.25)
                // = 3 pages, and zero records gives 0 pages without dividing.
                var totalPages = totalRecords != 0 ? (int)Math.Ceiling((double)totalRecords / search.rows) : 0;
                var items = await _repositoryManager.UserRepository.GetUsersAsync(
                    predicate,
                    orderBy,
                    (search.page - 1) * search.rows,
                    search.rows);

                // The requested page number is echoed back unchanged, even when it is past the
                // last page.
                return new DataTableResponseDto<UserProfileDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<UserProfileDto>>(items));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.AdministratingConsole, OperationType.Update, DebugLevel.ERROR, "Получение списка пользователей", exp);
                throw;
            }
        }
    }
}
