using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса состояния схемы тренажёра.
    /// </summary>
    public sealed class QmTrainingSchemaState : QmBase
    {
        /// <summary>
        /// Идентификатор схемы тренажёра.
        /// </summary>
        public readonly Guid TrainingSchemaId;

        /// <summary>
        /// JSON для состояния "установка вкл.".
        /// </summary>
        public readonly string Install;

        /// <summary>
        /// JSON для состояния "выключатель вкл.".
        /// </summary>
        public readonly string Onoff;

        /// <summary>
        /// JSON для состояния "оперативные указания вкл.".
        /// </summary>
        public readonly string Opertok;

        /// <summary>
        /// JSON для состояния "плакат вкл.".
        /// </summary>
        public readonly string Poster;

        /// <summary>
        /// JSON для состояния "энергообеспечения вкл.".
        /// </summary>
        public readonly string State;

        /// <summary>
        /// Инициализирует объект <see cref="QmTrainingSchemaState"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="trainingSchemaId">Идентификатор схемы тренажёра.</param>
        /// <param name="install">JSON состояния "установка вкл.".</param>
        /// <param name="onoff">JSON состояния "выключатель вкл.".</param>
        /// <param name="opertok">JSON состояния "оперативные указания вкл.".</param>
        /// <param name="poster">JSON состояния "плакат вкл.".</param>
        /// <param name="state">JSON состояния "энергообеспечения вкл.".</param>
        public QmTrainingSchemaState(
            Guid id,
            Guid trainingSchemaId,
            string install,
            string onoff,
            string opertok,
            string poster,
            string state) : base(id)
        {
            // TrainingSchemaId links this state to its schema. Only Install, Onoff, Opertok,
            // Poster and State have JSON here. The Moveground and Voltage identifiers on schema
            // elements have no matching field in this model.
            TrainingSchemaId = trainingSchemaId;
            // The JSON strings are stored raw and are not checked here, so malformed JSON only
            // shows up when a consumer deserializes it.
            Install = install;
            Onoff = onoff;
            Opertok = opertok;
            Poster = poster;
            State = state;
        }
    }
}
