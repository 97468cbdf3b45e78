using System;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса для элемента схемы тренажёра.
    /// </summary>
    public sealed class QmTrainingSchemaElem : QmBase
    {
        /// <summary>
        /// Идентификатор родительского элемента схемы.
        /// </summary>
        public readonly Guid? ParentId;

        /// <summary>
        /// Имя элемента.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Тип элемента.
        /// </summary>
        public readonly SchemaElementType ElementType;

        /// <summary>
        /// Сдвиг по оси X.
        /// </summary>
        public readonly double? TranslateX;

        /// <summary>
        /// Сдвиг по оси Y.
        /// </summary>
        public readonly double? TranslateY;

        /// <summary>
        /// Угол наклона.
        /// </summary>
        public readonly double? Rotate;

        /// <summary>
        /// Идентификатор состояния "заземление вкл.".
        /// </summary>
        public readonly string Moveground;

        /// <summary>
        /// Идентификатор состояния "установка вкл.".
        /// </summary>
        public readonly string Install;

        /// <summary>
        /// Идентификатор состояния "выключатель вкл.".
        /// </summary>
        public readonly string Onoff;

        /// <summary>
        /// Идентификатор состояния "оперативные указания вкл.".
        /// </summary>
        public readonly string Opertok;

        /// <summary>
        /// Идентификатор состояния "плакат вкл.".
        /// </summary>
        public readonly string Poster;

        /// <summary>
        /// Идентификатор состояния "энергообеспечения вкл.".
        /// </summary>
        public readonly string State;

        /// <summary>
        /// Идентификатор состояния "напряжение вкл.".
        /// </summary>
        public readonly string Voltage;

        /// <summary>
        /// Текст.
        /// </summary>
        public readonly string Txt;

        /// <summary>
        /// Сдвиг текста по оси X.
        /// </summary>
        public readonly double? TxtTranslateX;

        /// <summary>
        /// Сдвиг текста по оси Y.
        /// </summary>
        public readonly double? TxtTranslateY;

        /// <summary>
        /// Ширина элемента.
        /// </summary>
        public readonly int? Width;

        /// <summary>
        /// Высота элемента.
        /// </summary>
        public readonly int? Height;

        /// <summary>
        /// Стиль линии.
        /// </summary>
        public readonly string Dasharray;

        /// <summary>
        /// Данные.
        /// </summary>
        public readonly string Data;

        /// <summary>
        /// Инициализирует объект <see cref="QmTrainingSchemaElem"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="elementType">Тип элемента.</param>
        /// <param name="name">Имя элемента.</param>
        /// <param name="parentId">Идентификатор родительского элемента схемы.</param>
        /// <param name="translateX">Сдвиг по оси X.</param>
        /// <param name="translateY">Сдвиг по оси Y.</param>
        /// <param name="rotate">Угол наклона.</param>
        /// <param name="moveground">Идентификатор состояния "заземление вкл.".</param>
        /// <param name="install">Идентификатор состояния "установка вкл.".</param>
        /// <param name="onoff">Идентификатор состояния "выключатель вкл.".</param>
        /// <param name="opertok">Идентификатор состояния "оперативные указания вкл.".</param>
        /// <param name="poster">Идентификатор состояния "плакат вкл.".</param>
        /// <param name="state">Идентификатор состояния "энергообеспечения вкл.".</param>
        /// <param name="voltage">Идентификатор состояния "напряжение вкл.".</param>
        /// <param name="txt">Текст.</param>
        /// <param name="txtTranslateX">Сдвиг текста по оси X.</param>
        /// <param name="txtTranslateY">Сдвиг текста по оси Y.</param>
        /// <param name="width">Ширина элемента.</param>
        /// <param name="height">Высота элемента.</param>
        /// <param name="dasharray">Стиль линии.</param>
        /// <param name="data">Данные.</param>
        public QmTrainingSchemaElem(
            Guid id,
            SchemaElementType elementType,
            string name,
            Guid? parentId,
            double? translateX,
            double? translateY,
            double? rotate,
            string moveground,
            string install,
            string onoff,
            string opertok,
            string poster,
            string state,
            string voltage,
            string txt,
            double? txtTranslateX,
            double? txtTranslateY,
            int? width,
            int? height,
            string dasharray,
            string data) : base(id)
        {
            // Every value is stored as given, and all geometry fields stay nullable. A null
            // TranslateX, Rotate, Width and so on means no value was supplied; consumers must
            // handle that rather than assume zero.
            ElementType = elementType;
            Name = name;
            // A null ParentId marks an element with no parent element. Non-null values form the
            // element tree within a schema. The model does not check that the parent exists or
            // that the tree has no cycles.
            ParentId = parentId;
            TranslateX = translateX;
            TranslateY = translateY;
            Rotate = rotate;
            // The state fields hold state identifiers as strings. Each is paired by name with the
            // JSON of the same name in the schema state model, so renaming one side breaks the
            // pairing.
            Moveground = moveground;
            Install = install;
            Onoff = onoff;
            Opertok = opertok;
            Poster = poster;
            State = state;
            Voltage = voltage;
            // Text position is kept apart from the element's own translation. Moving the text
            // therefore does not move the element, and moving the element does not move the text.
            Txt = txt;
            TxtTranslateX = txtTranslateX;
            TxtTranslateY = txtTranslateY;
            Width = width;
            Height = height;
            Dasharray = dasharray;
            // Data and Dasharray are opaque strings that are stored without being parsed.
            Data = data;   
        }
    }
}
