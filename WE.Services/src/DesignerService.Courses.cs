/*
 * Builds the filters, orderings and paging behind two course lists for a module: the links already
 * attached to it (ProgramModule) and the programs not yet attached (Program). Each list method
 * combines expression predicates with PredicateBuilder's And, gets an ordering function, counts
 * the matches, then fetches one page and maps it to CourseTableDto. The two autocomplete methods
 * reuse the same filter style, but they pick a projected column by search_param and ask the
 * repository for at most 15 unique strings. Every public method writes a failure to
 * SystemLogRepository and then rethrows the exception.
 */
using System.Linq.Expressions;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;

namespace WE.Services;

internal sealed partial class DesignerService
{
    /// <summary>
    /// Returns a deferred ordering function rather than an ordered query, so the repository can
    /// apply it after filtering. The column is chosen by sidx and the direction by sord.
    /// </summary>
    private Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> GetModuleCoursesOrderPredicate(SearchTableDto search)
    {
        try
        {
            // Only the exact lowercase string "asc" sorts ascending. Any other value, including
            // null or "ASC", takes the descending branch.
            switch (search.sord)
            {
                case "asc":
                    switch (search.sidx)
                    {
                        case "num":
                            return x => x.OrderBy(m => m.Program.Num);
                        case "name":
                            return x => x.OrderBy(m => m.Program.Name);
                        case "testingRegulationName":
                            return x => x.OrderBy(m => m.Program.TestingRegulation.Name);
                        case "departmentName":
                            return x => x.OrderBy(m => m.Program.Filial.Name);
                        case "filialName":
                            return x => x.OrderBy(m => m.Program.Filial.Name);
                        case "internal":
                            return x => x.OrderBy(m => m.Program.Internal);
                        case "showProtocol":
                            return x => x.OrderBy(m => m.Program.ShowProtocol);
                        case "includeInControlAll":
                            return x => x.OrderBy(m => m.Program.IncludeInControlAll);
                        case "availableForLearning":
                            return x => x.OrderBy(m => m.Program.AvailableForLearning);
                        case "moduleCount":
                            // Sorts by how many module links the parent program has, not by
                            // anything on this particular link row.
                            return x => x.OrderBy(m => m.Program.Modules.Count);
                        case "ticketCount":
                            return x => x.OrderBy(m => m.Program.Tickets.Count);
                        case "userHasChanged":
                            return x => x.OrderBy(m => m.UserHasChanged);
                        // A null or unrecognised sidx falls back to the link's DateOfChange. With
                        // a non-"asc" sord, the most recent changes come first.
                        default:
                            return x => x.OrderBy(m => m.DateOfChange);
                    }

                default:
                    switch (search.sidx)
                    {
                        case "num":
                            return x => x.OrderByDescending(m => m.Program.Num);
                        case "name":
                            return x => x.OrderByDescending(m => m.Program.Name);
                        case "testingRegulationName":
                            return x => x.OrderByDescending(m => m.Program.TestingRegulation.Name);
                        case "departmentName":
                            return x => x.OrderByDescending(m => m.Program.Filial.Name);
                        case "filialName":
                            return x => x.OrderByDescending(m => m.Program.Filial.Name);
                        case "internal":
                            return x => x.OrderByDescending(m => m.Program.Internal);
                        case "showProtocol":
                            return x => x.OrderByDescending(m => m.Program.ShowProtocol);
                        case "includeInControlAll":
                            return x => x.OrderByDescending(m => m.Program.IncludeInControlAll);
                        case "availableForLearning":
                            return x => x.OrderByDescending(m => m.Program.AvailableForLearning);
                        case "moduleCount":
                            return x => x.OrderByDescending(m => m.Program.Modules.Count);
                        case "ticketCount":
                            return x => x.OrderByDescending(m => m.Program.Tickets.Count);
                        case "userHasChanged":
                            return x => x.OrderByDescending(m => m.UserHasChanged);
                        default:
                            return x => x.OrderByDescending(m => m.DateOfChange);
                    }
            }
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Suggests values for the search box while a module's attached courses are being searched. The
    /// suggestions are limited to links with this moduleid and to the chosen column.
    /// </summary>
    public async Task<EntityResponseDto<IReadOnlyList<String>>> GetModuleCoursesAutocompleteRecordsAsync(
        SearchTableDto search,
        Guid moduleid)
    {
        try
        {
            // The term is lowercased and trimmed, so "  Math " becomes "math". When search_data is
            // null or whitespace, the term stays empty and the Contains tests accept every
            // non-null value.
            String term = "";

            if (!String.IsNullOrWhiteSpace(search.search_data))
                term = search.search_data.ToLower().Trim();

            // The defaults for search_param 2 and for unlisted values are to project and order by
            // program name. The cases below replace the projection, ordering and filter together,
            // so they stay consistent.
            Expression<Func<ProgramModule, String>> get = x => x.Program.Name;
            var expr = PredicateBuilder.True<ProgramModule>();
            expr = expr.And(m =>
                m.ModuleId == moduleid);
            var order = (IQueryable<ProgramModule> x) => x.OrderBy(m => m.Program.Name);
            // Only values 0–5 add a column filter. Any other value keeps just the module and date
            // conditions, with name projection.
            switch (search.search_param)
            {
                case 0:
                    // Case 0 searches name or number. Only the name is lowercased, because the
                    // number's string form has no letters to fold.
                    expr = expr.And(m =>
                        m.Program.Name.ToLower().Contains(term) ||
                        m.Program.Num != null && m.Program.Num.ToString().Contains(term));
                    break;
                case 1:
                    // Case 1 projects the number as text; the preceding Num != null filter keeps
                    // nulls out of the suggestions.
                    get = x => x.Program.Num.ToString()!;
                    order = x => x.OrderBy(m => m.Program.Num);
                    expr = expr.And(m => m.Program.Num != null && m.Program.Num.ToString().Contains(term));
                    break;
                case 2:
                    expr = expr.And(m => m.Program.Name.ToLower().Contains(term));
                    break;
                case 3:
                    get = x => x.Program.TestingRegulation.Name;
                    order = x => x.OrderBy(m => m.Program.TestingRegulation.Name);
                    // The TestingRegulationId check excludes programs without a regulation before
                    // the navigation's Name is read.
                    expr = expr.And(m =>
                        m.Program.TestingRegulationId != null && m.Program.TestingRegulation.Name.ToLower().Contains(term));
                    break;
                case 4:
                    get = x => x.Program.Filial.Name;
                    order = x => x.OrderBy(m => m.Program.Filial.Name);
                    expr = expr.And(m =>
                        m.Program.FilialId != null && m.Program.Filial.Name.ToLower().Contains(term));
                    break;
                case 5:
                    get = x => x.UserHasChanged;
                    order = x => x.OrderBy(m => m.UserHasChanged);
                    // Here UserHasChanged is case 5, while the not-included autocomplete uses case
                    // 4 for the same column. The numbering differs between the two methods.
                    expr = expr.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                    break;
            }

            // The date bounds on DateOfChange are added last, after the column filter is settled.
            expr = expr.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);
            // The repository receives the filter, the ordering, the projection and a limit of 15
            // for the returned unique values.
            var result = await _repositoryManager.CourseModuleRepository
                .GetUniqueElementsAsync(expr, order, get, 15);
            return new EntityResponseDto<IReadOnlyList<String>>(result);
        }
        catch (Exception exception)
        {
            // The failure is logged first and then rethrown unchanged, so callers still see the
            // original exception.
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.Services,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение записей автозавершения при поиске учебных курсов модуля",
                exception);
            throw;
        }
    }

    /// <summary>
    /// Returns one page of the module's course links, filtered by the search settings and sorted as
    /// GetModuleCoursesOrderPredicate chooses.
    /// </summary>
    public async Task<DataTableResponseDto<CourseTableDto>> GetModuleCoursesAsync(
        SearchTableDto search,
        Guid moduleid,
        String userName)
    {
        try
        {
            var predicate = GetModuleCoursesSearchPredicate(search, moduleid);
            var orderBy = GetModuleCoursesOrderPredicate(search);
            // The count uses the same predicate as the page query, so totalPages matches the
            // filtered set rather than all links.
            var totalRecords = await _repositoryManager.CourseModuleRepository.CountAsync(predicate);
            // Pages are rounded up: 23 records with rows = 10 gives 23 / 10.0 = 2.3, so there are
            // 3 pages. Zero records gives 0 pages instead of computing anything.
            var totalPages = (totalRecords > 0) ? (Int32)Math.Ceiling((totalRecords / (Double)search.rows)) : 0;
            // Pages are 1-based: page 3 with rows = 10 skips (3 − 1) × 10 = 20 records and takes
            // 10.
            var courses = await _repositoryManager.CourseModuleRepository.GetModuleCoursesAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
            return new DataTableResponseDto<CourseTableDto>(totalPages, search.page, totalRecords,
                Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<CourseTableDto>>(courses));
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.Services,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение списка учебных курсов модуля",
                exception);
            throw;
        }
    }

    /// <summary>
    /// Lists programs that could still be attached to the module. The query runs on
    /// CourseRepository because the rows are programs, not link records.
    /// </summary>
    public async Task<DataTableResponseDto<CourseTableDto>> GetNotIncludeInModuleCoursesAsync(
        SearchTableDto search,
        Guid moduleid,
        String userName)
    {
        try
        {
            // The caller's filial is looked up and combined with the requested search.filialid to
            // build the view-rights filter, so what a user sees depends on who they are.
            var currentFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            var predicate = GetProgramViewRightPredicate(search.filialid, currentFilialId);
            predicate = predicate.And(GetProgramSearchPredicate(search));
            // This keeps only programs with no Modules entry for this moduleid, which excludes
            // courses that are already attached.
            predicate = predicate.And(x => !x.Modules.Any(m => m.ModuleId == moduleid));
            var orderBy = GetProgramOrderPredicate(search);
            var totalRecords = await _repositoryManager.CourseRepository.CountAsync(predicate);
            // This uses the same round-up page count as the module list, e.g. 41 records at rows =
            // 20 gives 3 pages.
            var totalPages = (totalRecords > 0) ? (Int32)Math.Ceiling((totalRecords / (Double)search.rows)) : 0;
            var courses = await _repositoryManager.CourseRepository.GetCoursesAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
            return new DataTableResponseDto<CourseTableDto>(totalPages, search.page, totalRecords,
                Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<CourseTableDto>>(courses));
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.Services,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение списка учебных курсов модуля",
                exception);
            throw;
        }
    }

    /// <summary>
    /// The autocomplete counterpart for programs not yet in the module. It applies the same view
    /// rights and exclusion as the list, so suggestions match rows the user could actually see.
    /// </summary>
    public async Task<EntityResponseDto<IReadOnlyList<String>>> GetNotIncludedInModuleCoursesAutocompleteRecordsAsync(
        SearchTableDto search,
        Guid moduleid,
        String userName)
    {
        try
        {
            String term = "";

            if (!String.IsNullOrWhiteSpace(search.search_data))
                term = search.search_data.ToLower().Trim();

            Expression<Func<Program, String>> get = x => x.Name;
            var currentFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            var expr = GetProgramViewRightPredicate(search.filialid, currentFilialId);
            // The exclusion is added before the column switch, so every search_param value still
            // leaves out programs already linked to this module.
            expr = expr.And(x => !x.Modules.Any(m => m.ModuleId == moduleid));
            var order = (IQueryable<Program> x) => x.OrderBy(m => m.Name);
            switch (search.search_param)
            {
                case 0:
                    expr = expr.And(m =>
                        m.Name.ToLower().Contains(term) ||
                        m.Num != null && m.Num.ToString().Contains(term));
                    break;
                case 1:
                    // Case 1 projects the number as text. Programs with a null Num are removed by
                    // the filter on the following lines.
                    get = x => x.Num.ToString();
                    order = x => x.OrderBy(m => m.Num);
                    expr = expr.And(m => m.Num != null && m.Num.ToString().Contains(term));
                    break;
                case 2:
                    expr = expr.And(m => m.Name.ToLower().Contains(term));
                    break;
                case 3:
                    get = x => x.TestingRegulation.Name;
                    order = x => x.OrderBy(m => m.TestingRegulation.Name);
                    expr = expr.And(m =>
                        m.TestingRegulationId != null && m.TestingRegulation.Name.ToLower().Contains(term));
                    break;
                case 4:
                    // There is no filial option here; case 4 means UserHasChanged, and the
                    // empty-string check drops unset values.
                    get = x => x.UserHasChanged;
                    order = x => x.OrderBy(m => m.UserHasChanged);
                    expr = expr.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                    break;
            }

            // As in the module autocomplete, the DateOfChange bounds are added after the column
            // filter.
            expr = expr.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);
            // The ordering, projection and the 15-value limit are passed to the Program
            // repository's unique-value query.
            var result = await _repositoryManager.CourseRepository
                .GetUniqueElementsAsync(expr, order, get, 15);
            return new EntityResponseDto<IReadOnlyList<String>>(result);
        }
        catch (Exception exception)
        {
            // Logged with its own message so these failures can be told apart from the
            // attached-course autocomplete, then rethrown.
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.Services,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение записей автозавершения при поиске учебных курсов, не включенных в модуль",
                exception);
            throw;
        }
    }
}
