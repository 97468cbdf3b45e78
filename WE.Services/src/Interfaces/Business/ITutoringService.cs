/*
 * Declares tutoring work on groups: group, group course and member grids with autocomplete and
 * report files; adding, updating, copying and deleting groups and their courses; including
 * members; making tutors; and training statistics reports per course or group. Every add, update,
 * copy, delete, include and make-tutor call takes the acting user's name.
 */
using WE.Services.Contracts;

namespace WE.Services.Interfaces.Business
{
    public interface ITutoringService
    {
        Task<DataTableResponseDto<UserGroupTableDto>> GetUserGroupsAsync(SearchTableDto search, string userName);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetUserGroupAutocompleteRecordsAsync(SearchTableDto search, string userName);
        /// <summary>
        /// This report and the group one below take userName, unlike
        /// GetProgramTrainingStatisticsReportAsync and GetGroupTrainingStatisticsReportAsync
        /// further down.
        /// </summary>
        Task<FileDto> GetProgramUserTrainingStatisticsReportAsync(Guid programid, string userName, string format, string template);
        Task<FileDto> GetGroupUserTrainingStatisticsReportAsync(Guid groupid, string userName, string format, string template);
        Task CopyGroupAsync(GroupDto group, string userName);
        Task<DataTableResponseDto<GroupTableDto>> GetGroupsAsync(SearchTableDto search);
        Task<DataTableResponseDto<GroupCourseTableDto>> GetGroupProgramsAsync(SearchTableDto search, Guid groupid);
        Task<DataTableResponseDto<GroupMemberTableDto>> GetGroupMembersAsync(SearchTableDto search, Guid groupid);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetGroupAutocompleteRecordsAsync(SearchTableDto search);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetGroupProgramAutocompleteRecordsAsync(SearchTableDto search, Guid groupId);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetGroupMemberAutocompleteRecordsAsync(SearchTableDto search, Guid groupId);
        /// <summary>
        /// filialId is optional, and the number comes back wrapped in SimpleResponseDto rather than
        /// EntityResponseDto.
        /// </summary>
        Task<SimpleResponseDto<int>> GetNextGroupNumberAsync(Guid? filialId);
        Task<EntityResponseDto<GroupDto>> GetGroupAsync(Guid id);
        Task<EntityResponseDto<GroupCourseDto>> GetGroupProgramAsync(Guid id);
        Task DeleteGroupsAsync(Guid[] ids, string userName);
        Task DeleteGroupProgramsAsync(Guid[] ids, string userName);
        /// <summary>
        /// Returns the removed members as GroupMemberDto, the list type that
        /// IAlertService.AddNotifyUpdateUserInGroup accepts.
        /// </summary>
        Task<IReadOnlyList<GroupMemberDto>> DeleteGroupMembersAsync(Guid[] ids, string userName);
        /// <summary>
        /// Keyed by program ids, not by group or member ids like the other deletes.
        /// </summary>
        Task DeleteGradeStatisticsAsync(Guid[] programIds, string userName);
        Task<FileDto> GetGroupTrainingStatisticsReportAsync(Guid groupid, string format, string template);
        Task<FileDto> GetGroupReportAsync(SearchTableDto search, string format, string template);
        Task<FileDto> GetGroupProgramReportAsync(SearchTableDto search, Guid groupid, string format, string template);
        Task<FileDto> GetGroupMemberReportAsync(SearchTableDto search, Guid groupid, string format, string template);
        Task<FileDto> GetProgramTrainingStatisticsReportAsync(Guid programid, string format, string template);
        Task AddGroupAsync(GroupDto group, string userName);
        Task UpdateGroupAsync(GroupDto group, string userName);
        Task AddGroupProgramAsync(GroupCourseDto progGroup, string userName);
        Task UpdateGroupProgramAsync(GroupCourseDto progGroup, string userName);
        /// <summary>
        /// Like DeleteGroupMembersAsync, returns a GroupMemberDto list that fits
        /// IAlertService.AddNotifyUpdateUserInGroup.
        /// </summary>
        Task<IReadOnlyList<GroupMemberDto>> IncludeMembersToGroupAsync(Guid[] ids, Guid groupid, string userName);
        /// <summary>
        /// One represent flag is passed with the whole id array.
        /// </summary>
        Task MakeATutorAsync(Guid[] ids, bool represent, string userName);
    }
}
