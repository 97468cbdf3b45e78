/*
 * Describes one element of a trainer's schema: its name and element type, an optional parent named
 * by ParentId, and its position and rotation offsets. It also holds a set of visual setting
 * strings, text offsets, size, a dash pattern and an animation scene in Data, plus the scenario
 * steps and per-option states that refer to it. The short constructor sets only name, trainer and
 * type. The long constructor sets every field and replaces null numbers with 0, and Update only
 * renames the element.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Схема тренажера
    /// </summary>
    public sealed class TrainingSchema : ChangedByEntity, INamed, IParent
    {
        public Guid TrainingId { get; set; }

        public Training Training { get; set; }

        public Guid? ParentId { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Тип элемента
        /// </summary>
        public SchemaElementType ElementType { get; set; }

        /// <summary>
        /// Сдвиги координат позиции группы элементов схемы
        /// </summary>
        public double? TranslateX { get; set; }

        public double? TranslateY { get; set; }

        public double? Rotate { get; set; }

        /*
         * Визуальные настройки элемента схемы
         */

        public string Moveground { get; set; }

        public string Install { get; set; }

        public string Onoff { get; set; }

        public string Opertok { get; set; }

        public string Poster { get; set; }

        public string State { get; set; }

        public string Voltage { get; set; }

        public string Txt { get; set; }

        public double? TxtTranslateX { get; set; }

        public double? TxtTranslateY { get; set; }

        /*
        * Визуальные настройки Размер 
        */

        public int? Width { get; set; }

        public int? Height { get; set; }

        public string Dasharray { get; set; }

        /// <summary>
        /// Сцена анимации
        /// </summary>
        public string Data { get; set; }

        public ICollection<TrainingGraph> Graphs { get; set; } = new List<TrainingGraph>();

        public ICollection<TrainingSchemaState> SchemaStates { get; set; } = new List<TrainingSchemaState>();

        public TrainingSchema()
        {
        }

        public TrainingSchema(string name, Guid trainingId, SchemaElementType elementType,
            string userHasChanged)
            : base(userHasChanged)
        {
            Name = name;
            TrainingId = trainingId;
            ElementType = elementType;
        }

        /// <summary>
        /// Every numeric argument that is null is stored as 0, so an element built here has no null
        /// offsets, rotation or size. For example, translateX null and translateY 12.5 give 0 and
        /// 12.5. String settings are stored as given, nulls included.
        /// </summary>
        public TrainingSchema(Guid id, Guid trainingId, Guid? parentId, string name, SchemaElementType elementType, double? translateX, double? translateY, double? rotate, string moveground, string install, string onoff, string opertok, string poster, string state, string voltage, string txt, double? txtTranslateX, double? txtTranslateY, int? width, int? height, string dasharray, string data,
            string userHasChanged)
            : base(userHasChanged)
        {
            // An empty Guid leaves Id at whatever the base class assigned. Passing Guid.Empty
            // keeps that value, while a real id replaces it.
            if (id != Guid.Empty)
            {
                Id = id;
            }

            TrainingId = trainingId;
            ParentId = parentId;
            Name = name;
            ElementType = elementType;
            TranslateX = translateX ?? 0;
            TranslateY = translateY ?? 0;
            Rotate = rotate ?? 0;
            Moveground = moveground;

            Install = install;
            Onoff = onoff;
            Opertok = opertok;
            Poster = poster;
            State = state;
            Voltage = voltage;

            Txt = txt;
            TxtTranslateX = txtTranslateX ?? 0;
            TxtTranslateY = txtTranslateY ?? 0;

            Width = width ?? 0;
            Height = height ?? 0;
            Dasharray = dasharray;

            Data = data;
        }

        /// <summary>
        /// Only the name changes; position, visual settings and parent stay as they are.
        /// </summary>
        public void Update(string name, string userHasChanged)
        {
            Name = name;

            Update(userHasChanged);
        }
    }
}
