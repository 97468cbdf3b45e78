/*
 * Pages and autocompletes users that are outside a given group, for a grid-style table. Both
 * methods derive a role filter and a data-area filter from search.ParentUnit, build a not-in-group
 * specification from search.FilterExpression and the group id, and pass all three to
 * UserRepository. The page method maps repository rows to UserProfileDto and adds a total count;
 * the autocomplete method returns the repository's values for one column.
 */
namespace WE.Services
{
    using WE.Domain.Interfaces;
    using WE.Common.Security;
    using WE.Common.Specifications.Base;
    using WE.Common.Specifications.Queries.Base;
    using WE.Domain.Core.Entities;
    using WE.Domain.Core.Enums;
    using WE.Domain.Core.Keys;
    using WE.Domain.Core.QueryModels;
    using WE.Domain.Core.Specifications.FilterAttributes.UserFilters;
    using WE.Domain.Core.Specifications.SortingAttributes;
    using WE.Domain.Core.ValueObjects;
    using WE.Domain.Interfaces.Repositories.Manager;
    using WE.Services.Contracts.Base;
    using WE.Services.Interfaces.Business;
    using WE.Services.Interfaces.License;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Contracts;

    internal sealed partial class AdminService : IAdminService
    {
        /// <summary>
        /// Retrieves List&lt;UserProfileDto&gt; that more specific to table requests
        /// </summary>
        /// <param name="search">search properties</param>
        /// <returns></returns>
        public async Task<DataTableResponseDto<UserProfileDto>> GetNotInGroupMembersAsync(SearchTableDto search, Guid groupid)
        {
            DataTableResponseDto<UserProfileDto> setup = new();


            // Both filters go to the page query and to the count query alike, so the two agree on
            // which users are in scope.
            Roles? userRoles = GetRoleFilter(search.ParentUnit);

            Guid? dataAreaFilter = GetDataAreaFilter(search.ParentUnit);

            Specification<QmUserProfile, BaseSortAttribute<QmUserProfile>>? spec = FilterUserHelper.GetNotInCurrentGroupFilterSpecification(search.FilterExpression, groupid);

            // Page start, size and ordering are read from setup.DbTableState, the state of the
            // response object created above.
            setup.DataSet = (await this._repositoryManager.UserRepository.GetToTableAsync(setup.DbTableState.StartIndex, setup.DbTableState.Limit,
                setup.DbTableState.OrderArray, spec, dataAreaFilter, userRoles)).Select(m => new UserProfileDto
                {
                    Id = m.Id,
                    Login = m.Login,
                    Family = m.Family,
                    Name = m.Name,
                    Surname = m.Surname,
                    Phone = m.Phone,
                    Email = m.Email,
                    Password = m.Password,
                    Position = m.Position,
                    Department = m.Department,
                    Roles = (int)m.Roles,
                    IsDisane = m.IsAnalysisDisane,
                    IsMorph = m.IsAnalysisMorph,
                    IsPonderers = m.IsAnalysisPonderers,
                    IsGraphic = m.IsAnalysisGraphic,
                    IsAdmin = m.IsAdmin
                }
            ).ToList();

            // The count keeps the group id, role and data-area filters but passes an empty filter
            // expression in place of search.FilterExpression, so DbTotalRecords does not depend on
            // the filter the page query used.
            Specification<QmUserProfile, BaseSortAttribute<QmUserProfile>> specCounter = FilterUserHelper.GetNotInCurrentGroupFilterSpecification(string.Empty, groupid);
            setup.DbTableState.DbTotalRecords = await this._repositoryManager.UserRepository.GetToTableCountAsync(specCounter, dataAreaFilter, userRoles);

            return setup;
        }

        /// <summary>
        /// Retrieves List&lt;string&gt; that
        /// consists of unique values of current table column
        /// </summary>
        /// <param name="search">search properties</param>
        /// <returns></returns>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetNotInGroupMemberAutocompleteRecordsAsync(SearchTableDto search, Guid groupId)
        {
            EntityResponseDto<IReadOnlyList<string>> response = new();

            Roles? userRoles = GetRoleFilter(search.ParentUnit);

            Guid? dataAreaFilter = GetDataAreaFilter(search.ParentUnit);

            Specification<QmUserProfile, BaseSortAttribute<QmUserProfile>>? spec = FilterUserHelper.GetNotInCurrentGroupFilterSpecification(search.FilterExpression, groupId);

            // Column and row limit come from search.Autocomplete; the same specification and
            // filters as the page query restrict which users' values are returned.
            response.Records = await this._repositoryManager.UserRepository.GetToTableNotInCurrentGroupAutocompleteRecordsAsync(
                search.Autocomplete.Column, spec, search.Autocomplete.Limit, dataAreaFilter, userRoles);

            return response;
        }
    }
}
