using System;

namespace WE.Domain.Core.Keys
{
    /// <summary>
    /// Параметры настройки тренажёра.
    /// </summary>
    public sealed class SettingKeys
    {
        /// <summary>
        /// Общие параметры.
        /// </summary>
        public sealed class General
        {
            /// <summary>
            /// Версия базы данных.
            /// </summary>
            public static readonly Guid VersionDb = new("{0000000A-0000-0000-0001-000000000001}");

            /// <summary>
            /// Полное наименование программного продукта.
            /// </summary>
            public static readonly Guid SoftwareName = new("{0000000A-0000-0000-0001-000000000002}");

            /// <summary>
            /// Наименование программного продукта.
            /// </summary>
            public static readonly Guid SoftwareShortName = new("{0000000A-0000-0000-0001-000000000003}");

            /// <summary>
            /// Дата обновления содержимого.
            /// </summary>
            public static readonly Guid DateUpdateContent = new("{0000000A-0000-0000-0001-000000000004}");

            /// <summary>
            /// Признак необходимости размещения на главной странице бегущей строки с указанным текстом.
            /// </summary>
            public static readonly Guid Announcement = new("{0000000A-0000-0000-0001-000000000005}");

            /// <summary>
            /// Формат текста бегущей строки.
            /// </summary>
            public static readonly Guid AnnouncementFont = new("{0000000A-0000-0000-0001-000000000006}");

            /// <summary>
            /// Скорость отображения текста бегущей строки.
            /// </summary>
            public static readonly Guid AnnouncementSpeed = new("{0000000A-0000-0000-0001-000000000007}");

            /// <summary>
            /// Максимальный размер отправляемого файла.
            /// </summary>
            public static readonly Guid MaximumUploadFileSize = new("{0000000A-0000-0000-0001-000000000008}");

        }

        /// <summary>
        /// Параметры ведения журналов.
        /// </summary>
        public sealed class Logging
        {
            /// <summary>
            /// Хранить журнал системных событий в течение.
            /// </summary>
            public static readonly Guid SystemLogStorage = new("{0000000A-0000-0000-0002-000000000001}");

            /// <summary>
            /// Хранить журнал взаимодействий в течение.
            /// </summary>
            public static readonly Guid InteractionLogStorage = new("{0000000A-0000-0000-0002-000000000002}");

            /// <summary>
            /// Хранить журнал сессий в течение.
            /// </summary>
            public static readonly Guid SessionLogStorage = new("{0000000A-0000-0000-0002-000000000003}");

            /// <summary>
            /// Хранить временные файлы в течение.
            /// </summary>
            public static readonly Guid TmpFileStorage = new("{0000000A-0000-0000-0002-000000000004}");

            /// <summary>
            /// Хранить журнал оповещений в течение.
            /// </summary>
            public static readonly Guid NotificationStorage = new("{0000000A-0000-0000-0002-000000000005}");

            /// <summary>
            /// Хранить журнал протоколов в течение.
            /// </summary>
            public static readonly Guid ProtocolStorage = new("{0000000A-0000-0000-0002-000000000006}");

            /// <summary>
            /// Хранить журнал загрузок из внешней системы в течение.
            /// </summary>
            public static readonly Guid RemoveContentStorage = new("{0000000A-0000-0000-0002-000000000007}");
        }

        /// <summary>
        /// Вопросы на проработку.
        /// </summary>
        public sealed class VerificationQuestion
        {
            /// <summary>
            /// Крайний срок обновления вопроса на проработку сотрудником.
            /// </summary>
            public static readonly Guid DeadlineForVerificationQuestion = new("{0000000A-0000-0000-0003-000000000001}");

            /// <summary>
            /// Напоминать сотруднику о необходимости проработки вопроса через.
            /// </summary>
            public static readonly Guid RemindAboutNeedVerificationQuestion = new("{0000000A-0000-0000-0003-000000000002}");

            /// <summary>
            /// В день автоотчета формировать вопрос на проработку.
            /// </summary>
            public static readonly Guid QuestionOnVerificationAutoReportDay = new("{0000000A-0000-0000-0003-000000000003}");
        }
    }
}
