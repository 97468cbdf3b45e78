/*
 * Provides the designer's paged, filtered and sorted read lists of module documents and module
 * questions. Each method builds a query in the same order: filter conditions, then one sort chosen
 * by name, then a deferred read callback handed to GetDataContextReadResult. That callback can
 * count the rows, takes one page and projects the entities to DTOs through the AutoMapper
 * configuration. Only the document list checks the account's designer access and limits rows to
 * matching roles and organization.
 */
using AutoMapper;
using WE.Common.Abstract;
using WE.Common.Exceptions;
using WE.Common.Extensions;
using WE.Common.Interfaces;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces;
using WE.Services.Interfaces.Business;
using WE.Services.Contracts;
using WE.Services.Contracts.Account;
using WE.Services.Contracts.Document;
using WE.Services.Contracts.Documents;
using WE.Services.IProtocolStorageInteraction;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        public IDataContextReadResult<ModuleDocumentDto[]> GetModuleDocuments(ModuleDocumentFilterDto filter)
        {
            // The account is checked against the Designer access property before any query is
            // built.
            var userId = UserAccountGetter.GetAccount().ValidateAccessFromRole(AccessProp.Designer);
            // If the CreatedByRef-based check comes back null, the ModifiedByRef-based one is used
            // instead. The resulting function is then applied to each row's CreatedByRef below.
            var checkEqualUserRolesAndOrganization = UserAccountGetter.CheckEqualUserRolesAndOrganization<Guid>(DataContext, e => e.CreatedByRef)
                ?? UserAccountGetter.CheckEqualUserRolesAndOrganization<Guid>(DataContext, e => e.ModifiedByRef);

            // Each condition is skipped when its filter field holds its default, null or empty
            // value. Set conditions are combined with AND. DocForm selects internal documents only
            // when it equals the literal shown; any other non-empty value selects non-internal
            // ones. Administrators bypass the role and organization match.
            var query = DataContext.GetQuery<ModuleDocument>().Where(m =>
                (filter.Date == default || m.DateOfChange == filter.Date) &&
                (filter.User == default || m.UserHasChanged == filter.User) &&
                (string.IsNullOrEmpty(filter.DocType) || m.Document.Name == filter.DocType) &&
                (string.IsNullOrEmpty(filter.Theme) || m.Document.Section.Filial.Name == filter.Theme) &&
                (string.IsNullOrEmpty(filter.DocForm) || m.Document.Internal == (filter.DocForm == "Внутренний")) &&
                (filter.QuestionsQty == default || m.Document.Questions.Count() == filter.QuestionsQty)
                && (UserAccountGetter.IsAdmin() ? true : checkEqualUserRolesAndOrganization(m.CreatedByRef))
                );

            // Only one sort key is applied. A null SortParams or an unknown name falls back to
            // descending document number. Question-count sorting uses OrderBy directly rather than
            // AddOrderBy.
            query = filter.SortParams != null ? filter.SortParams.Name switch
            {
                nameof(ModuleDocumentDto.Date) => query.AddOrderBy(m => m.DateOfChange, filter.SortParams.Type),
                nameof(ModuleDocumentDto.Author) => query.AddOrderBy(m => m.UserHasChanged, filter.SortParams.Type),
                nameof(ModuleDocumentDto.DocId) => query.AddOrderBy(m => m.Document.Num, filter.SortParams.Type),
                nameof(ModuleDocumentDto.DocType) => query.AddOrderBy(m => m.Document.Name, filter.SortParams.Type),
                nameof(ModuleDocumentDto.Theme) => query.AddOrderBy(m => m.Document.Section.Filial.Name, filter.SortParams.Type),
                nameof(ModuleDocumentDto.Subsection) => query.AddOrderBy(m => m.Document.Section.Name, filter.SortParams.Type),
                nameof(ModuleDocumentDto.DocForm) => query.AddOrderBy(m => m.Document.Internal, filter.SortParams.Type),
                nameof(ModuleDocumentDto.QuestionsQty) => filter.SortParams.Type == SortType.ASC ? query.OrderBy(m => m.Document.Questions.Count())
                    : query.OrderByDescending(m => m.Document.Questions.Count()),
                _ => query.OrderByDescending(m => m.Document.Num)
            } : query.OrderByDescending(m => m.Document.Num);

            return this.GetDataContextReadResult<ModuleDocumentDto[], ModuleDocument>(() =>
            {
                // Counting costs an extra query, so it runs only when the caller asks for it.
                // Otherwise the reported total is 0.
                var totalCount = filter.IsRequiredTotalCount ? query.Count() : 0;
                // A null page is treated as page 0. Paging is applied after sorting, so pages stay
                // consistent with the chosen order.
                return (totalCount, query.Paging(filter.Page ?? 0, filter.RowsOnPage)
                    .ProjectTo<ModuleDocumentDto>(this.Mapper.ConfigurationProvider).ToArray());
            });
        }

        public IDataContextReadResult<QuestionDto[]> GetQuestions(QuestionFilterDto filter)
        {
            // Unlike the document list, no access or organization restriction is applied here.
            // BookMark and NecessaryFiles are nullable, so null means no filter. For example,
            // NecessaryFiles false keeps only questions whose FileExtension is null or empty.
            var query = DataContext.GetQuery<ModuleQuestion>().Where(m =>
                 (string.IsNullOrEmpty(filter.DocNumber) || m.Question.Num == filter.DocNumber) &&
                (string.IsNullOrEmpty(filter.DocName) || m.Question.Name == filter.DocName) &&
                (filter.Group == default || m.Question.QuestType == filter.Group) &&
                (filter.BookMark == null || m.Question.BookMark == filter.BookMark) &&
                (string.IsNullOrEmpty(filter.Subsection) || m.Question.Filial.Name == filter.Subsection) &&
                (filter.AnswerQty == default || m.Question.Answers.Count() == filter.AnswerQty) &&
                (filter.NecessaryFiles == null || !string.IsNullOrEmpty(m.Question.FileExtension) == filter.NecessaryFiles)
                );

            // NecessaryFiles sorts on whether a file extension is present; ascending puts
            // questions without files first. Answer-count and file sorts use OrderBy directly. Any
            // other name, or no SortParams, falls back to descending question number.
            query = filter.SortParams != null
                ? filter.SortParams.Name switch
                {
                    nameof(QuestionDto.DocId) => query.AddOrderBy(m => m.Question.Num, filter.SortParams.Type),
                    nameof(QuestionDto.DocName) => query.AddOrderBy(m => m.Question.Name, filter.SortParams.Type),
                    nameof(QuestionDto.Group) => query.AddOrderBy(m => m.Question.QuestType, filter.SortParams.Type),
                    nameof(QuestionDto.BookMark) => query.AddOrderBy(m => m.Question.BookMark, filter.SortParams.Type),
                    nameof(QuestionDto.Subsection) => query.AddOrderBy(m => m.Question.Filial.Name, filter.SortParams.Type),
                    nameof(QuestionDto.AnswerQty) => filter.SortParams.Type == SortType.ASC ? query.OrderBy(m => m.Question.Answers.Count())
                        : query.OrderByDescending(m => m.Question.Answers.Count()),
                    nameof(QuestionDto.NecessaryFiles) => filter.SortParams.Type == SortType.ASC ? query.OrderBy(m => !string.IsNullOrEmpty(m.Question.FileExtension))
                        : query.OrderByDescending(m => !string.IsNullOrEmpty(m.Question.FileExtension)),
                    _ => query.OrderByDescending(m => m.Question.Num)
                }
                : query.OrderByDescending(m => m.Question.Num);

            // Runs the same deferred count-and-page sequence as the document list, projecting to
            // QuestionDto.
            return this.GetDataContextReadResult<QuestionDto[], ModuleQuestion>(() =>
            {
                var totalCount = filter.IsRequiredTotalCount ? query.Count() : 0;
                return (totalCount, query.Paging(filter.Page ?? 0, filter.RowsOnPage)
                    .ProjectTo<QuestionDto>(this.Mapper.ConfigurationProvider).ToArray());
            });
        }
    }
}
