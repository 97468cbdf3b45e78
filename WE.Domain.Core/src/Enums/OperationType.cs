using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Перечень возможных операций над объектами
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// Создание объекта
        /// </summary>
        [Description("Создание")]
        Create,

        /// <summary>
        /// Чтение сведений
        /// </summary>
        [Description("Чтение")]
        Read,

        /// <summary>
        /// Обновление объекта
        /// </summary>
        [Description("Модификация")]
        Update,

        /// <summary>
        /// Удаление объекта
        /// </summary>
        [Description("Удаление")]
        Delete,

        /// <summary>
        /// Копирование объекта
        /// </summary>
        [Description("Копирование")]
        Copy,
        [Description("Прочее")]
        Other
    }
}
