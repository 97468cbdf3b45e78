/*
 * Extends the training option query model with an action count for table rows; every other
 * argument goes unchanged to the base constructor, where fileExtension fills Extension.
 */
using System;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса для опции тренажёра в табличном виде.
    /// </summary>
    public class QmTrainingOptionTable : QmTrainingOption
    {
        /// <summary>
        /// Arguments keep the base order, with actionCount appended after dateOfChange.
        /// </summary>
        public QmTrainingOptionTable(
            Guid id,
            int? num,
            double allowablePenalty,
            double notScriptedPenalty,
            Guid trainingId,
            string trainingName,
            string fileExtension,
            string userHasChanged,
            DateTime dateOfChange,
            int actionCount)
            : base(
                  id,
                  num,
                  allowablePenalty,
                  notScriptedPenalty,
                  trainingId,
                  trainingName,
                  fileExtension,
                  userHasChanged,
                  dateOfChange)
        {
            // Readonly field, so the count is fixed once the row is built.
            ActionCount = actionCount;
        }

        /// <summary>
        /// Количество действий.
        /// </summary>
        public readonly int ActionCount;
    }
}
