using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Типы тестовых заданий
    /// <remarks>для работы со списками</remarks>
    /// </summary>
    public enum QuestionType
    {
        /// <summary>
        /// Множественный выбор
        /// </summary>
        [Description("Множественный выбор")]
        MultipleChoice,

        /// <summary>
        /// Определение последовательности
        /// </summary>
        [Description("Определение последовательности")]
        SequenceDefinition,

        /// <summary>
        /// Установление соответствия
        /// </summary>
        [Description("Установление соответствия")]
        EstablishmentConformity,

        /// <summary>
        /// Ввод числового ответа
        /// </summary>
        [Description("Ввод числового ответа")]
        NumericalAnswer
    }
}
