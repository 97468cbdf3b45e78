using System;
using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Роли пользователя в системе обучения
    /// </summary>
    [Flags]
    public enum Roles
    {
        /// <summary>
        /// Неопознанный пользователь
        /// </summary>
        [Description("Пользователь")]
        User = 0,

        /// <summary>
        /// Слушатель
        /// </summary>
        [Description("Слушатель")]
        Listener = 1,

        /// <summary>
        /// Аттестуемый
        /// </summary>
        [Description("Аттестуемый")]
        Attestable = 2,

        /// <summary>
        /// Тьютор
        /// </summary>
        [Description("Тьютор")]
        Tutor = 4,

        /// <summary>
        /// Методист
        /// </summary>
        [Description("Методист")]
        Methodist = 8,

        /// <summary>
        /// Администратор
        /// </summary>
        [Description("Администратор")]
        Administrator = 16
    }
}
