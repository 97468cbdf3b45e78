/*
 * Enumerates the kinds of sequence test items; each member carries a Description attribute with a
 * Russian label.
 */
using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    public enum SequenceTestItemType
    {
        [Description("Выбор одного ответа")]
        SingleChoice,

        [Description("Ввод числового ответа")]
        NumericalAnswer,
        [Description("Выходная «фиктивная» вершина")]
        None
    }
}
