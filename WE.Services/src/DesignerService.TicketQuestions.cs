/*
 * Manages the questions attached to course tickets: copying a ticket with its question links,
 * paging and sorting the questions already in a ticket, listing the course questions not yet in
 * it, suggesting autocomplete values for both searches, and removing links. Read methods build an
 * expression predicate and an ordering function from the same SearchTableDto. They then pass both
 * to repository methods that count, page or pick distinct values. Write methods first find the
 * data area the record belongs to, refuse the root area, and check the user's edit rights for that
 * area before changing anything. Every public method logs a caught exception to the system log and
 * rethrows it unchanged.
 */
using AutoMapper;
using WE.Common.Extensions;
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services
{
    /// <summary>
    /// Реализация методов действия с тестовыми заданиями курса
    /// </summary>
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Creates a new ticket in the same course whose question links mirror those of the
        /// existing ticket with ticket.Id, and gives it the number ticket.Num. The source ticket
        /// must belong to ticket.ProgramId. Returns the course, saved and mapped to CourseDto.
        /// </summary>
        public async Task<CourseDto> CopyTicketAsync(TicketDto ticket, string userName)
        {
            try
            {
                // Validation runs before any repository call. A missing model, an empty course key
                // or a missing number fails with ArgumentException, which the catch below still
                // logs.
                if (ticket == null || ticket.ProgramId == Guid.Empty || ticket.Num == null)
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                // The course supplies the data area (FilialId) used by both the root-area check
                // and the rights check.
                var dbProgram = await _repositoryManager.CourseRepository.GetAsync(ticket.ProgramId);

                if (dbProgram == null || dbProgram.FilialId == null || dbProgram.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность билета к области данных");
                }

                // This check comes before the rights lookup, so it rejects the root area for any
                // user.
                if (dbProgram.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception(
                        "Создание нового билета в учебном курсе корневой области данных запрещено");
                }

                // Rights are resolved per data area. The returned ProfileName is passed to the new
                // ticket, to each copied link and to the course update.
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbProgram.FilialId);

                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // The source is loaded with its full data set by its own Id. Requiring its
                // ProgramId to equal ticket.ProgramId stops a ticket of another course from being
                // copied into this one. An unknown Id gets the same not-found error.
                var tickets = await _repositoryManager.TicketRepository.GetTicketsFullDataSetAsync(
                    new[] { ticket.Id });

                if (tickets.Count == 0 || tickets[0].ProgramId != ticket.ProgramId)
                {
                    throw new Exception("Запись не найдена");
                }

                var dbTicket = new Ticket(ticket.Num, ticket.ProgramId, user.ProfileName);

                // Each copied link keeps the source question's position number and QuestionId and
                // points at the new ticket's Id. The copy therefore refers to the same questions
                // rather than new ones.
                foreach (var question in tickets[0].Questions)
                    dbTicket.Questions.Add(new TicketQuestion(question.Num, question.QuestionId,
                        dbTicket.Id, user.ProfileName));

                await _repositoryManager.TicketRepository.AddAsync(dbTicket);

                // The course is updated with the same profile name and saved only after the new
                // ticket has been added.
                dbProgram.Update(user.ProfileName);

                await _repositoryManager.CourseRepository.UpdateAsync(dbProgram);

                return ServiceMapper.Mapper.Map<CourseDto>(dbProgram);
            }
            catch (Exception e)
            {
                // Failures, including the validation and rights errors thrown above, are logged
                // with the user name. A bare throw then rethrows them and keeps the original stack
                // trace.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ApplicationLayer,
                    OperationType.Update, DebugLevel.ERROR,
                    "Создание копии билета", e, userName);

                throw;
            }
        }

        /// <summary>
        /// Builds the filter for questions already in a ticket. It always restricts to ticketId,
        /// optionally narrows by search_data according to search_param, and always applies the
        /// DateOfChange range filter.
        /// </summary>
        private Expression<Func<TicketQuestion, bool>> GetTicketQuestionsSearchPredicate(SearchTableDto search, Guid ticketId)
        {
            try
            {
                var predicate = PredicateBuilder.True<TicketQuestion>();

                predicate = predicate.And(m => m.TicketId == ticketId);

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // The normalized text is written back into search. The caller's object is
                    // changed, and later reads of search_data see the lowered, trimmed value.
                    search.search_data = search.search_data.ToLower().Trim();
                    // search_param picks the column: 0 is question number or name, 1 is exact
                    // number, 2 is name, 3 is the question's data area name, 4 is the user who
                    // changed the link. Any other value adds no text filter.
                    switch (search.search_param)
                    {
                        case 0:
                            // The number is matched as a substring of its text form, so "12"
                            // matches questions numbered 12, 112 and 120. Because && binds tighter
                            // than ||, the null check guards only the number branch.
                            predicate = predicate.And(m =>
                                m.Question.Num != null && m.Question.Num.ToString().Contains(search.search_data) ||
                                m.Question.Name.ToLower().Contains(search.search_data));
                            break;
                        case 1:
                            // Text that is not an integer, such as "1a", adds no number condition,
                            // leaving only the ticket and date conditions.
                            if (!int.TryParse(search.search_data, out var num))
                                break;
                            predicate = predicate.And(m => m.Question.Num != null && m.Question.Num == num);
                            break;
                        case 2:
                            predicate = predicate.And(m => m.Question.Name.ToLower().Contains(search.search_data));
                            break;
                        case 3:
                            predicate = predicate.And(m => m.Question.FilialId != null && m.Question.Filial.Name.ToLower().Contains(search.search_data));
                            break;
                        case 4:
                            predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                    }
                }

                // The date range from dt_start and dt_end is applied to the link's own
                // DateOfChange, not to the question's.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicate;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Maps the grid's sidx column and sord direction to an ordering function that the
        /// repository applies.
        /// </summary>
        private Func<IQueryable<TicketQuestion>, IOrderedQueryable<TicketQuestion>> GetTicketQuestionsOrderPredicate(
            SearchTableDto search)
        {
            try
            {
                Func<IQueryable<TicketQuestion>, IOrderedQueryable<TicketQuestion>> orderBy = null;

                // Only the exact string "asc" sorts ascending. Null, "ASC" or any other value
                // takes the descending branch.
                if (search.sord == "asc")
                {
                    switch (search.sidx)
                    {
                        // numInTicket sorts by the link's own Num, the position in the ticket,
                        // while num sorts by the question's number.
                        case "numInTicket":
                            orderBy = x => x.OrderBy(m => m.Num);
                            break;
                        case "num":
                            orderBy = x => x.OrderBy(m => m.Question.Num);
                            break;
                        case "name":
                            orderBy = x => x.OrderBy(m => m.Question.Name);
                            break;
                        case "questTypeName":
                            orderBy = x => x.OrderBy(m => m.Question.QuestType);
                            break;
                        case "bookMark":
                            orderBy = x => x.OrderBy(m => m.Question.BookMark);
                            break;
                        case "documentName":
                            orderBy = x => x.OrderBy(m => m.Question.Document.Name);
                            break;
                        case "sectionName":
                            orderBy = x => x.OrderBy(m => m.Question.Document.Section.Name);
                            break;
                        case "publisherName":
                            orderBy = x => x.OrderBy(m => m.Question.Filial.Name);
                            break;
                        case "answerCount":
                            orderBy = x => x.OrderBy(m => m.Question.Answers.Count);
                            break;
                        // Sorting on this boolean puts questions without a file extension first
                        // when ascending, because false sorts before true.
                        case "isHaveFile":
                            orderBy = x => x.OrderBy(m => !string.IsNullOrEmpty(m.Question.FileExtension));
                            break;
                        case "userHasChanged":
                            orderBy = x => x.OrderBy(m => m.UserHasChanged);
                            break;
                        // An unknown or missing sidx falls back to the link's DateOfChange.
                        default:
                            orderBy = x => x.OrderBy(m => m.DateOfChange);
                            break;
                    }
                }
                else
                {
                    // This switch mirrors the ascending one column for column. A new sortable
                    // column has to be added to both.
                    switch (search.sidx)
                    {
                        case "numInTicket":
                            orderBy = x => x.OrderByDescending(m => m.Num);
                            break;
                        case "num":
                            orderBy = x => x.OrderByDescending(m => m.Question.Num);
                            break;
                        case "name":
                            orderBy = x => x.OrderByDescending(m => m.Question.Name);
                            break;
                        case "questTypeName":
                            orderBy = x => x.OrderByDescending(m => m.Question.QuestType);
                            break;
                        case "bookMark":
                            orderBy = x => x.OrderByDescending(m => m.Question.BookMark);
                            break;
                        case "documentName":
                            orderBy = x => x.OrderByDescending(m => m.Question.Document.Name);
                            break;
                        case "sectionName":
                            orderBy = x => x.OrderByDescending(m => m.Question.Document.Section.Name);
                            break;
                        case "publisherName":
                            orderBy = x => x.OrderByDescending(m => m.Question.Filial.Name);
                            break;
                        case "answerCount":
                            orderBy = x => x.OrderByDescending(m => m.Question.Answers.Count);
                            break;
                        case "isHaveFile":
                            orderBy = x => x.OrderByDescending(m => !string.IsNullOrEmpty(m.Question.FileExtension));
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
        /// Returns one page of the ticket's questions for a grid. The count and the page use the
        /// same predicate, so the totals match the rows.
        /// </summary>
        public async Task<DataTableResponseDto<TicketQuestionTableDto>> GetTicketQuestionsAsync(SearchTableDto search, Guid ticketId)
        {
            try
            {
                var predicate = GetTicketQuestionsSearchPredicate(search, ticketId);

                var orderBy = GetTicketQuestionsOrderPredicate(search);

                var totalRecords = await _repositoryManager.TicketQuestionRepository.CountAsync(predicate);

                // The page count is the ceiling of records over rows. For example, 41 records with
                // 20 rows gives 3 pages, and no records gives 0 rather than 1.
                var totalPages = totalRecords > 0 ?
                    (int)Math.Ceiling((double)totalRecords / search.rows) :
                    0;

                // Skip is (page - 1) * rows, so page 3 with 20 rows skips 40 records. The page
                // number is treated as 1-based.
                var dbData = await _repositoryManager.TicketQuestionRepository.GetTicketQuestionsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

                return new DataTableResponseDto<TicketQuestionTableDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<TicketQuestionTableDto>>(dbData));
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ApplicationLayer,
                    OperationType.Read, DebugLevel.ERROR,
                    "Получение списка тестовых заданий билета", e);

                throw;
            }
        }

        /// <summary>
        /// Returns up to 15 distinct strings for the ticket-question search box. search_param
        /// decides both the condition and which column the suggestions come from.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetTicketQuestionAutocompleteRecordsAsync(SearchTableDto search, Guid ticketId)
        {
            try
            {
                // An empty or whitespace search leaves term empty. Contains with an empty string
                // matches every non-null value, so suggestions then cover the whole ticket.
                var term = "";

                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                // These defaults apply to cases 0 and 2 and to any unlisted search_param:
                // suggestions are question names sorted by name.
                Expression<Func<TicketQuestion, string>> field = x => x.Question.Name;

                var predicate = PredicateBuilder.True<TicketQuestion>();

                predicate = predicate.And(m => m.TicketId == ticketId);

                Func<IQueryable<TicketQuestion>, IOrderedQueryable<TicketQuestion>> orderBy =
                    x => x.OrderBy(m => m.Question.Name);

                switch (search.search_param)
                {
                    case 0:
                        predicate = predicate.And(m => m.Question.Name.ToLower().Contains(term) || m.Question.Num != null && m.Question.Num.ToString().Contains(term));
                        break;
                    case 1:
                        // Numbers are suggested as text but sorted numerically, so 9 comes before
                        // 10 in the list.
                        field = x => x.Question.Num.ToString();
                        orderBy = x => x.OrderBy(m => m.Question.Num);
                        predicate = predicate.And(m => m.Question.Num != null && m.Question.Num.ToString().Contains(term));
                        break;
                    case 2:
                        predicate = predicate.And(m => m.Question.Name.ToLower().Contains(term));
                        break;
                    case 3:
                        field = x => x.Question.Filial.Name;
                        orderBy = x => x.OrderBy(m => m.Question.Filial.Name);
                        predicate = predicate.And(m => m.Question.FilialId != null && m.Question.Filial.Name.ToLower().Contains(term));
                        break;
                    case 4:
                        field = x => x.UserHasChanged;
                        orderBy = x => x.OrderBy(m => m.UserHasChanged);
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }

                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // The argument 15 caps the number of suggestions returned.
                var dbData = await _repositoryManager.TicketQuestionRepository.GetUniqueElementsAsync(predicate, orderBy, field, 15);

                return new EntityResponseDto<IReadOnlyList<string>>(dbData);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ApplicationLayer,
                    OperationType.Read, DebugLevel.ERROR,
                    "Получение записей автозавершения при поиске тестовых заданий билета", e);

                throw;
            }
        }

        /// <summary>
        /// Pages the questions of the course, reached through its modules, that are not yet linked
        /// to the ticket. It reuses the general question search and ordering helpers.
        /// </summary>
        public async Task<DataTableResponseDto<QuestionTableDto>> GetNotIncludedInTicketQuestionsAsync(SearchTableDto search, Guid programid, Guid ticketId)
        {
            try
            {
                // The three null arguments are passed to the general helper, and the course
                // condition is added on top through the module-to-program links.
                var predicate = GetQuestionSearchPredicate(search, null, null, null).And(x => x.Modules.Any(m => m.Module.Programs.Any(p => p.ProgramId == programid)));

                // Excluding questions with any link to ticketId keeps questions already in the
                // ticket out of the picking list.
                predicate = predicate.And(x => !x.Tickets.Any(tq => tq.TicketId == ticketId));

                var orderBy = GetQuestionOrderPredicate(search);

                var totalRecords = await _repositoryManager.QuestionRepository.CountAsync(predicate);

                // Uses the same paging arithmetic as the ticket grid, here with float division.
                var totalPages = totalRecords > 0 ?
                    (int)Math.Ceiling((float)totalRecords / search.rows) :
                    0;

                var dbData = await _repositoryManager.QuestionRepository.GetQuestionsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

                return new DataTableResponseDto<QuestionTableDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<QuestionTableDto>>(dbData));
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ApplicationLayer,
                    OperationType.Read, DebugLevel.ERROR,
                    "Получение списка тестовых заданий для включения в билет", e);

                throw;
            }
        }

        /// <summary>
        /// Gives suggestions for the list above, built directly on Question with the same course
        /// and exclusion conditions. Unlike the ticket-question version, no limit is passed to
        /// GetUniqueElementsAsync.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetNotIncludedInTicketQuestionAutocompleteRecordsAsync(SearchTableDto search, Guid programid, Guid ticketId)
        {
            try
            {
                var term = "";

                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                Expression<Func<Question, string>> field = x => x.Name;

                var predicate = PredicateBuilder.True<Question>();

                predicate = predicate.And(x => x.Modules.Any(m => m.Module.Programs.Any(p => p.ProgramId == programid)));

                predicate = predicate.And(x => !x.Tickets.Any(tq => tq.TicketId == ticketId));

                Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy =
                    x => x.OrderBy(m => m.Name);

                // Here search_param has nine values, so its numbers do not line up with the
                // ticket-question search. For example, case 3 filters by bookmark while the
                // suggestions stay question names.
                switch (search.search_param)
                {
                    case 0:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term) || m.Num != null && m.Num.ToString().Contains(term));
                        break;
                    case 1:
                        field = x => x.Num.ToString();
                        orderBy = x => x.OrderBy(m => m.Num);
                        predicate = predicate.And(m => m.Num != null && m.Num.ToString().Contains(term));
                        break;
                    case 2:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                        break;
                    case 3:
                        predicate = predicate.And(m => m.BookMark != null && m.BookMark.ToLower().Contains(term));
                        break;
                    case 4:
                        field = x => x.Document.Name;
                        orderBy = x => x.OrderBy(m => m.Document.Name);
                        // Documents match by name or by the text of their number, but the
                        // suggestion shown is the document name.
                        predicate = predicate.And(m => m.Document.Name.ToLower().Contains(term) || m.Document.Num.ToString().Contains(term));
                        break;
                    case 5:
                        field = x => x.Document.Section.Name;
                        orderBy = x => x.OrderBy(m => m.Document.Section.Name);
                        predicate = predicate.And(m => m.Document.Section.Name.ToLower().Contains(term) || m.Document.Section.Num.ToString().Contains(term));
                        break;
                    case 6:
                        field = x => x.Filial.Name;
                        orderBy = x => x.OrderBy(m => m.Filial.Name);
                        predicate = predicate.And(m => m.Filial.Name.ToLower().Contains(term));
                        break;
                    case 7:
                        // Question types are matched in memory by their enum Description text. The
                        // resulting list is then used in the query; if no description contains
                        // term, the list is empty and no question matches.
                        var questTypes = Enum.GetValues<QuestionType>().Where(t => t.Description().ToLower().Contains(term)).ToList();
                        predicate =
                            predicate.And(
                                m => questTypes.Contains(m.QuestType));
                        break;
                    case 8:
                        predicate = predicate.And(m => m.UserHasChanged != null && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }

                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                var dbData = await _repositoryManager.QuestionRepository.GetUniqueElementsAsync(predicate, orderBy, field);

                return new EntityResponseDto<IReadOnlyList<string>>(dbData);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ApplicationLayer,
                    OperationType.Read, DebugLevel.ERROR,
                    "Получение записей автозавершения при поиске тестовых заданий для включения в билет", e);

                throw;
            }
        }

        /// <summary>
        /// Removes ticket-question links by link id after checking every distinct id. Any failed
        /// check throws before DeleteAsync is reached, so nothing is deleted in that case.
        /// </summary>
        public async Task DeleteTicketQuestionsAsync(Guid[] ids, string userName)
        {
            try
            {
                // An empty array is rejected. A null array would throw on Length and be logged the
                // same way.
                if (ids.Length == 0)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }

                // Each duplicate is checked only once, but the original array, duplicates
                // included, is passed to DeleteAsync.
                foreach (var id in ids.Distinct())
                {
                    // The data area is resolved for each link separately, so links from tickets in
                    // different areas each need the user's rights in that area.
                    var file = await _repositoryManager.TicketQuestionRepository.GetFilialIdAsync(id);

                    // The root check comes before the null check, so a root area is rejected with
                    // its own message.
                    if (file == ReferenceKeys.DataArea.Root)
                    {
                        throw new Exception(
                            "Удаление тестовых заданий из билета учебного курса корневой области данных запрещено");
                    }

                    if (file == null || file == Guid.Empty)
                    {
                        throw new Exception("Не удалось определить принадлежность билета к области данных");
                    }

                    var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, file);

                    if (user == null || !user.Allowed)
                    {
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                    }
                }

                await _repositoryManager.TicketQuestionRepository.DeleteAsync(ids);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ApplicationLayer,
                    OperationType.Delete, DebugLevel.ERROR,
                    "Исключение тестовых заданий из билета", e, userName);

                throw;
            }
        }
    }
}
