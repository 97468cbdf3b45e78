using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Набор оценочных шкал
    /// </summary>
    public enum AssessmentType
    {
        /// <summary>
        /// Зачет-незачет
        /// </summary>
        [Description("Зачет-незачет")]
        CreditFail,

        /// <summary>
        /// Удовлетворительно-неудовлетворительно
        /// </summary>
        [Description("Удовлетворительно-неудовлетворительно")]
        SatisfactoryUnsatisfactory,

        /// <summary>
        /// Сдано-не сдано
        /// </summary>
        [Description("Сдано-не сдано")]
        CommissionedNotHanded,

        /// <summary>
        /// Выполнено-не выполнено
        /// </summary>
        [Description("Выполнено-не выполнено")]
        DoneNotDone
    }
}
