using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Возможные статусы выполнения задачи планировщика
    /// </summary>
    public enum InteractionResultType
    {
        /// <summary>
        /// Ожидание выполнения задачи
        /// </summary>
        [Description("Ожидание")]
        Wait,

        /// <summary>
        /// Задача выполняется
        /// </summary>
        [Description("Выполнение")]
        Run,

        /// <summary>
        /// Выполнение задачи успешно завершено
        /// </summary>
        [Description("Выполнено")]
        Completed,

        /// <summary>
        /// Запрошено выполнение задачи
        /// </summary>
        [Description("Запрошено")]
        Request,

        /// <summary>
        /// Ошибка выполнения задачи
        /// </summary>
        [Description("Ошибка")]
        Error
    }
}
