using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса для опции тренажёра.
    /// </summary>
    public class QmTrainingOption : QmChanged
    {
        /// <summary>
        /// Порядковый номер.
        /// </summary>
        public readonly int? Num;

        /// <summary>
        /// Допустимый штраф.
        /// </summary>
        public readonly double AllowablePenalty;

        /// <summary>
        /// Не предусмотренное сценарием действие.
        /// </summary>
        public readonly double NotScriptedPenalty;

        /// <summary>
        /// Идентификатор тренажёра.
        /// </summary>
        public readonly Guid TrainingId;

        /// <summary>
        /// Наименование тренажёра.
        /// </summary>
        public readonly string TrainingName;

        /// <summary>
        /// Расширение тренажёра.
        /// </summary>
        public readonly string Extension;

        /// <summary>
        /// Инициализирует объект <see cref="QmTrainingOption"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="allowablePenalty">Допустимый штраф.</param>
        /// <param name="notScriptedPenalty">Не предусмотренное сценарием действие.</param>
        /// <param name="trainingId">Идентификатор тренажёра.</param>
        /// <param name="trainingName">Наименование тренажёра.</param>
        /// <param name="extension">Расширение тренажёра.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        /// <param name="dateOfChange">Дата и время внесения последних изменений.</param>
        public QmTrainingOption(
            Guid id,
            int? num,
            double allowablePenalty,
            double notScriptedPenalty,
            Guid trainingId,
            string trainingName,
            string extension,
            string userHasChanged,
            DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
        {
            // Fields are readonly, so the values set here are fixed for the object's lifetime.
            // Derived models such as the table form pass their values through this constructor and
            // cannot reassign them later.
            Num = num;
            // Both penalties are stored exactly as given. Nothing here checks their range or how
            // they relate to each other; any limits belong to the code that builds this model.
            AllowablePenalty = allowablePenalty;
            NotScriptedPenalty = notScriptedPenalty;
            TrainingId = trainingId;
            Extension = extension;
            // Extension and TrainingName are assigned in the opposite order to the parameters.
            // Since these are plain field stores, the order has no effect.
            TrainingName = trainingName;
        }
    }
}
