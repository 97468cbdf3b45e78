using System;

namespace WE.Domain.Core.QueryModels.Base
{
    /// <summary>
    /// База модели запроса, позволяющей отслеживать изменения в данных.
    /// </summary>
    public abstract class QmChanged : QmBase
    {
        /// <summary>
        /// Инициализирует объект <see cref="QmChanged"/>.
        /// </summary>
        /// <param name="id">Первичный ключ.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        /// <param name="dateOfChange">Дата и время внесения последних изменений.</param>
        public QmChanged(
            Guid id,
            string userHasChanged,
            DateTime dateOfChange) : base(id)
        {
            // The constructor stores the audit values as given, with no check. DateOfChange keeps
            // whatever DateTime kind it receives; no conversion to UTC is done at this level.
            UserHasChanged = userHasChanged;
            DateOfChange = dateOfChange;
        }

        /// <summary>
        /// Пользователь, внесший последние изменения.
        /// </summary>
        public readonly string UserHasChanged;

        /// <summary>
        /// Дата и время внесения последних изменений.
        /// </summary>
        public readonly DateTime DateOfChange;
    }
}
