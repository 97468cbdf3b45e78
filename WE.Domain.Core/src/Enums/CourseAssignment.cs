using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Возможные задачи проверки знаний
    /// </summary>
    public enum CourseAssignment
    {
        /// <summary>
        /// Контроль перед очным обучением
        /// </summary>
        [Description("Контроль перед очным обучением")]
        FullTime,
        /// <summary>
        /// Предэкзаменационная подготовка
        /// </summary>
        [Description("Предэкзаменационная подготовка")]
        Remote,
        /// <summary>
        /// Контроль на соревнованиях
        /// </summary>
        [Description("Контроль на соревнованиях")]
        Competition
    }
}
