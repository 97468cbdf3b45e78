/*
 * Holds general application settings: database version, software names, content update date,
 * announcement text with its speed and font, and the maximum upload file size. All values are
 * plain settable properties. The parameterless constructor keeps the speed and font defaults,
 * which the full constructor overwrites.
 */
using System.ComponentModel.DataAnnotations;

namespace WE.Services.Contracts
{
    public sealed class GeneralSettingDto
    {
        public GeneralSettingDto()
        {
        }

        public GeneralSettingDto(string versionDb, string softwareName, string softwareShortName,
            string dateUpdateContent, string? announcement, string? announcementSpeed, string? announcementFont, int maximumUploadFileSize)
        {
            VersionDb = versionDb;
            SoftwareName = softwareName;
            SoftwareShortName = softwareShortName;
            DateUpdateContent = dateUpdateContent;
            Announcement = announcement;
            AnnouncementSpeed = announcementSpeed;
            AnnouncementFont = announcementFont;
            MaximumUploadFileSize = maximumUploadFileSize;
        }

        public string VersionDb { get; set; }

        public string SoftwareName { get; set; }

        public string SoftwareShortName { get; set; }

        public string DateUpdateContent { get; set; }

        public string? Announcement { get; set; }

        /// <summary>
        /// Range with integer bounds checks this string as a number, so text from "1" to "100"
        /// passes, while Required rejects null or empty text.
        /// </summary>
        [Required]
        [Range(1, 100, ErrorMessage = "Скорость бегущей строки должны быть значением от 1 до 100")]
        public string? AnnouncementSpeed { get; set; } = "1";

        public string AnnouncementFont { get; set; } = "8pt";

        public int MaximumUploadFileSize { get; set; }
    }
}
