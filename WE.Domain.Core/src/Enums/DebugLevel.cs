using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Уровень отладки
    /// </summary>
    public enum DebugLevel
    {
        /// <summary>
        /// Очень вероятно, что это обрабатываемое событие относится к проблеме
        /// </summary>
        [Description("TRACE")]
        TRACE,

        /// <summary>
        /// Информация, полезная для отладки приложения
        /// </summary>
        [Description("DEBUG")]
        DEBUG,

        /// <summary>
        /// Общая информация, описывающая ход программы
        /// </summary>
        [Description("INFO")]
        INFO,

        /// <summary>
        /// События, которые могут привести к возникновению ошибки или, наоборот, вызовут не отвечающее за это поведение
        /// </summary>
        [Description("WARN")]
        WARN,

        /// <summary>
        /// События, каждое их которых потенциально может привести к нарушению основного жизненного цикла приложения
        /// отдельный пользователь не может повлиять на возникновение таких обстоятельств
        /// </summary>
        [Description("ERROR")]
        ERROR,

        /// <summary>
        /// Некорректная работа системы целиком
        /// события, возникшие из-за действия пользователя, влекут за собой сбои в работе системы
        /// </summary>
        [Description("FATAL")]
        FATAL
    }
}
