/*
 * Records the Install, Onoff, Opertok, Poster and State values of one schema element within one
 * trainer option, so each option can hold its own state for the same element. The first
 * constructor sets the link and all five values. The second runs the first and then writes the
 * given Id. The third sets only the link, leaving all five values null.
 */
using System;
using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Состояние элементов схемы в варианте устройства тренажера
    /// </summary>
    public sealed class TrainingSchemaState : ChangedByEntity
    {
        public Guid TrainingSchemaId { get; set; }

        public TrainingSchema TrainingSchema { get; set; }

        public Guid TrainingOptionId { get; set; }

        public TrainingOption TrainingOption { get; set; }

        /*
       * Состояния элемента схемы
       */

        public string Install { get; set; }

        public string Onoff { get; set; }

        public string Opertok { get; set; }

        public string Poster { get; set; }

        public string State { get; set; }

        public TrainingSchemaState()
        {
        }

        public TrainingSchemaState(Guid trainingSchemaId, Guid trainingOptionId, string install, string onoff,
                string opertok, string poster, string state,
            string userHasChanged)
            : base(userHasChanged)
        {
            TrainingSchemaId = trainingSchemaId;
            TrainingOptionId = trainingOptionId;

            Install = install;
            Onoff = onoff;
            Opertok = opertok;
            Poster = poster;
            State = state;
        }

        /// <summary>
        /// Id is assigned after the chained constructor has finished, so the given value replaces
        /// any Id the base class set.
        /// </summary>
        public TrainingSchemaState(Guid id, Guid trainingSchemaId, Guid trainingOptionId, string install, string onoff,
                string opertok, string poster, string state,
            string userHasChanged)
                : this(trainingSchemaId, trainingOptionId, install, onoff, opertok, poster, state, userHasChanged)
        {
            Id = id;
        }

        public TrainingSchemaState(Guid trainingSchemaId, Guid trainingOptionId, string userHasChanged)
            : base(userHasChanged)
        {
            TrainingSchemaId = trainingSchemaId;
            TrainingOptionId = trainingOptionId;
        }
    }
}
