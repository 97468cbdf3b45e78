/*
 * Two search endpoints for users who have no membership in a given group. Each builds a LINQ
 * expression predicate, adds the group-exclusion clause, and hands it to the user repository.
 * GetNotSelectedNames returns strings for autocomplete; GetNotSelectedUsers returns a page of
 * mapped user profiles with page counts. On any exception, both write an error entry to the system
 * log and then rethrow it.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services
{
    internal sealed partial class AdminService : IAdminService
    {
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetNotSelectedNames(Guid groupId, SearchTableDto search)
        {
            try
            {
                // An empty term makes every Contains check below match, so without search text a
                // case only applies its null checks.
                var term = "";
                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                // These two selectors go together: the first picks the string value returned, the
                // second sets the order. Every case that changes one also changes the other, which
                // keeps the returned values aligned with their ordering.
                System.Linq.Expressions.Expression<Func<User, string>> orderKeySelector = x => x.Name;
                System.Linq.Expressions.Expression<Func<User, bool>> condition = PredicateBuilder.True<User>();
                // Keeps only users with zero memberships in groupId, so users already in the group
                // are never offered.
                condition = condition.And(m => m.Groups.Count(m => m.GroupId == groupId) == 0);
                Func<IQueryable<User>, IOrderedQueryable<User>> orderKeySelectorFunc = x => x.OrderBy(m => m.Name);

                // If search_param matches no case, no text filter is added and results stay
                // ordered by Name.
                switch (search.search_param)
                {
                    case (int)SearchByEnum.byName:
                        // The name match also accepts users whose Num contains the term; for
                        // example, term "12" matches Num 3120.
                        condition = condition.And(m => m.Name.ToLower().Contains(term) || (m.Num != null && m.Num.ToString().Contains(term)));
                        break;

                    case (int)SearchByEnum.byPersonnelNumber:
                        // Values are returned as Num strings but ordered by the numeric Num, so 9
                        // sorts before 10.
                        orderKeySelector = x => x.Num.ToString();
                        orderKeySelectorFunc = x => x.OrderBy(m => m.Num);
                        condition = condition.And(m => m.Num != null && m.Num.ToString().Contains(term));
                        break;

                    case (int)SearchByEnum.byFIO:
                        condition = condition.And(m => m.Name.ToLower().Contains(term));
                        break;

                    case (int)SearchByEnum.byLogin:
                        orderKeySelector = x => x.Login;
                        orderKeySelectorFunc = x => x.OrderBy(m => m.Login);
                        condition = condition.And(m => m.Login.ToLower().Contains(term));
                        break;

                    case (int)SearchByEnum.byEmail:
                        orderKeySelector = x => x.Email;
                        orderKeySelectorFunc = x => x.OrderBy(m => m.Email);
                        condition = condition.And(m => !String.IsNullOrEmpty(m.Email) && m.Email.ToLower().Contains(term));
                        break;

                    case (int)SearchByEnum.byDepartment:
                        orderKeySelector = x => x.Department.Name;
                        orderKeySelectorFunc = x => x.OrderBy(m => m.Department.Name);
                        condition = condition.And(m => m.DepartmentId != null && m.Department.Name.ToLower().Contains(term));
                        break;

                    case (int)SearchByEnum.byPost:
                        orderKeySelector = x => x.Post.Name;
                        orderKeySelectorFunc = x => x.OrderBy(m => m.Post.Name);
                        condition = condition.And(m => m.PostId != null && m.Post.Name.ToLower().Contains(term));
                        break;

                    case (int)SearchByEnum.byUserChanged:
                        orderKeySelector = x => x.UserHasChanged;
                        orderKeySelectorFunc = x => x.OrderBy(m => m.UserHasChanged);
                        condition = condition.And(m => !String.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }

                if (search.filialid != null)
                    condition = condition.And(m => m.FilialId == search.filialid.Value);

                condition = condition.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // The repository receives the predicate, ordering and string key, along with the
                // number 15.
                var users = await _repositoryManager.UserRepository.GetUniqueElementsAsync(condition, orderKeySelectorFunc, orderKeySelector, 15);

                return new EntityResponseDto<IReadOnlyList<string>>(users);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Api,
                     OperationType.Other,
                     DebugLevel.ERROR,
                     "Получение записей автозавершения при поиске участников, не входящих в программу аттестации",
                     ex);
                // A bare throw rethrows the original exception with its stack trace after it has
                // been logged.
                throw;
            }
        }

        public async Task<DataTableResponseDto<UserProfileDto>> GetNotSelectedUsers(Guid groupid, SearchTableDto search)
        {
            try
            {
                // The shared search predicate is built first, then narrowed to users outside the
                // group, so the count and the page query use the same filter.
                var query = this.GetUserSearchPredicate(search);
                query = query.And(u => u.Groups.Count(m=>m.GroupId == groupid) == 0);
                
                var orderKeySelectorFunc = this.GetUserOrderPredicate(search);

                // The total counts all matching rows, not just one page. For example, 31 rows with
                // rows = 15 gives ceil(2.07) = 3 pages; zero rows leaves totals at 0.
                var totalrows = await _repositoryManager.UserRepository.CountAsync(query);
                int totals = 0;
                if (totalrows != 0)
                    totals = (int)Math.Ceiling((double)totalrows / (double)search.rows);
                // Pages are 1-based: page 1 starts at 0, and page 3 with rows = 15 starts at 30.
                int start = (search.page - 1) * search.rows;

                var newest = await _repositoryManager
                    .UserRepository.GetUsersAsync(query, orderKeySelectorFunc, start, search.rows);

                return new DataTableResponseDto<UserProfileDto>(totals,
                    search.page,
                    totalrows,
                    ServiceMapper.Mapper.Map<IReadOnlyList<UserProfileDto>>(newest));
            }
            catch (Exception ex)
            {
                // The error is logged before the rethrow, so callers still receive the exception.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Api,
                     OperationType.Other,
                     DebugLevel.ERROR,
                     "Получение списка участников, не входящих в программу аттестации",
                     ex);
                throw;
            }
        }
    }
}
