/*
 * Two read-only question queries for the designer service, each of which builds a LINQ expression
 * predicate and passes it to the question repository. GetQuestionTableAsync returns one page of a
 * document's questions not yet linked to a given module, with page and record counts;
 * GetQuestionListIdAsync returns question ids as strings, filtered by the search, a ticket id and
 * the filial ids of a program. Both work out the filial scope first, and on any exception they
 * write a system log entry and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using WE.Common.Extensions;
using WE.Common.Helpers;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Operational;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.IProtocolStorageInteraction;
using WE.Services.Mapper;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        public async Task<DataTableResponseDto<QuestionTableDto>> GetQuestionTableAsync(
            Guid documentId,
            Guid moduleId,
            string userName,
            SearchTableDto search)
        {
            try
            {
                var filialId = await this._repositoryManager.UserRepository.GetFilialIdAsync(userName);
                Expression<Func<Question, bool>> predicate = this.GetQuestionSearchPredicate(
                    search,
                    null,
                    documentId,
                    filialId);

                // Keeps only questions that have no link to moduleId, so questions already in the
                // module are left out. It stays an expression tree, so the repository receives it
                // as an expression and not as compiled code.
                Expression<Func<Question, bool>> outDocumentPredicate =
                      m => m.DocumentId == documentId && m.Modules.Where(m => m.ModuleId == moduleId).Count() == 0;

                // Both predicates must hold, so the search filters and the module exclusion apply
                // together.
                predicate = predicate.And(outDocumentPredicate);

                var orderPredicate = this.GetQuestionOrderPredicate(search);

                // The count uses the same predicate as the page query, so the totals match the
                // rows that can be paged.
                var totalRecords = await this._repositoryManager.QuestionRepository.CountAsync(predicate);
                // Example: 45 records with 20 rows per page gives Ceiling(2.25) = 3 pages; zero
                // records gives 0 pages.
                int pageCount = totalRecords != 0
                    ? (int)Math.Ceiling((double)totalRecords / search.rows)
                    : 0;

                // Pages are 1-based, so page 3 with 20 rows skips 40 records and takes the next
                // 20.
                var items = await this._repositoryManager.QuestionRepository.GetQuestionsAsync(
                    predicate,
                    orderPredicate,
                    (search.page - 1) * search.rows,
                    search.rows);

                var result = new DataTableResponseDto<QuestionTableDto>(
                    pageCount,
                    search.page,
                    totalRecords,
                    ServiceMapper.Mapper.Map<IReadOnlyList<QuestionTableDto>>(items));

                return result;
            }
            catch (Exception ex)
            {
                await this._repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.ApixIs,
                    OperationType.Select,
                    DebugLevel.Exception,
                    "Получение списка тестовых заданий модуля",
                    ex);
                // A bare throw rethrows the original exception with its stack trace after logging,
                // so callers still see the failure.
                throw;
            }
        }

        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetQuestionListIdAsync(
            Guid ticketId,
            SearchTableDto search,
            Guid programid)
        {
            try
            {
                var filialIds = await this._repositoryManager.ProgrammRepository.GetFilialIds(programid);
                // Projects each Id to a string, so the query returns ids rather than whole
                // question entities.
                Expression<Func<Question, string>> selector = m => m.Id.ToString();
                // The nulls fill positional parameters between search and ticketId; their meaning
                // is defined by GetQuestionSearchPredicate.
                Expression<Func<Question, bool>> predicate = this.GetQuestionSearchPredicate(
                    search,
                    null,
                    null,
                    null,
                    ticketId,
                    filialIds);

                var items = await this._repositoryManager.QuestionRepository.GetQuestionSelectorAsync(
                    selector,
                    predicate);

                return EntityResponseDto<IReadOnlyList<string>>.CreateSuccessResult(items);
            }
            catch (Exception ex)
            {
                await this._repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.ApixIs,
                    OperationType.Select,
                    DebugLevel.Exception,
                    "Получение списка тестовых заданий модуля",
                    ex);
                throw;
            }
        }
    }
}
