/*
 * Reads system settings stored as key/value rows, where Id is the key from SettingKeys and Name
 * holds the value text. Every query starts from BuildQuery, inherited from BaseRepository over the
 * WeContext passed to the constructor. Single-value readers fetch one row by key. GetSettingAsync
 * loads all non-empty rows in one query and folds them into a QmSetting snapshot, falling back to
 * built-in defaults for missing or unparseable numbers.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Settings;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories.Settings
{
    internal sealed class SystemSettingRepository : BaseRepository<SystemSetting>, ISystemSettingRepository
    {
        #region Constructor
        public SystemSettingRepository(WeContext dbContext) : base(dbContext)
        {
        }
        #endregion

        #region Public

        public async Task<string> GetSoftwareNameAsync()
        {
            try
            {
                // Only the Name column is projected. FirstOrDefaultAsync yields null when no row
                // has this key.
                return await BuildQuery(m => m.Id == SettingKeys.General.SoftwareName).Select(m => m.Name).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<QmSetting?> GetSettingAsync()
        {
            try
            {
                // Rows whose value is null or empty are dropped in the query, so a key stored with
                // an empty value behaves exactly like a missing key and keeps its default below.
                // Only Id and Name are selected, keeping the projection small.
                var items = await BuildQuery(null).Where(m => !string.IsNullOrEmpty(m.Name)).Select(m => new
                {
                    m.Id,
                    m.Name,
                })
                    .ToListAsync();

                // With no usable rows at all, callers get null instead of a snapshot made entirely
                // of defaults.
                if (items.Count == 0)
                    return null;

                // These numeric defaults survive whenever their key is absent, empty or not an
                // integer. For example, a SystemLogStorage value of "45" gives 45, while "abc"
                // leaves 60.
                var logDaySystemLog = 60;
                var logDayProtocol = 90;
                var logDaySession = 30;
                var logDayInteraction = 15;
                var logDayTmpFile = 10;
                var logDayNotification = 30;
                var logDayRemoveContent = 1;
                var maximumUploadFileSize = 1;
                var deadlineForVerificationQuestion = 0;
                var remindAboutNeedVerificationQuestion = 0;
                var questionOnVerificationAutoReportDay = 0;

                // Text settings default to empty strings, so only the row-level null case above
                // can make the result null.
                var versionDb = "";
                var softwareName = "";
                var softwareShortName = "";
                var dateUpdateContent = "";
                var announcement = "";
                var announcementFont = "";
                var announcementSpeed = "";
                // Shared out-target for every int.TryParse in the loop. It is reset each pass, and
                // each assignment uses val only after a successful parse.
                var val = 0;

                foreach (var item in items)
                {
                    val = 0;

                    // Keys are matched by Id in a single else-if chain. When a numeric key fails
                    // to parse, its branch is false and the chain moves on without matching any
                    // other Id, so the default holds. If two rows shared an Id, the later one in
                    // list order would overwrite the earlier.
                    if (item.Id == SettingKeys.General.VersionDb)
                        versionDb = item.Name;
                    else if (item.Id == SettingKeys.General.SoftwareName)
                        softwareName = item.Name;
                    else if (item.Id == SettingKeys.General.SoftwareShortName)
                        softwareShortName = item.Name;
                    else if (item.Id == SettingKeys.General.DateUpdateContent)
                        dateUpdateContent = item.Name;
                    else if (item.Id == SettingKeys.General.Announcement)
                        announcement = item.Name;
                    else if (item.Id == SettingKeys.General.AnnouncementFont)
                        announcementFont = item.Name;
                    else if (item.Id == SettingKeys.General.AnnouncementSpeed)
                        announcementSpeed = item.Name;
                    else if (item.Id == SettingKeys.Logging.SystemLogStorage && int.TryParse(item.Name, out val))
                        logDaySystemLog = val;
                    else if (item.Id == SettingKeys.Logging.ProtocolStorage && int.TryParse(item.Name, out val))
                        logDayProtocol = val;
                    else if (item.Id == SettingKeys.Logging.SessionLogStorage && int.TryParse(item.Name, out val))
                        logDaySession = val;
                    else if (item.Id == SettingKeys.Logging.InteractionLogStorage && int.TryParse(item.Name, out val))
                        logDayInteraction = val;
                    else if (item.Id == SettingKeys.Logging.TmpFileStorage && int.TryParse(item.Name, out val))
                        logDayTmpFile = val;
                    else if (item.Id == SettingKeys.Logging.NotificationStorage && int.TryParse(item.Name, out val))
                        logDayNotification = val;
                    else if (item.Id == SettingKeys.Logging.RemoveContentStorage && int.TryParse(item.Name, out val))
                        logDayRemoveContent = val;
                    else if (item.Id == SettingKeys.General.MaximumUploadFileSize && int.TryParse(item.Name, out val))
                        maximumUploadFileSize = val;
                    else if (item.Id == SettingKeys.VerificationQuestion.DeadlineForVerificationQuestion && int.TryParse(item.Name, out val))
                        deadlineForVerificationQuestion = val;
                    else if (item.Id == SettingKeys.VerificationQuestion.RemindAboutNeedVerificationQuestion && int.TryParse(item.Name, out val))
                        remindAboutNeedVerificationQuestion = val;
                    else if (item.Id == SettingKeys.VerificationQuestion.QuestionOnVerificationAutoReportDay && int.TryParse(item.Name, out val))
                        questionOnVerificationAutoReportDay = val;
                }
                // Arguments are positional, so this order must follow QmSetting's constructor
                // rather than the declaration order above. Speed comes before font, and
                // interaction and session logs come before the others.
                return new QmSetting(
                    versionDb,
                    softwareName,
                    softwareShortName,
                    dateUpdateContent,
                    announcement,
                    announcementSpeed,
                    announcementFont,
                    logDaySystemLog,
                    logDayInteraction,
                    logDaySession,
                    logDayTmpFile,
                    logDayNotification,
                    logDayProtocol,
                    logDayRemoveContent,
                    maximumUploadFileSize,
                    remindAboutNeedVerificationQuestion,
                    deadlineForVerificationQuestion,
                    questionOnVerificationAutoReportDay
                    );
            }
            catch
            {
                throw;
            }
        }

        public async Task<int> GetMaximumUploadFileSizeAsync()
        {
            try
            {
                // Unlike GetSettingAsync, where this value defaults to 1, this method returns 0
                // when the row is missing, empty or unparseable.
                var value = await BuildQuery(m => m.Id == SettingKeys.General.MaximumUploadFileSize).Select(m => m.Name).FirstOrDefaultAsync();
                if (string.IsNullOrEmpty(value))
                    return 0;

                // int.TryParse accepts surrounding whitespace and a leading sign, so "-3" returns
                // -3, while a decimal such as "2.5" fails and falls through to 0.
                if (int.TryParse(value, out var val))
                    return val;

                return 0;
            }
            catch
            {
                throw;
            }
        }

        public async Task<int> GetDeadlineForUpdatingQuestionAsync()
        {
            try
            {
                // Reads the same key that GetSettingAsync exposes as
                // deadlineForVerificationQuestion, with the same 0 default used there.
                var value = await BuildQuery(m => m.Id == SettingKeys.VerificationQuestion.DeadlineForVerificationQuestion).Select(m => m.Name).FirstOrDefaultAsync();
                if (string.IsNullOrEmpty(value))
                    return 0;

                // The parse result is returned unchanged, so negative values are not filtered out
                // here.
                if (int.TryParse(value, out var val))
                    return val;

                return 0;
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
