using System;
using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Bit flags, so several days combine into one value. For example, Monday | Friday = 1 + 16 =
    /// 17. None (0) must stay zero for HasFlag-style checks to work.
    /// </summary>
    [Flags]
    public enum Days
    {
        /// <summary>
        /// Ничего
        /// </summary>
        [Description("Не выбрано")]
        None = 0,

        /// <summary>
        /// Понедельник
        /// </summary>
        [Description("Понедельник")]
        Monday = 1,

        /// <summary>
        /// Вторник
        /// </summary>
        [Description("Вторник")]
        Tuesday = 2,

        /// <summary>
        /// Среда
        /// </summary>
        [Description("Среда")]
        Wednesday = 4,

        /// <summary>
        /// Четверг
        /// </summary>
        [Description("Четверг")]
        Thursday = 8,

        /// <summary>
        /// Пятница
        /// </summary>
        [Description("Пятница")]
        Friday = 16,

        /// <summary>
        /// Суббота
        /// </summary>
        [Description("Суббота")]
        Saturday = 32,

        /// <summary>
        /// Воскресенье
        /// </summary>
        [Description("Воскресенье")]
        Sunday = 64
    }
}
