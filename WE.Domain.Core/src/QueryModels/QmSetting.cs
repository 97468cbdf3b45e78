/*
 * Read models for settings. QmSetting carries application-wide values: database version, software
 * names, a content date and announcement values held as strings, retention periods for logs, temp
 * files, notifications, protocols and removed content, an upload size limit and question-update
 * reminder values; it has no id or audit base. QmInteractionSetting holds connection data for one
 * external system and filial, with change audit. All values are copied unchecked into readonly
 * fields.
 */
using System;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmSetting
    {
        public readonly string VersionDb;

        public readonly string SoftwareName;
        public readonly string SoftwareShortName;

        /// <summary>
        /// DateUpdateContent, AnnouncementSpeed and AnnouncementFont are strings, not dates or
        /// numbers, and the constructor stores them without parsing.
        /// </summary>
        public readonly string DateUpdateContent;
        public readonly string Announcement;
        public readonly string AnnouncementSpeed;
        public readonly string AnnouncementFont;

        /// <summary>
        /// Retention periods are plain ints; no unit conversion or range check is applied here, so
        /// zero or negative values pass through.
        /// </summary>
        public readonly int SystemLogStorageTime;
        public readonly int InteractionLogStorageTime;
        public readonly int SessionLogStorageTime;
        public readonly int TempFilesStorageTime;
        public readonly int NotificationStorageTime;
        public readonly int ProtocolStorageTime;
        public readonly int RemoveContentStorageTime;

        public readonly int MaximumUploadFileSize;

        public readonly int RemindAboutNeedUpdateQuestion;
        public readonly int DeadlineForUpdatingQuestion;
        public readonly int QuestionOnUpdateAutoReportDay;

        /// <summary>
        /// Parameter names differ from some field names (for example, systemLogStorage sets
        /// SystemLogStorageTime, tmpFileStorage sets TempFilesStorageTime and removeContentTime
        /// sets RemoveContentStorageTime). The eleven int parameters are positional, so swapping
        /// two of them still compiles.
        /// </summary>
        public QmSetting(string versionDb, string softwareName, string softwareShortName, string dateUpdateContent,
            string announcement, string announcementSpeed, string announcementFont, int systemLogStorage, int interactionLogStorage,
            int sessionLogStorage, int tmpFileStorage, int notificationStorage, int protocolStorage, int removeContentTime,
            int maximumUploadFileSize, int remindAboutNeedUpdateQuestion, int deadlineForUpdatingQuestion, int questionOnUpdateAutoReportDay)
        {
            VersionDb = versionDb;
            SoftwareName = softwareName;
            SoftwareShortName = softwareShortName;
            DateUpdateContent = dateUpdateContent;
            Announcement = announcement;
            AnnouncementSpeed = announcementSpeed;
            AnnouncementFont = announcementFont;

            SystemLogStorageTime = systemLogStorage;
            InteractionLogStorageTime = interactionLogStorage;
            SessionLogStorageTime = sessionLogStorage;
            TempFilesStorageTime = tmpFileStorage;
            NotificationStorageTime = notificationStorage;
            ProtocolStorageTime = protocolStorage;
            RemoveContentStorageTime = removeContentTime;
            MaximumUploadFileSize = maximumUploadFileSize;

            RemindAboutNeedUpdateQuestion = remindAboutNeedUpdateQuestion;
            DeadlineForUpdatingQuestion = deadlineForUpdatingQuestion;
            QuestionOnUpdateAutoReportDay = questionOnUpdateAutoReportDay;
        }
    }


    public sealed class QmInteractionSetting : QmChanged
    {
        public readonly ExternalSystemType ExternalSystem;
        public readonly string UserName;
        /// <summary>
        /// Kept as the byte array passed in, not as text; the constructor does not copy or
        /// transform it.
        /// </summary>
        public readonly byte[] Password;
        public readonly string Endpoint;
        public readonly string Parameters;
        /// <summary>
        /// Port, EnableSsl and SaveDataBuffer are nullable, so a null value stays distinct from
        /// zero or false.
        /// </summary>
        public readonly int? Port;
        public readonly string FromUser;
        public readonly bool? EnableSsl;
        public readonly bool? SaveDataBuffer;
        /// <summary>
        /// Kept as a string and stored without parsing.
        /// </summary>
        public readonly string SynchroTime;
        public readonly Days StartLoadingDays;
        /// <summary>
        /// Nullable, so a setting can have no filial; FilialName is stored separately and is not
        /// checked against it.
        /// </summary>
        public readonly Guid? FilialId;
        public readonly string FilialName;

        public QmInteractionSetting(
            Guid id,
            ExternalSystemType externalSystem,
            string userName,
            byte[] password,
            string endpoint,
            string parameters,
            int? port,
            string fromUser,
            bool? enableSsl,
            bool? saveDataBuffer,
            string synchroTime,
            Days startLoadingDays,
            Guid? filialId,
            string filialName,
            string userHasChanged, DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
        {
            ExternalSystem = externalSystem;
            UserName = userName;
            Password = password;
            Endpoint = endpoint;
            Parameters = parameters;
            Port = port;
            FromUser = fromUser;
            EnableSsl = enableSsl;
            SaveDataBuffer = saveDataBuffer;
            SynchroTime = synchroTime;
            StartLoadingDays = startLoadingDays;
            FilialId = filialId;
            FilialName = filialName;
        }
    }
}
