using System;
using System.Collections.Generic;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса конфигурации тренажёра.
    /// </summary>
    public sealed class QmTrainingOptionTestData
    {
        /// <summary>
        /// Идентификатор тренажёра.
        /// </summary>
        public readonly Guid TrainingId;

        /// <summary>
        /// Допустимый штраф.
        /// </summary>
        public readonly double AllowablePenalty;

        /// <summary>
        /// Не предусмотренное сценарием действие.
        /// </summary>
        public readonly double NotScriptedPenalty;

        /// <summary>
        /// Расширение тренажёра.
        /// </summary>
        public readonly string FileExtension;

        /// <summary>
        /// Список графов.
        /// </summary>
        public readonly IReadOnlyList<QmTrainingGraph> Graphs;

        /// <summary>
        /// Список состояний схемы.
        /// </summary>
        public readonly IReadOnlyList<QmTrainingSchemaState> SchemaStates;

        /// <summary>
        /// Список элементов схемы.
        /// </summary>
        public readonly IReadOnlyList<QmTrainingSchemaElem> Elems;

        /// <summary>
        /// Инициализирует объект <see cref="QmTrainingOptionTestData"/>.
        /// </summary>
        /// <param name="trainingId">Идентификатор тренажёра.</param>
        /// <param name="allowablePenalty">Допустимый штраф.</param>
        /// <param name="notScriptedPenalty">Не предусмотренное сценарием действие.</param>
        /// <param name="fileExtension">Расширение файла.</param>
        /// <param name="graphs">Список графов.</param>
        /// <param name="schemaStates">Список состояний схемы.</param>
        /// <param name="elems">Список элементов схемы.</param>
        public QmTrainingOptionTestData(
            Guid trainingId,
            double allowablePenalty,
            double notScriptedPenalty,
            string fileExtension,
            IReadOnlyList<QmTrainingGraph> graphs,
            IReadOnlyList<QmTrainingSchemaState> schemaStates,
            IReadOnlyList<QmTrainingSchemaElem> elems)
        {
            // This model carries no Id, so it is a bundle of data rather than a keyed row.
            // NotScriptedPenalty is assigned before AllowablePenalty; the order has no effect.
            TrainingId = trainingId;
            NotScriptedPenalty = notScriptedPenalty;
            AllowablePenalty = allowablePenalty;
            FileExtension = fileExtension;
            // The lists are stored by reference without a copy. IReadOnlyList stops callers from
            // changing them through this model, but the caller that built them still can. A null
            // list passes through unchanged.
            Graphs = graphs;
            SchemaStates = schemaStates;
            Elems = elems;
        }
    }
}
