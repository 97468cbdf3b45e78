/*
 * Declares the disposable contract for a designer service whose storage context can be swapped at
 * runtime, with two read queries that each turn a parameter object into a response object.
 */
using System;
using WE.BackendTemplate.Common.Helpers.Interfaces;
using WE.BackendTemplate.Domain.UnitOfWork.Interfaces;
using WE.BackendTemplate.Domain.Filters.Designer.Parameters;
using WE.BackendTemplate.Domain.Filters.Designer.Query_Procedure;

namespace WE.Services.Interfaces.Business
{
    public partial interface IDesignerService : IDisposable
    {
        /// <summary>
        /// Метод переопределения контекста хранилища
        /// </summary>
        /// <param name="unitOfWork">Новый контекст</param>
        void SetContext(IUnitOfWork unitOfWork);
        /// <summary>
        /// Turns sequence-answer parameters into a query-procedure sequence answer.
        /// </summary>
        QueryProceduresSequenceAnswer GetSequenceAnswer(SequenceAnswerParameters parameters);
        /// <summary>
        /// Turns list-item query parameters into a list-items response.
        /// </summary>
        ListItemsResponse GetListItems(ListItemsParameters queryParameters);
    }
}
