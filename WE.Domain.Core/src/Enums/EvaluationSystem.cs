using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Возможные системы оценивания упражнений курса
    /// </summary>
    public enum EvaluationSystem
    {
        /// <summary>
        /// Система процентных оценок
        /// </summary>
        [Description("Процентная (5 уровней)")]
        FourPointSystem,

        /// <summary>
        /// Система процентных оценок (только положительный и отрицательных результат)
        /// </summary>
        [Description("Процентная (2 уровня)")]
        CreditNonRecognition,

        /// <summary>
        /// Система балльных оценок
        /// </summary>
        [Description("Балльная")]
        PointSystem
    }
}
