using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Вид сравнения ответов на вопрос
    /// </summary>
    public enum OperandType
    {
        /// <summary>
        /// Равно
        /// </summary>
        [Description("равно")] EQ,

        /// <summary>
        /// Не равно
        /// </summary>
        [Description("не равно")] NQ,

        /// <summary>
        /// Строго меньше
        /// </summary>
        [Description("строго меньше")] LT,

        /// <summary>
        /// Строго больше
        /// </summary>
        [Description("строго больше")] GT,

        /// <summary>
        /// Меньше или равно
        /// </summary>
        [Description("меньше или равно")] LE,

        /// <summary>
        /// Больше или равно
        /// </summary>
        [Description("больше или равно")] GE
    }
}
