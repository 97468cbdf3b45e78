/*
 * Declares alert work: notices about training start and end in groups, group member and profile
 * changes, clearing user alerts by a day count, a user RSS feed, alert template reads and updates,
 * and mail sending. The notice calls take the acting user's name.
 */
using System.Net.Mail;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;

namespace WE.Services.Interfaces.Business
{
    public interface IAlertService
    {
        Task AddNotifyUserInGroupAboutTrainingEnd();
        Task ClearUserAlertsAsync(int days);
        Task<EntitysResponseDto<RssDto>> GetUserRssAsync(Guid? filialId, int search_param, string search_data, string curUserName);
        /// <summary>
        /// The NotificationEvent enum value comes from WE.Domain.Core.Enums and is passed together
        /// with the affected members and the acting user's name.
        /// </summary>
        Task AddNotifyUpdateUserInGroup(NotificationEvent alertEvent, IReadOnlyList<GroupMemberDto> groupMembers, string curUserName);
        Task AddNotifyUserInGroupAboutTrainingStart(IReadOnlyList<GroupDto> groups, string curUserName);
        Task<DataTableResponseDto<AlertTemplateDto>> GetAlertTemplatesAsync(SearchTableDto search);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetAlertTemplateAutocompleteRecordsAsync(SearchTableDto search);
        Task<EntityResponseDto<AlertTemplateDto>> GetAlertTemplateAsync(Guid id);
        Task AddNotifyDeleteProfiles(IReadOnlyList<UserProfileDto> users, string curUserName);
        Task AddNotifyUpdateProfile(NotificationEvent alertEvent, UserProfileDto userDetail, string curUserName);
        Task UpdateAlertTemplateAsync(AlertTemplateDto alertTemplate, string userName);
        /// <summary>
        /// attachments defaults to null, so call sites may leave it out; emails is any sequence of
        /// address strings.
        /// </summary>
        Task SendMail(string title, string body, IEnumerable<string> emails, IEnumerable<Attachment> attachments = null);
    }
}
