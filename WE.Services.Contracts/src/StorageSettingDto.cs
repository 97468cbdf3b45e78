/*
 * Validated retention settings for logs, temporary files, notifications, protocols and removed
 * content. Each value is an int that must lie from 10 to 100. An object made by the parameterless
 * constructor therefore fails validation until every field is set.
 */
using System.ComponentModel.DataAnnotations;

namespace WE.Services.Contracts
{
    public sealed class StorageSettingDto
    {
        public StorageSettingDto()
        {
        }

        /// <summary>
        /// Parameter names differ from property names: tmpFileStorage fills TempFilesStorageTime,
        /// removeContentTime fills RemoveContentStorageTime, and each other parameter fills the
        /// property that adds Time to its name. Callers must pass the seven ints in this order.
        /// </summary>
        public StorageSettingDto(int systemLogStorage, int interactionLogStorage, int sessionLogStorage,
            int tmpFileStorage, int notificationStorage, int protocolStorage, int removeContentTime)
        {
            SystemLogStorageTime = systemLogStorage;
            InteractionLogStorageTime = interactionLogStorage;
            SessionLogStorageTime = sessionLogStorage;
            TempFilesStorageTime = tmpFileStorage;
            NotificationStorageTime = notificationStorage;
            ProtocolStorageTime = protocolStorage;
            RemoveContentStorageTime = removeContentTime;
        }

        /// <summary>
        /// Range bounds are inclusive: 10 and 100 pass, while 9 and 101 fail with the Range
        /// message.
        /// </summary>
        [Required(ErrorMessage = "Пожалуйста укажите время хранение системных сообщений")]
        [Range(10, 100, ErrorMessage = "Время хранение системных сообщений должно быть значением от 10 до 100")]
        public int SystemLogStorageTime { get; set; }

        [Required(ErrorMessage = "Пожалуйста укажите время хранения журнала взаимодействия")]
        [Range(10, 100, ErrorMessage = "Время хранения журнала взаимодействия должно быть значением от 10 до 100")]
        public int InteractionLogStorageTime { get; set; }

        [Required(ErrorMessage = "Пожалуйста укажите время хранения журнала сессии")]
        [Range(10, 100, ErrorMessage = "Время хранения журнала сессии должно быть значением от 10 до 100")]
        public int SessionLogStorageTime { get; set; }

        [Required(ErrorMessage = "Пожалуйста укажите время хранения временных файлов")]
        [Range(10, 100, ErrorMessage = "Время хранения временных файлов должно быть значением от 10 до 100")]
        public int TempFilesStorageTime { get; set; }

        [Required(ErrorMessage = "Пожалуйста укажите время хранения уведомлений")]
        [Range(10, 100, ErrorMessage = "Время уведомлений сессии должно быть значением от 10 до 100")]
        public int NotificationStorageTime { get; set; }

        [Required(ErrorMessage = "Пожалуйста укажите время хранения протоколов")]
        [Range(10, 100, ErrorMessage = "Время хранения протоколов должно быть значением от 10 до 100")]
        public int ProtocolStorageTime { get; set; }

        [Required(ErrorMessage = "Пожалуйста укажите время хранения контента")]
        [Range(10, 100, ErrorMessage = "Время хранения контента должно быть значением от 10 до 100")]
        public int RemoveContentStorageTime { get; set; }
    }
}
