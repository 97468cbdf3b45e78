/*
 * Returns up to 15 autocomplete values for questions of one document that have no link to a given
 * module. GetTaskAutocompleteAsync starts from the predicate GetQuestionViewRightPredicate builds
 * for the user's filial. It adds a text filter and picks a projection and order based on
 * search_param, then limits by change date. QuestionRepository.GetUniqueElementsAsync runs the
 * query, and failures are logged before being rethrown.
 */
using AutoMapper;
using System.Linq.Expressions;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces;
using WE.Services.Contracts;
using WE.Services.Contracts.Editors;
using WE.Services.Contracts.Reports;
using static WE.Common.Extensions.PredicateBuilder;
using WE.Domain.Interfaces.Repositories;
using WE.Services.Interfaces.Business;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
    #region Получение данных

    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetTaskAutocompleteAsync(
        Guid documentId,
        Guid moduleId,
        SearchTableDto search,
        string userName)
    {
        try
        {
            // A blank search_data leaves term empty, and Contains("") matches any non-null text,
            // so only the other conditions narrow the result.
            var term = "";
            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                term = search.search_data.ToLower().Trim();
            }

            // Both stay null, so no task or answer is passed to GetQuestionViewRightPredicate;
            // only the document and the user's filial are.
            Guid? taskId = null;
            Guid? answerId = null;
            var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            var predicate = GetQuestionViewRightPredicate(
                        taskId,
                        answerId,
                        documentId,
                        userFilialId);
            // These defaults serve search_param 0, 2 and any unlisted value: question names
            // ordered by name.
            Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy = (x) => x.OrderBy(m => m.Name);
            Expression<Func<Question, string>> selector = x => x.Name;
            // A question qualifies only if none of its Modules entries has this moduleId, so
            // questions already in the module are excluded.
            var predicate2 =
                predicate.And(m => m.DocumentId == documentId &&
                    m.Modules.Count(m => m.ModuleId == moduleId) == 0);
            // Values outside 0–4 add no text filter. Example: with search_param 1 and term "12",
            // Num values 112 and 120 match and come back as strings ordered by Num.
            switch (search.search_param)
            {
                case 0:
                    // Matches on name or number but still returns names.
                    predicate2 = predicate2.And(m =>
                        (m.Name.ToLower().Contains(term) ||
                            (m.Num != null &&
                            m.Num.ToString().Contains(term))));
                    break;
                case 1:
                    selector = x => x.Num.ToString();
                    orderBy = (x) => x.OrderBy(m => m.Num);
                    predicate2 = predicate2.And(m =>
                        (m.Num != null &&
                        m.Num.ToString().Contains(term)));
                    break;
                case 2:
                    predicate2 = predicate2.And(m =>
                        m.Name.ToLower().Contains(term));
                    break;
                case 3:
                    selector = x => x.Filial.Name;
                    orderBy = (x) => x.OrderBy(m => m.Filial.Name);
                    // The FilialId check keeps questions without a filial out before Filial.Name
                    // is read.
                    predicate2 = predicate2.And(m =>
                        (m.FilialId != null &&
                             m.Filial.Name.ToLower().Contains(term)));
                    break;
                case 4:
                    selector = x => x.UserHasChanged;
                    orderBy = (x) => x.OrderBy(m => m.UserHasChanged);
                    predicate2 = predicate2.And(m =>
                        ((!string.IsNullOrEmpty(m.UserHasChanged)) &&
                             m.UserHasChanged.ToLower().Contains(term)));
                    break;
            };

            // This runs after the switch, so every search mode is also limited by DateOfChange
            // between dt_start and dt_end.
            predicate2 = predicate2.WhereDateBetween(x => x.DateOfChange,
                search.dt_start,
                search.dt_end);

            return new EntityResponseDto<IReadOnlyList<string>>(
                await _repositoryManager.QuestionRepository.GetUniqueElementsAsync(
                        predicate2,
                        orderBy,
                        selector,
                        take: 15));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.Editors,
                OperationType.Read,
                DebugLevel.Error,
                $"Получение записей автозавершения при поиске тестовых заданий, не включенных в модуль",
                ex);
            // Rethrowing keeps the original stack, so callers still see the failure after it is
            // logged.
            throw;
        }

    }
    #endregion
}
