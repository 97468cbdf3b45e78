/*
 * Serves a designer's ticket grid for a training program and an export of a module's courses.
 * Search and sort requests become a LINQ filter expression and an ordering function, which
 * repository calls use for counting, paging, autocomplete and report export. The grid and the
 * ticket report share the same two private builders, so an export holds the same filtered, sorted
 * page the grid shows. Add, update and delete first find the data area (filial) that owns the
 * program, refuse the root area and check the user's edit rights for that area before writing.
 * Each public method writes any exception to the system log and then rethrows it.
 */
using AutoMapper;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;
using System.Linq.Expressions;
using WE.Common.Extensions;
using System.Net.Mail;

namespace WE.Services;
internal sealed partial class DesignerService: IDesignerService
{
    #region Module Courses
    /// <summary>
    /// Exports a single page of a module's courses, not the whole list: the skip is (page - 1) *
    /// rows and the take is rows, so page 3 with 20 rows covers items 41 to 60. The report title is
    /// built from the module's number and name, which is why the module is loaded first.
    /// </summary>
    public async Task<FileDto> GetModuleCoursesReportAsync(SearchTableDto search, Guid moduleid, string format, string template)
    {
        try
        {
            // A missing module stops the export before any course query runs, and the resulting
            // exception is logged by the catch below.
            Module? dbModule = await _repositoryManager.ModuleRepository.GetAsync(moduleid);

            if (dbModule == null)
                throw new Exception("Запись не найдена");

            Expression<Func<ProgramModule, bool>> predicate = GetModuleCoursesSearchPredicate(search, moduleid);
            Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> orderBy = GetModuleCoursesOrderPredicate(search);
            IReadOnlyList<QmCourseTable> templates = await _repositoryManager.CourseModuleRepository.GetModuleCoursesAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

            byte[]? file = _reportGenerator.BuildModuleCoursesReport(ServiceMapper.Mapper.Map<IReadOnlyList<CourseTableDto>>(templates), $"{dbModule.Num}. {dbModule.Name}", format, template);
            return new FileDto("Учебные курсы модуля", format, file);
        }
        catch(Exception exc)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Other, DebugLevel.ERROR, "Экспорт справочника учебных курсов модуля", exc);
            throw;
        }
    }
    #endregion
    #region Tickets
    /// <summary>
    /// Builds the ticket filter shared by the grid and the report. It always limits rows to one
    /// program and to the optional date range, and it adds a text condition only when search text
    /// is present.
    /// </summary>
    private Expression<Func<Ticket, bool>> GetTicketSearchPredicate(SearchTableDto search, Guid programId)
    {
        try
        {
            // PredicateBuilder.True gives a neutral starting expression, so each condition can be
            // appended with And whether or not earlier ones were added.
            Expression<Func<Ticket, bool>> predicate = PredicateBuilder.True<Ticket>();

            predicate = predicate.And(m => m.ProgramId == programId);

            if (!string.IsNullOrEmpty(search.search_data))
            {
                // This writes the lowered, trimmed text back into the caller's search object, so
                // later code using the same object sees the normalized value.
                search.search_data = search.search_data.ToLower().Trim();

                switch (search.search_param)
                {
                    case (int)TicketSearchParam.TicketNum:
                        // Text that does not parse as an integer adds no condition, so "abc" under
                        // the number parameter returns every ticket of the program in the date
                        // range.
                        if (int.TryParse(search.search_data, out int num))
                            predicate = predicate.And(m => m.Num.HasValue && m.Num == num);
                        break;
                    case (int)TicketSearchParam.UserName:
                        // Matching is a case-insensitive substring test on the last editor's name,
                        // and tickets with no recorded editor are excluded. A search_param value
                        // other than these two adds no text condition.
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                        break;
                }
            }

            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            return predicate;
        }
        catch
        {
            throw;
        }
    }
    /// <summary>
    /// Turns the grid's sort column and direction into an ordering function. Only the exact string
    /// "asc" gives ascending order; any other value, including null or "ASC", gives descending.
    /// </summary>
    private Func<IQueryable<Ticket>, IOrderedQueryable<Ticket>> GetTicketOrderPredicate(SearchTableDto search)
    {
        try
        {
            Func<IQueryable<Ticket>, IOrderedQueryable<Ticket>> orderBy = null!;

            if (search.sord == "asc")
            {
                switch (search.sidx)
                {
                    case "num":
                        orderBy = x => x.OrderBy(m => m.Num);
                        break;
                    case "questCount":
                        orderBy = x => x.OrderBy(m => m.Questions.Count);
                        break;
                    case "programName":
                        orderBy = x => x.OrderBy(m => m.Program!.Name);
                        break;
                    case "userHasChanged":
                        orderBy = x => x.OrderBy(m => m.UserHasChanged);
                        break;
                    default:
                        // An unknown or empty sort column falls back to the date of last change in
                        // both directions.
                        orderBy = x => x.OrderBy(m => m.DateOfChange);
                        break;
                }
            }
            else
            {
                switch (search.sidx)
                {
                    case "num":
                        orderBy = x => x.OrderByDescending(m => m.Num);
                        break;
                    case "questCount":
                        orderBy = x => x.OrderByDescending(m => m.Questions.Count);
                        break;
                    case "programName":
                        orderBy = x => x.OrderByDescending(m => m.Program!.Name);
                        break;
                    case "userHasChanged":
                        orderBy = x => x.OrderByDescending(m => m.UserHasChanged);
                        break;
                    default:
                        orderBy = x => x.OrderByDescending(m => m.DateOfChange);
                        break;
                }
            }

            return orderBy;
        }
        catch
        {
            throw;
        }
    }
    /// <summary>
    /// Returns one page of tickets plus the totals the grid needs for its pager.
    /// </summary>
    public async Task<DataTableResponseDto<TicketTableDto>> GetTicketsAsync(SearchTableDto search, Guid programId)
    {
        try
        {
            Expression<Func<Ticket, bool>> predicate = GetTicketSearchPredicate(search, programId);
            Func<IQueryable<Ticket>, IOrderedQueryable<Ticket>> orderBy = GetTicketOrderPredicate(search);

            // The count uses the same predicate as the page query, so the totals match the
            // filtered rows rather than the whole table.
            int totalRecords = await _repositoryManager.TicketRepository.CountAsync(predicate);
            // The page count rounds up, so 45 records at 20 rows give 3 pages. Zero records give 0
            // pages without dividing.
            int totalPages = totalRecords != 0 ? (int)Math.Ceiling((double)totalRecords / search.rows) : 0;
            IReadOnlyList<QmTicketTable> templates = await _repositoryManager.TicketRepository.GetTicketsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

            return new DataTableResponseDto<TicketTableDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<TicketTableDto>>(templates));
        }
        catch (Exception exc)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Other, DebugLevel.ERROR, "Получение списка билетов", exc);
            throw;
        }
    }
    /// <summary>
    /// Supplies autocomplete suggestions for the ticket search box. The chosen search parameter
    /// decides both which column is matched and which column's values are returned.
    /// </summary>
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetTicketAutocompleteRecordsAsync(SearchTableDto search, Guid programId)
    {
        try
        {
            // With no search text the term stays empty, and Contains("") matches every row, so the
            // suggestions are then just the first values in sort order. Unlike the grid filter,
            // the caller's search object is left unchanged here.
            var term = "";
            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                term = search.search_data.ToLower().Trim();
            }

            Func<IQueryable<Ticket>, IOrderedQueryable<Ticket>> orderBy = x => x.OrderBy(m => m.Num);
            // By default suggestions are ticket numbers rendered as strings and ordered by number.
            // The user-name case replaces the selector, the ordering and the filter together so
            // they stay consistent.
            Expression<Func<Ticket, string>> selector = x => x.Num.ToString()!;
            Expression<Func<Ticket, bool>> predicate = PredicateBuilder.True<Ticket>();

            predicate = predicate.And(m => m.ProgramId == programId);

            switch (search.search_param)
            {
                case (int)TicketSearchParam.TicketNum:
                    predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));
                    break;
                case (int)TicketSearchParam.UserName:
                    selector = x => x.UserHasChanged!;
                    orderBy = x => x.OrderBy(m => m.UserHasChanged);
                    predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                    break;
            }

            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            // The value 15 is passed as the count argument for the number of suggestions returned.
            return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.TicketRepository.GetUniqueElementsAsync(predicate, orderBy, selector, 15));
        }
        catch (Exception exc)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Other, DebugLevel.ERROR, "Получение записей автозавершения при поиске билетов", exc);
            throw;
        }
    }
    /// <summary>
    /// Loads one ticket in its query-model shape and maps it to the DTO; a missing id becomes a
    /// logged exception that is then rethrown.
    /// </summary>
    public async Task<EntityResponseDto<TicketDto>> GetTicketAsync(Guid id)
    {
        try
        {
            QmTicket? dbTicket = await _repositoryManager.TicketRepository.GetTicketAsync(id);
            if (dbTicket == null) throw new Exception("Запись не найдена");

            return new EntityResponseDto<TicketDto>(ServiceMapper.Mapper.Map<TicketDto>(dbTicket));
        }
        catch (Exception exc)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Other, DebugLevel.ERROR, $"Получение билета {id}", exc);
            throw;
        }
    }
    /// <summary>
    /// Deletes several tickets only after every one has passed the checks. A single failure throws
    /// before DeleteAsync, so none of the tickets are removed.
    /// </summary>
    public async Task DeleteTicketsAsync(Guid[] ids, string userName)
    {
        try
        {
            // An empty key array is rejected as an argument error, and like the other errors it is
            // also written to the log by the catch.
            if (ids.Length == 0)
                throw new ArgumentException("Полученный список ключей пуст");

            // Caches the data areas already cleared, so rights are queried once per distinct area:
            // ten tickets spread over two areas cause two rights lookups.
            HashSet<Guid> checkedFilials = new HashSet<Guid>();
            foreach (Guid id in ids)
            {
                Guid? topFilialId = await _repositoryManager.TicketRepository.GetFilialIdAsync(id);
                // The root-area test comes before the null test; a null area does not equal Root,
                // so it falls through to the next check.
                if (topFilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Удаление билетов из учебного курса корневой области данных запрещено");

                if (!topFilialId.HasValue || topFilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность билета к области данных");

                // Tickets in an area that has already passed skip the rights lookup but still went
                // through the root and null checks above.
                if (checkedFilials.Contains(topFilialId.Value))
                    continue;

                QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, topFilialId);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                checkedFilials.Add(topFilialId.Value);
            }

            await _repositoryManager.TicketRepository.DeleteAsync(ids);
        }
        catch (Exception exc)
        {

            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Delete, DebugLevel.ERROR, $"Удаление билетов", exc, userName);
            throw;
        }
    }
    /// <summary>
    /// Creates a ticket in a program and then marks the parent program as changed by the same user.
    /// It returns the updated program rather than the new ticket.
    /// </summary>
    public async Task<CourseDto> AddTicketAsync(TicketDto ticket, string userName)
    {
        try
        {
            // A ticket number and a non-empty program id are required before any lookup.
            if (ticket == null || ticket.ProgramId == Guid.Empty || !ticket.Num.HasValue)
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

            Program dbProgram = await _repositoryManager.CourseRepository.GetAsync(ticket.ProgramId);
            // The program is loaded through the course repository, and its data area decides
            // whether the ticket may be created and which rights to check.
            if (dbProgram == null || !dbProgram.FilialId.HasValue || dbProgram.FilialId == Guid.Empty)
                throw new Exception("Не удалось определить принадлежность билета к области данных");

            if (dbProgram.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Создание нового билета в учебном курсе корневой области данных запрещено");

            QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbProgram.FilialId);
            if (user == null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // The ticket records the profile name returned by the rights lookup, not the login
            // name that was passed in.
            await _repositoryManager.TicketRepository.AddAsync(new Ticket(ticket.Num, ticket.ProgramId, user.ProfileName));

            // The parent program is updated after the ticket insert. If this step fails, the
            // ticket has already been added.
            dbProgram.Update(user.ProfileName);
            await _repositoryManager.CourseRepository.UpdateAsync(dbProgram);

            return ServiceMapper.Mapper.Map<CourseDto>(dbProgram);
        }
        catch (Exception exc)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Create, DebugLevel.ERROR, $"Создание билета", exc, userName);
            throw;
        }
    }
    /// <summary>
    /// Changes a ticket's number and marks its program as changed. It returns the program mapped to
    /// a course DTO.
    /// </summary>
    public async Task<CourseDto> UpdateTicketAsync(TicketDto ticket, string userName)
    {
        try
        {
            if (ticket == null || !ticket.Num.HasValue)
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

            Ticket? dbTicket = await _repositoryManager.TicketRepository.GetAsync(ticket.Id);
            if (dbTicket == null)
                throw new Exception("Запись не найдена");
            // The ticket must keep its stored program, so this method cannot move a ticket to
            // another program. The rights check below therefore uses the program the ticket
            // already belongs to.
            if (ticket.ProgramId != dbTicket.ProgramId)
                throw new Exception("Полученная модель имеет некорректный формат");

            Program dbProgram = await _repositoryManager.CourseRepository.GetAsync(dbTicket.ProgramId);
            if (dbProgram == null || !dbProgram.FilialId.HasValue || dbProgram.FilialId == Guid.Empty)
                throw new Exception("Не удалось определить принадлежность билета к области данных");

            if (dbProgram.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Редактирование билета учебного курса корневой области данных запрещено");

            QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbProgram.FilialId);
            if (user == null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // Only the number and the editor's profile name are applied to the stored entity;
            // other fields in the incoming DTO are ignored.
            dbTicket.Update(ticket.Num, user.ProfileName);
            await _repositoryManager.TicketRepository.UpdateAsync(dbTicket);

            dbProgram.Update(user.ProfileName);
            await _repositoryManager.CourseRepository.UpdateAsync(dbProgram);

            return ServiceMapper.Mapper.Map<CourseDto>(dbProgram);
        }
        catch (Exception exc)
        {
            // The null-conditional access keeps this log call working when the incoming ticket was
            // null and caused the argument error.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Update, DebugLevel.ERROR, $"Обновление билета {ticket?.Id}", exc, userName);
            throw;
        }
    }
    /// <summary>
    /// Passes the program id straight to the repository, which produces the next ticket number, and
    /// wraps the result for the response.
    /// </summary>
    public async Task<SimpleResponseDto<int>> GetNextTicketNumberAsync(Guid programId)
    {
        try
        {
            return new SimpleResponseDto<int>(await _repositoryManager.TicketRepository.GetNextNumberAsync(programId));
        }
        catch (Exception exc)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Other, DebugLevel.ERROR, $"Получение следующего номера билета", exc);
            throw;
        }
    }
    /// <summary>
    /// Exports the same filtered, sorted page that GetTicketsAsync would return, using the shared
    /// predicate and ordering builders. The program name is used as the report heading.
    /// </summary>
    public async Task<FileDto> GetTicketReportAsync(SearchTableDto search, Guid programId, string format, string template)
    {
        try
        {
            string progName = await _repositoryManager.CourseRepository.GetNameAsync(programId);
            Expression<Func<Ticket, bool>> predicate = GetTicketSearchPredicate(search, programId);
            Func<IQueryable<Ticket>, IOrderedQueryable<Ticket>> orderBy = GetTicketOrderPredicate(search);
            // The same skip and take as the grid apply, so only the current page is exported.
            IReadOnlyList<QmTicketTable> templates = await _repositoryManager.TicketRepository.GetTicketsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

            byte[]? file = _reportGenerator.BuildTicketReport(ServiceMapper.Mapper.Map<IReadOnlyList<TicketTableDto>>(templates), progName, format, template);
            return new FileDto("Билеты", format, file);
        }
        catch (Exception exc)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Other, DebugLevel.ERROR, "Экспорт справочника билетов", exc);
            throw;
        }
    }
    #endregion
}
