/*
 * Declares the administration contract for users, filials, posts and departments. It covers paged
 * table queries driven by SearchTableDto, term-filtered lookups, next-number queries,
 * single-record reads, deletes, report and import-template downloads, imports from a MemoryStream,
 * corporate-data syncs, and user logout and role changes. Read methods mostly return response DTO
 * wrappers, while changes take the acting user's name as userName.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Services.Contracts;

namespace WE.Services.Interfaces.Business
{
    /// <summary>
    /// Query results come in three wrappers: DataTableResponseDto for paged tables,
    /// EntityResponseDto for lists or single records, and SimpleResponseDto&lt;int&gt; for
    /// next-number queries; a few members return bare values instead.
    /// </summary>
    public interface IAdminService
    {
        /// <summary>
        /// Syncs the given branch's staff with corporate data on behalf of the named user; throws
        /// when rights or settings are missing.
        /// </summary>
        Task SyncUsersWithCorporateDataAsync(Guid filialId, string userName);

        Task LogoutUsersIfLicenseViolated(string currentDirectory);
        /// <summary>
        /// Both not-selected lookups are scoped to one group; this one names its parameter groupid,
        /// the next groupId.
        /// </summary>
        Task<DataTableResponseDto<UserProfileDto>> GetNotSelectedUsers(Guid groupid, SearchTableDto search);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetNotSelectedNames(Guid groupId, SearchTableDto search);
        Task<bool> IsUserHasEditRightsOnFilialAsync(Guid id, string userName);
        /// <summary>
        /// Overloads split by argument: a term, empty by default, yields a TextDto list, and a
        /// SearchTableDto yields a paged table; the post and department pairs follow the same
        /// pattern with an optional filialId.
        /// </summary>
        Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetUsersAsync(string term = "");
        Task<DataTableResponseDto<UserProfileDto>> GetUsersAsync(SearchTableDto search);
        Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetPostsAsync(Guid? filialId, string term = "");
        Task<DataTableResponseDto<PostTableDto>> GetPostsAsync(SearchTableDto search);
        Task<DataTableResponseDto<DepartmentTableDto>> GetDepartmentsAsync(SearchTableDto search);
        Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetDepartmentsAsync(Guid? filialId, string term = "");
        Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetFilialsAsync(string term = "");
        Task<EntityResponseDto<IReadOnlyList<string>>> GetUserAutocompleteRecordsAsync(SearchTableDto search);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetDepartmentAutocompleteRecordsAsync(SearchTableDto search);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetPostAutocompleteRecordsAsync(SearchTableDto search);
        /// <summary>
        /// Numbering queries take a nullable filialId, except the filial one, which has no scope
        /// argument.
        /// </summary>
        Task<SimpleResponseDto<int>> GetNextUserNumberAsync(Guid? filialId);
        Task<SimpleResponseDto<int>> GetNextFilialNumberAsync();
        Task<SimpleResponseDto<int>> GetNextPostNumberAsync(Guid? filialId);
        Task<SimpleResponseDto<int>> GetNextDepartmentNumberAsync(Guid? filialId);
        Task<EntityResponseDto<UserProfileSecurityDto>> GetUserAsync(Guid id);
        Task<EntityResponseDto<FilialDto?>> GetFilialAsync(Guid id);
        Task<EntityResponseDto<PostDto>> GetPostAsync(Guid id);
        Task<EntityResponseDto<DepartmentDto>> GetDepartmentAsync(Guid id);
        /// <summary>
        /// Returns a list of UserProfileDto, unlike the post and department deletes, which return a
        /// bare Task.
        /// </summary>
        Task<IReadOnlyList<UserProfileDto>> DeleteUsersAsync(Guid[] ids, string userName);
        Task DeletePostsAsync(Guid[] ids, string userName);
        Task DeleteDepartmentsAsync(Guid[] ids, string userName);
        /// <summary>
        /// Reports are built from a format and a template string and come back as a FileDto; the
        /// filial report takes no SearchTableDto.
        /// </summary>
        Task<FileDto> GetUserReportAsync(SearchTableDto search, string format, string template);
        Task<FileDto> GetFilialReportAsync(string format, string template);
        Task<FileDto> GetPostReportAsync(SearchTableDto search, string format, string template);
        Task<FileDto> GetDepartmentReportAsync(SearchTableDto search, string format, string template);
        Task SyncFilialsWithCorporateDataAsync(string userName);
        Task SyncPostsWithCorporateDataAsync(Guid filialId, string userName);
        Task SyncDepartmentsWithCorporateDataAsync(Guid filialId, string userName);
        /// <summary>
        /// Imports read from a MemoryStream into the given filial and return an int; the post
        /// overload spells the type as System.IO.MemoryStream, which is the same type.
        /// </summary>
        Task<int> ImportUsersAsync(MemoryStream ms, Guid filialId, string userName);
        Task<int> ImportDepartmentsAsync(MemoryStream ms, Guid filialId, string userName);
        Task<int> ImportPostsAsync(System.IO.MemoryStream ms, Guid filialId, string userName);
        Task<FileDto> GetUserImportTemplateAsync();
        Task<FileDto> GetPostImportTemplateAsync();
        Task<FileDto> GetDepartmentImportTemplateAsync();
        Task UsersLogoutAsync(Guid[] ids, string userName);
        Task UpdateUsersRolesAsync(Guid[] ids, IEnumerable<int> roles, string userName);
        Task AddUserAsync(UserProfileSecurityDto data, string userName);
        Task UserUpdateAsync(UserProfileSecurityDto data, string userName);
        Task<Guid> GetFilialId(string name);
        Task<EntityResponseDto<NameDto?>> GetFilialHavingAccessSystemDataAsync();
        Task<DataTableResponseDto<FilialTreeDto>> GetFilialTreeAsync();
        Task AddFilialAsync(FilialDto? data, string userName);
        Task UpdateFilialAsync(FilialDto? data, string userName);
        /// <summary>
        /// Deletes a single filial by id, whereas the user, post and department deletes take
        /// arrays.
        /// </summary>
        Task DeleteFilialAsync(Guid id, string userName);
        Task AddPostAsync(PostDto data, string userName);
        Task UpdatePostAsync(PostDto data, string userName);
        Task AddDepartmentAsync(DepartmentDto data, string userName);
        Task UpdateDepartmentAsync(DepartmentDto data, string userName);
    }
}
