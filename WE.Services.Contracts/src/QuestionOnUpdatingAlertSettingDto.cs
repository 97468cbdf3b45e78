/*
 * Validated settings for question-update alerts: the reminder time, the update deadline and the
 * day the automatic report is built. Each value is an int checked by Required and Range, so the
 * zeros left by the parameterless constructor fail validation until they are set.
 */
using System.ComponentModel.DataAnnotations;

namespace WE.Services.Contracts
{
    public sealed class QuestionOnUpdatingAlertSettingDto
    {
        public QuestionOnUpdatingAlertSettingDto()
        {
        }

        public QuestionOnUpdatingAlertSettingDto(int remindAboutNeedUpdateQuestion,
            int deadlineForUpdatingQuestion, int questionOnUpdateAutoReportDay)
        {
            RemindAboutNeedUpdateQuestion = remindAboutNeedUpdateQuestion;
            DeadlineForUpdatingQuestion = deadlineForUpdatingQuestion;
            QuestionOnUpdateAutoReportDay = questionOnUpdateAutoReportDay;
        }

        /// <summary>
        /// For an int, the Range bounds of 1 to 100 are what reject an unset 0.
        /// </summary>
        [Required(ErrorMessage = "Пожалуйста укажите время для напоминаний о необходимости обновить вопрос в своем составе")]
        [Range(1, 100, ErrorMessage = "Время для напоминания о необходимости обновить вопрос должно быть значением от 1 до 100")]
        public int RemindAboutNeedUpdateQuestion { get; set; }

        [Required(ErrorMessage = "Пожалуйста укажите предельный срок обновления вопросов")]
        [Range(1, 100, ErrorMessage = "Время предельного срока обновления вопросов должно быть значением от 1 до 100")]
        public int DeadlineForUpdatingQuestion { get; set; }

        /// <summary>
        /// This value allows only 1 to 12.
        /// </summary>
        [Required(ErrorMessage = "Пожалуйста укажите дата формирования автоотчета")]
        [Range(1, 12, ErrorMessage = "Дата формирования автоотчета должно быть значением от 1 до 12")]
        public int QuestionOnUpdateAutoReportDay { get; set; }
    }
}
