using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Набор типов упражнений
    /// </summary>
    public enum ComponentType
    {
        /// <summary>
        /// Теоретическая часть
        /// </summary>
        [Description("Теория")]
        Theory,

        /// <summary>
        /// Упражнение типа: "Тренировка"
        /// </summary>
        [Description("Практика (Тренировка)")]
        Training,

        /// <summary>
        /// Упражнение типа: "Последовательность"
        /// </summary>
        [Description("Практика (Последовательность)")]
        SequenceTask,

        /// <summary>
        /// Упражнение типа: "Расчёт"
        /// </summary>
        [Description("Практика (Расчёт)")]
        CalculationTask
    }
}
