/*
 * Synchronises one filial's local users with corporate directory data fetched from an external
 * system. It first checks the caller's edit rights, the connection settings and that the filial
 * has a global id. An interaction log entry is opened before the fetch and marked completed or
 * failed at the end, and failures also go to the system log before being rethrown. Each local user
 * is matched to a corporate user by global id or full name, and its global id, name, post and
 * department are brought into line. Missing posts and departments are created with the next free
 * number and saved before the changed users.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels; 
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Interfaces.Business;
using System.Linq.Expressions;
using System.Linq;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.ICorporateReferenceInteraction.Models;
using WE.Services.Contracts;
using WE.Services.Mapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Entities.Logging;

namespace WE.Services
{
    internal sealed partial class AdminService : IAdminService
    {
        public async Task SyncUsersWithCorporateDataAsync(Guid filialId, string userName)
        {
            // Stays Guid.Empty until just before the log entry is created, so the catch block can
            // tell whether an interaction log entry exists to mark as failed.
            var taskId = Guid.Empty;
            try
            {
                var currUser = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);

                // A null result and a result with Allowed false are both rejected.
                if (currUser == null || !currUser.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                var interactionSetting = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.CS_ZUP); 
                if (interactionSetting == null) 
                {
                    throw new Exception("Не заданы параметры подключения к API ЦС «ЗУП»");
                }

                var filial = await _repositoryManager.FilialRepository.GetAsync(filialId);
                // Corporate users and departments are filtered by this global id below, so a blank
                // one could match nothing.
                if (String.IsNullOrWhiteSpace(filial.GlobalId))
                {
                    throw new Exception("Выбранный филиал не синхронизирован с ЦС «ЗУП»");
                }

                taskId = Guid.NewGuid();

                // The mapped connection is used for the fetch, and its Endpoint, or an empty
                // string when null, is written to the log.
                var connection = ServiceMapper.Mapper.Map<CsZupConfigDto>(interactionSetting);
                await _repositoryManager.InteractionLogRepository.AddAsync(
                    new InteractionLog(
                        taskId,
                        ExternalSystemType.CS_ZUP.Description(),
                        InteractionResultType.Run.Description(),
                        connection.Endpoint ?? "",
                        "Синхронизация справочника пользователей с корпоративными данными",
                        currUser.ProfileName
                    )
                ); 

                var corporate = await _corporateReferenceInteractionService.GetAllAsync(connection);
                // With null data or no corporate users nothing local changes, yet the log is still
                // marked completed.
                if (corporate != null && corporate.Users.Any())
                {
                    // Post and Department are loaded with the users so their global ids can be
                    // compared with the corporate ones.
                    var includes = new List<Expression<Func<User, object>>>
                    {
                        x => x.Post,
                        x => x.Department                       
                    };
                    var localUsers = await _repositoryManager.UserRepository.GetByFilialIdAsync(filialId, includes);

                    // Changed and new entities are collected here and written in one batch per
                    // type after the loop.
                    var syncedUsers = new List<User>();
                    var syncedPosts = new List<Post>();
                    var syncedDepartments = new List<Department>();

                    var localDepartments = await _repositoryManager.DepartmentRepository.GetByFilialIdAsync(filialId);
                    var localPosts = await _repositoryManager.PostRepository.GetByFilialIdAsync(filialId);
                    // An empty list or all-null numbers give 0, so the first new post gets 1; with
                    // existing numbers 3 and 7, new posts get 8, then 9.
                    var maxPostNum = localPosts.Max(x => x.Num) ?? 0;
                    var maxDepartmentNum = localDepartments.Max(x => x.Num) ?? 0;

                    // Grouping uses the exact, case-sensitive name, so a group with more than one
                    // user holds namesakes.
                    foreach (var localUserGroup in localUsers.GroupBy(x => x.Name))
                    {
                        foreach (var localUser in localUserGroup)
                        {
                            var needUpdateUser = false;

                            // Null when the user has no post; otherwise the loaded post's global
                            // id.
                            var localUserPostGlobalId = localUser.PostId.HasValue ? localUser.Post.GlobalId : null;
                            var localUserDepartmentGlobalId = localUser.DepartmentId.HasValue ? localUser.Department.GlobalId : null;

                            // Candidates must belong to the filial's global id and either carry
                            // the stored global id or have "Surname Firstname Middlename" equal to
                            // the local name, compared after ToUpper.
                            var fio = corporate.Users.Where(x => x.FilialId == filial.GlobalId && (x.Id == localUser.GlobalId || $"{x.Surname} {x.Firstname} {x.Middlename}".ToUpper() == localUser.Name.ToUpper()));
                            // Local users sharing a name are told apart by their stored global id,
                            // or else by also requiring the same department and post global ids,
                            // so namesakes do not all bind to the first corporate match.
                            if (localUserGroup.Count() > 1)
                            {
                                // Ordering by the boolean puts a candidate whose id equals the
                                // stored global id ahead of those matched only by department and
                                // post.
                                fio = fio.Where(x => x.Id == localUser.GlobalId || (x.DepartmentId == localUserDepartmentGlobalId && x.PostId == localUserPostGlobalId))
                                    .OrderByDescending(x => x.Id == localUser.GlobalId);
                            }
                            // For a user without namesakes, the first id-or-name match in
                            // corporate list order is taken.
                            var corporateUser = fio.FirstOrDefault();

                            if (corporateUser != null)
                            {
                                // This binds the local user to the matched corporate record, or
                                // rebinds it when the match came by name.
                                if (corporateUser.Id != localUser.GlobalId)
                                {
                                    localUser.UpdateGlobalId(corporateUser.Id, currUser.ProfileName);
                                    needUpdateUser = true;
                                }

                                var corporateUserFio = $"{corporateUser.Surname} {corporateUser.Firstname} {corporateUser.Middlename}";
                                // Only differences beyond letter case trigger a rename.
                                if (localUser.Name.ToUpper() != corporateUserFio.ToUpper())
                                {
                                    localUser.Update(corporateUserFio, currUser.ProfileName);
                                    needUpdateUser = true;
                                }

                                // If the corporate post id is absent from the corporate post list,
                                // the user's post is left as it is and this step flags no update.
                                if (corporateUser.PostId != localUserPostGlobalId)
                                {
                                    var corpPost = corporate.Posts.Where(x => x.Id == corporateUser.PostId).FirstOrDefault();
                                    if (corpPost != null)
                                    {
                                        // An existing post is reused when its global id or its
                                        // case-insensitive name matches, so a match by name keeps
                                        // that post's own global id.
                                        var post = localPosts.Where(x => x.FilialId == filial.Id && (x.GlobalId == corpPost.Id || x.Name.ToUpper() == corpPost.Name.ToUpper())).FirstOrDefault();
                                        if (post == null)
                                        {
                                            // Checking posts created earlier in this run stops
                                            // several users from creating duplicates of the same
                                            // new corporate post.
                                            post = syncedPosts.Where(x => x.GlobalId == corpPost.Id).FirstOrDefault();
                                            if (post == null)
                                            {
                                                // Pre-increment gives each new post the next number
                                                // after the current maximum.
                                                post = new Post(++maxPostNum, corpPost.Name, filialId, corpPost.Id, currUser.ProfileName);
                                                syncedPosts.Add(post);
                                            }
                                        }
                                        localUser.PostId = post.Id;
                                        needUpdateUser = true;
                                    }
                                }

                                if (corporateUser.DepartmentId != localUserDepartmentGlobalId)
                                {
                                    // Unlike posts, corporate departments must also belong to the
                                    // filial's global id.
                                    var corpDep = corporate.Departments.Where(x => x.FilialId == filial.GlobalId && x.Id == corporateUser.DepartmentId).FirstOrDefault();
                                    if (corpDep != null)
                                    {
                                        var department = localDepartments.Where(x => x.FilialId == filial.Id && (x.GlobalId == corpDep.Id || x.Name.ToUpper() == corpDep.Name.ToUpper())).FirstOrDefault();
                                        if (department == null)
                                        {
                                            // Departments created earlier in this run are reused,
                                            // so users sharing a new department share one row.
                                            department = syncedDepartments.Where(x => x.GlobalId == corpDep.Id).FirstOrDefault();
                                            if (department == null)
                                            {
                                                department = new Department(++maxDepartmentNum, corpDep.Name, filialId, corpDep.Id, currUser.ProfileName);
                                                syncedDepartments.Add(department);
                                            }
                                        }
                                        localUser.DepartmentId = department.Id;
                                        needUpdateUser = true;
                                    }
                                }
                            }
                            else if (!String.IsNullOrWhiteSpace(localUser.GlobalId))
                            {
                                localUser.UpdateGlobalId(null, currUser.ProfileName);
                                needUpdateUser = true;
                            }

                            if (needUpdateUser)
                            {
                                syncedUsers.Add(localUser);
                            }
                        }
                    }

                    // Posts and departments are added before the users that now reference them are
                    // updated.
                    await _repositoryManager.PostRepository.AddAsync(syncedPosts);
                    await _repositoryManager.DepartmentRepository.AddAsync(syncedDepartments);
                    await _repositoryManager.UserRepository.UpdateAsync(syncedUsers);
                }

                await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId, InteractionResultType.Completed);
            }
            catch (Exception exp)
            {
                // Guid.Empty means the failure came from the checks before logging started, so
                // there is no interaction entry to mark.
                if (taskId != Guid.Empty)
                {
                    await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, exp);
                } 
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Server, OperationType.Update, DebugLevel.FATAL, "Синхронизация справочника пользователей с корпоративными данными", exp);
                // The error reaches the caller with its original stack trace after both logs are
                // written.
                throw;
            }
        }
    }
}
