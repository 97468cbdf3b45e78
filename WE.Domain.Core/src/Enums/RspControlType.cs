/*
 * Lists the purposes a check can have, each carrying a Description attribute with its display
 * text.
 */
using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Возможные цели проверки
    /// <remarks>Соответствует полю QaPurpose в таблице QuestionAllocator</remarks>
    /// </summary>
    public enum RspControlType
    {
        /// <summary>
        /// As the first member it has value 0, so an unset field of this type reads as NotSet.
        /// </summary>
        [Description("Не установлен")]
        NotSet,
        [Description("Специальной подготовки")]
        SpecStudy,
        [Description("Дистанционной части курсов повышения квалификации")]
        DistStudy,
        [Description("Аттестации")]
        AttestStudy,
        [Description("Дистанционное обучение для вновь принятого диспетчера (информатора)")]
        DistNewStudy,
        [Description("Проверка знаний")]
        KnowledgeTestStudy,
        /// <summary>
        /// Values are numbered implicitly in declaration order, so inserting or reordering members
        /// changes the stored numbers.
        /// </summary>
        [Description("Предаттестационная подготовка")]
        KnowledgeTestBeforeAttestStudy
    }
}
