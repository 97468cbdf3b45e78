/*
 * Builds autocomplete suggestions for two designer search boxes: modules not yet linked to a given
 * program, and tickets or questions attached to a given document and module. Each method
 * normalizes the search text and looks up the caller's filial by user name. It then composes a
 * predicate from access-right predicates defined elsewhere in the partial class, a text filter
 * chosen by search_param, and a date range on DateOfChange. The same switch picks the string shown
 * as the suggestion and the sort order, and GetUniqueElementsAsync receives all three together
 * with a size limit. Failures are written to the system log and rethrown.
 */
using AutoMapper;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces;
using WE.Services.Contracts;
using System.Linq.Expressions;
using WE.Common;
using WE.Common.Extensions;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Services.Interfaces;
using WE.Services.Interfaces.BusinessLogic.Base;
using WE.Services.Interfaces.Business;
using WE.Services.Contracts.BusinessLogic.Control;
using WE.Services.Contracts.BusinessLogic.Document;
using WE.Services.Contracts.BusinessLogic.Question;
using WE.Services.Contracts.BusinessLogic.Search;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Returns suggestion strings for modules the user may view that are not linked to
        /// programId. The projected string and ordering default to the module name and are replaced
        /// in the identifier, owner and user modes.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetModuleSearchDataAsync(SearchTableDto search, Guid programId, string userName)
        {
            try
            {
                // The term stays empty when search_data is null or blank, and an empty term makes
                // each Contains check below true. For example, "  Math " becomes "math".
                string term = "";
                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                // Both the filial chosen in the search form and the user's own filial are passed
                // to the rights predicate.
                var filialid = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                Expression<Func<Module, string>> val = x => x.Name;
                var exp = GetModuleViewRightPredicate(search.filialid, filialid);
                // Excludes modules that already have a link row for programId, so only modules
                // that can still be added remain.
                exp = exp.And(m => m.Programs.Where(x => x.ProgramId == programId).Count() == 0);
                Func<IQueryable<Module>, IOrderedQueryable<Module>> order = x => x.OrderBy(m => m.Name);

                // A search_param outside 0..4 adds no text filter and keeps the name projection
                // and ordering.
                switch (search.search_param)
                {
                    // Matches either the name or the text of Num, so a module named "Algebra" with
                    // Num 7 is found by "alg" or "7".
                    case 0:
                        // название
                        exp = exp.And(m => (m.Name.ToLower().Contains(term)) || 
                                            (m.Num.HasValue && m.Num.ToString().Contains(term)));
                        break;
                    // Matches on Num's text, so Num 120 is found by "12" or "20". Modules without
                    // Num are skipped, and suggestions are Num strings ordered by the number
                    // itself.
                    case 1:
                        // индетификатор
                        val = x => x.Num.ToString();
                        order = x => x.OrderBy(m => m.Num);
                        exp = exp.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));
                        break;
                    case 2:
                        // наименование
                        exp = exp.And(m => m.Name.ToLower().Contains(term));
                        break;
                    // Keeps modules with at least one owner link whose program name contains the
                    // term. The suggestion and sort key are the first owner program name.
                    case 3:
                        // владелец
                        exp = exp.And(m => m.Programs.Where(x => x.Owner && x.Program.Name.ToLower().Contains(term)).Count() != 0);
                        val = s => s.Programs.Where(x => x.Owner).Select(x => x.Program.Name).FirstOrDefault();
                        order = o => o.OrderBy(m => m.Programs.Where(x => x.Owner).Select(x => x.Program.Name).FirstOrDefault());
                        break;
                    // Matches the user who last changed the module; modules with no such user are
                    // excluded even when the term is empty.
                    case 4:
                        // пользователь
                        val = x => x.UserHasChanged;
                        order = x => x.OrderBy(m => m.UserHasChanged);
                        exp = exp.And(m => !String.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }

                // Applied after the switch so that every mode, including an unknown search_param,
                // is restricted by dt_start and dt_end on DateOfChange.
                exp = exp.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // The repository receives the filter, ordering, projected value and the count 15.
                var ddata = await _repositoryManager.ModuleRepository.GetUniqueElementsAsync(exp, order, val, 15);
                return new EntityResponseDto<IReadOnlyList<string>>(ddata);
            }
            catch (Exception ex)
            {
                // The error is logged before rethrowing, so the caller still receives the original
                // exception.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.System, OperationType.SaveChanges, DebugLevel.Error,
                    "Получение записей автозавершения при поиске учебных модулей не включенных в учебный курс", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns suggestion strings for questions linked to documentId through Documents and
        /// belonging to moduleId. The projection is always the name, and the count comes from
        /// COUNT_AUTOCOMPLETE_VALUES.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetQuestionSearchDataAsync(SearchTableDto search,
            Guid documentId, Guid moduleId, string userName)
        {
            try
            {
                string term = "";
                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                var filialid = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                Expression<Func<Question, String>> val = x => x.Name;
                Func<IQueryable<Question>, IOrderedQueryable<Question>> order = o => o.OrderBy(m => m.Name);
                // Starts from an always-true predicate so each case can append its conditions with
                // And.
                Expression<Func<Question, bool>> where = m => true;
                switch (search.search_param)
                {
                    // Ticket mode keeps top-level questions (ParentId null) that the user may view
                    // or edit.
                    case (int)QuestionSearchType.TicketName:
                        {
                            where = where.And(m => m.Documents.Any(m => m.ControlId == documentId));
                            where = where.And(m => m.ParentId == null);
                            var exp1 = GetQuestionViewRightPredicate(search.filialid, filialid);
                            var exp2 = GetQuestionEditRightPredicate(search.filialid, filialid);

                            where = where.And(m => m.ModuleId == moduleId && (exp1.Compile().Invoke(m) || exp2.Compile().Invoke(m)));
                            where = where.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                            // The name filter is added only for a non-blank term, so a blank
                            // search lists all matching tickets.
                            if(!string.IsNullOrWhiteSpace(term))
                                where = where.MyWhere(x => x.Name.ToLower().Contains(term));

                            break;
                        }
                    // Question mode keeps child questions and also requires the module view right
                    // on the question's own module.
                    case (int)QuestionSearchType.Question:
                        {
                            where = where.And(m => m.Documents.Any(m => m.ControlId == documentId));
                            where = where.And(m => m.ParentId != null);

                            var expModule = GetModuleViewRightPredicate(search.filialid, filialid);
                            var expQuestion1 = GetQuestionViewRightPredicate(search.filialid, filialid);
                            var expQuestion2 = GetQuestionEditRightPredicate(search.filialid, filialid);

                            where = where.And(m => m.ModuleId == moduleId && 
                                (expQuestion1.Compile().Invoke(m) || expQuestion2.Compile().Invoke(m)) &&
                                expModule.Compile().Invoke(m.Module));

                            where = where.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                            if(!string.IsNullOrWhiteSpace(term))
                                where = where.MyWhere(x => x.Name.ToLower().Contains(term));

                            break;
                        }
                    
                    // Unknown search types list tickets of the document and module that the
                    // user may view or edit, without checking the search term.
                    default:
                        {
                            where = where.And(m => m.Documents.Any(m => m.ControlId == documentId));
                            where = where.And(m => m.ParentId == null);
                            var exp1 = GetQuestionViewRightPredicate(search.filialid, filialid);
                            var exp2 = GetQuestionEditRightPredicate(search.filialid, filialid);
                            where = where.And(m => m.ModuleId == moduleId && (exp1.Compile().Invoke(m) || exp2.Compile().Invoke(m)));
                            where = where.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);
                            break;
                        }
                }

                var ddata = await _repositoryManager.QuestionsRepository.GetUniqueElementsAsync(where, order, val,
                    COUNT_AUTOCOMPLETE_VALUES);
                return new EntityResponseDto<IReadOnlyList<string>>(ddata);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.System, OperationType.SaveChanges, DebugLevel.Error,
                    "Получение записей автозавершения при поиске учебных модулей не включенных в учебный курс", ex);
                throw;
            }
        }
    }
}
