/*
 * Enumerates the kinds of element a schema can contain, from connection pieces such as lines,
 * points and buses through switching devices, transformers and generators to scheme, cabinet,
 * group and tool entries, each tagged with a Russian caption through DescriptionAttribute.
 */
using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Captions come from the Description attribute. Members carry no explicit values, so each
    /// number follows declaration order. Inserting or reordering members shifts every later number,
    /// which matters wherever these values are stored or compared as integers.
    /// </summary>
    public enum SchemaElementType
    {
        /// <summary>
        /// As the first member it takes the value 0, so default(SchemaElementType) and any
        /// unassigned field of this type read as AdditionalMenu, not as Undefined.
        /// </summary>
        [Description("Дополнительное меню")]
        AdditionalMenu,

        [Description("Текст")]
        Text,

        [Description("Линия связи")]
        Line,

        [Description("Точка")]
        Connpoint,

        [Description("Обрыв линии электрической связи")]
        Breakline,

        [Description("Шина")]
        Bus,

        [Description("Выключатель")]
        Switch,

        [Description("Разъединитель")]
        Disconnector,

        [Description("Короткозамыкатель")]
        Shortcircuit,

        [Description("Автоматический выключатель")]
        Circuitbreaker,

        [Description("Рубильник")]
        Cutout,

        [Description("Переключатель")]
        Selector,

        [Description("Блок испытательный")]
        Testunit,

        [Description("Предохранитель")]
        Fuse,

        [Description("Выключатель на выкатной тележке")]
        Switchplugin,

        [Description("Ограничитель перенапряжения")]
        Surge,

        [Description("Заземление")]
        Grounding,

        /// <summary>
        /// The four transformer kinds take consecutive values 17 through 20, autotransformers
        /// before ordinary transformers and two-winding before three-winding in each pair.
        /// </summary>
        [Description("Автотрансформатор двухобмоточный")]
        Twowindingautotransformer,

        [Description("Автотрансформатор трёхобмоточный")]
        Threewindingautotransformer,

        [Description("Трансформатор двухобмоточный")]
        Twowindingtransformer,

        [Description("Трансформатор трёхобмоточный")]
        Threewindingtransformer,

        [Description("Генератор")]
        Generator,

        [Description("Реактор")]
        Reactor,

        [Description("Трансформатор собственных нужд")]
        Unittransformer,

        [Description("Пользовательское изображение")]
        Userimg,

        /// <summary>
        /// Movegrounding is 25 and Movegrounding90 is 26, so the integer value, unlike the caption,
        /// still tells the two apart.
        /// </summary>
        [Description("Переносное заземление")]
        Movegrounding,

        /// <summary>
        /// Shares its caption with Movegrounding, so a caption alone cannot identify the member.
        /// </summary>
        [Description("Переносное заземление")]
        Movegrounding90,

        [Description("Блинкер")]
        Blinker,

        [Description("Отделитель")]
        Separator,

        [Description("Трансформатор тока")]
        Currenttransformer,
        [Description("Обобщённая операция")]
        scriptpls,
        [Description("Схема")]
        Scheme,
        /// <summary>
        /// Undefined counts as 32 and sits between Scheme and Cabinet, so it is neither the zero
        /// default nor the last value.
        /// </summary>
        [Description("Не определён")]
        Undefined,
        [Description("Шкаф")]
        Cabinet,
        [Description("Группа")]
        Group,
        [Description("Инструменты")]
        Tools,
        [Description("Группа 4")]
        Group4,
        /// <summary>
        /// Group5 is last, at 37, so a stored integer above 37 casts to this enum without matching
        /// any named member.
        /// </summary>
        [Description("Группа 5")]
        Group5
    }
}
