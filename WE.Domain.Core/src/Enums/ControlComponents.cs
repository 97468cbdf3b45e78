using System;
using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Проверяемые компоненты контроля
    /// </summary>
    [Flags]
    public enum ControlComponents
    {
        /// <summary>
        /// Ничего не проверяем
        /// </summary>
        [Description("Не проводить контроль")]
        None = 0,

        /// <summary>
        /// Проверяем тестовые задания
        /// </summary>
        [Description("Теория")]
        TestTask = 1,

        /// <summary>
        /// Проверяем навыки работы с тикетами
        /// </summary>
        [Description("Билет")]
        Ticket = 2,

        /// <summary>
        /// Проверяем навыки по выполнения упражнений типа "Тренировка"
        /// </summary>
        [Description("Практика (тренировка)")]
        Training = 4,

        /// <summary>
        /// Проверяем навыки по выполнения упражнений типа "Последовательность"
        /// </summary>
        [Description("Практика (последовательность)")]
        SequenceTask = 8,

        /// <summary>
        /// Проверяем навыки по выполнения упражнений типа "Расчёт"
        /// </summary>
        [Description("Практика (расчёт)")]
        CalculationTask = 16
    }
}
