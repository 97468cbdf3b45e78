using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Перечень существующих регламентов
    /// </summary>
    public enum ControlType
    {
        /// <summary>
        /// Контроль перед началом дистанционного обучения
        /// </summary>
        [Description("Контроль перед началом дистанционного обучения")]
        Introductory,

        /// <summary>
        /// Контроль по завершению дистанционного обучения
        /// </summary>
        [Description("Контроль по завершению дистанционного обучения")]
        Graduation,

        /// <summary>
        /// Контроль перед очным обучением
        /// </summary>
        [Description("Контроль перед очным обучением")]
        BeforeFullTimeTraining,

        /// <summary>
        /// Экзамен
        /// </summary>
        [Description("Экзамен")]
        Examination,

        /// <summary>
        /// Контроль на соревнованиях
        /// </summary>
        [Description("Контроль на соревнованиях")]
        Competition,

        /// <summary>
        /// Контроль в рамках специальной подготовки
        /// </summary>
        [Description("Контроль в рамках специальной подготовки")]
        SpecialTraining,

        /// <summary>
        /// Самоконтроль
        /// </summary>
        [Description("Самоконтроль")]
        SelfTesting,

        /// <summary>
        /// Отладочный контроль
        /// </summary>
        [Description("Отладочный контроль")]
        DebugTesting
    }
}
