/*
 * Builds the distinct strings offered as autocomplete values in the module search. A view-rights
 * predicate for the requested and the user's filial is narrowed by a term filter chosen through
 * search_param and then by a change-date range. The repository gets that predicate with an
 * ordering and a string selector and returns unique values. Errors are logged and rethrown.
 */
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
    public async Task<EntityResponseDto<IReadOnlyList<string>?>> GetModuleAutocompleteValuesAsync
    (SearchTableDto search, string userName)
    {
        try
        {
            // The term is lower-cased to match the ToLower calls in the predicates, so matching
            // ignores case, and it is trimmed of surrounding spaces.
            var term = "";
            if (!string.IsNullOrWhiteSpace(search.search_data))
                term = search.search_data.ToLower().Trim();

            // Names are the default output and sort key; cases 1, 3 and 4 replace the selector and
            // the ordering together, so values come back sorted by the field they show.
            var fieldSelector = (Expression<Func<Domain.Core.Entities.Module, string>>)(x => x.Name);

            var filialId = search.filialid;
            // Every case below adds its filter with And, so a search term can only narrow the
            // modules the rights predicate allows.
            var moduleViewRightPredicate = GetModuleViewRightPredicate(filialId,
                await _repositoryManager.UserRepository.GetFilialIdAsync(userName));

            Func<IQueryable<Domain.Core.Entities.Module>, IOrderedQueryable<Domain.Core.Entities.Module>>? moduleNameOrder = x => x.OrderBy(m => m.Name);
            // Any other search_param value adds no term filter and returns the names of all
            // permitted modules.
            switch (search.search_param)
            {
                case 0: //Заголовок
                    {
                        // Either the name or the number may match, but names are still returned:
                        // term "12" matches a module numbered 120 and yields its name.
                        moduleViewRightPredicate = moduleViewRightPredicate
                            .And(m =>
                                m.Name.ToLower().Contains(term) ||
                                m.Num != null && m.Num.ToString().Contains(term));
                        break;
                    }
                case 1: //№
                    {
                        fieldSelector = x => x.Num!.ToString();
                        moduleNameOrder = x => x.OrderBy(m => m.Num);
                        moduleViewRightPredicate = moduleViewRightPredicate
                            .And(m => m.Num != null && m.Num.ToString()!.Contains(term));
                        break;
                    }
                case 2: //Наименование
                    {
                        moduleViewRightPredicate = moduleViewRightPredicate
                            .And(m => m.Name.ToLower().Contains(term));
                        break;
                    }
                case 3: //Программа
                    {
                        // Only programs flagged Owner count, both for matching and for the
                        // returned value, which is the first owner program's name.
                        moduleViewRightPredicate = moduleViewRightPredicate
                            .And(m => m.Programs
                                          .Where(x => x.Owner && x.Program.Name.ToLower().Contains(term))
                                          .Count() != 0);
                        fieldSelector = s => s.Programs
                            .Where(x => x.Owner == true)
                            .Select(x => x.Program.Name)
                            .FirstOrDefault();
                        moduleNameOrder = o => o.OrderBy(m => m.Programs
                            .Where(x => x.Owner == true)
                            .Select(x => x.Program.Name)
                            .FirstOrDefault());
                        break;
                    }
                case 4: //ФИО последнего пользователя, которые вносил изменения
                    {
                        fieldSelector = x => x.UserHasChanged;
                        moduleNameOrder = x => x.OrderBy(m => m.UserHasChanged);
                        // Null or empty values are excluded before ToLower is applied.
                        moduleViewRightPredicate = moduleViewRightPredicate
                            .And(m => !string.IsNullOrEmpty(m.UserHasChanged) &&
                                      m.UserHasChanged.ToLower().Contains(term));
                        break;
                    }
            }

            // The date range applies to every case, after the term filter.
            moduleViewRightPredicate = moduleViewRightPredicate.WhereDateBetween(x => x.DateOfChange,
                search.dt_start, search.dt_end);

            IReadOnlyList<string> autocompleteValues = await _repositoryManager.ModuleRepository.
                GetUniqueElementsAsync(moduleViewRightPredicate, moduleNameOrder, fieldSelector);

            return new EntityResponseDto<IReadOnlyList<string>?>(autocompleteValues);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.WtRawData,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение записей автозавершения при поиске учебных модулей",
                ex);
            // A bare throw keeps the original stack trace after logging.
            throw;
        }
    }
}
