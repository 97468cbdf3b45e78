/*
 * Answers paged list queries for the designer screens: modules, questions, tickets, ticket
 * questions and program modules. Most methods start from a repository's Get() on the shared unit
 * of work and seed an ordering by Id. They then apply any requested sort keys in a fixed sequence
 * and narrow the rows with Where clauses. Most also apply Skip and Take, and each awaits
 * ToListAsync once, so one query reaches the database per call. Sort directions arrive either as a
 * bool flag plus a direction string or as a single string compared with "descending" and
 * "ascending". Filters treat special values as "no filter": zero for numbers, null for text, "0"
 * for type codes, and a date that parses to DateTime.MinValue for the string-typed range bounds.
 */
using AutoMapper;
using System.Linq;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Unit;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Mappers;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.IProtocolStorageInteraction;

namespace WE.Services;

/// <summary>
/// Internal and sealed, so outside its assembly it is reached through IDesignerService. The methods
/// shown here only read and return materialized lists; none of them write.
/// </summary>
internal sealed class DesignerService : IDesignerService
{
    private readonly IMapper _mapper;

    /// <summary>
    /// Unit of work whose repositories feed every query here. Each Get() result is composed into a
    /// single IQueryable and runs only when ToListAsync is awaited.
    /// </summary>
    private readonly IUnitOfWork _databaseContext;

    private readonly IReferenceManager _referenceManager;

    private readonly IProtocolManager _protocolManager;

    #region Module

    /// <inheritdoc/>
    public async Task<IEnumerable<Module>> GetModulesAsync(
        int skip,
        int take,
        int num,
        int curriculumNumber,
        string name,
        string author,
        DateTime fromDateOfChange,
        DateTime toDateOfChange,
        bool sortByActive,
        string sortByActiveDirection,
        bool sortByNum,
        string sortByNumDirection,
        bool sortByName,
        string sortByNameDirection,
        bool sortByAvailableForLearning,
        string sortByAvailableForLearningDirection,
        bool sortByCountUsed,
        string sortByCountUsedDirection,
        bool sortByCountTickets,
        string sortByCountTicketsDirection,
        bool sortByAuthor,
        string sortByAuthorDirection,
        bool sortByDateOfChange,
        string sortByDateOfChangeDirection)
    {
        // Сортировка
        var orderedModules = _databaseContext.ModuleRepository
                .Get()
                .OrderBy(m => m.Id)
                .AsQueryable();
        // Сортировка по активности
        if (sortByActive)
            orderedModules = sortByActiveDirection == "descending"
                ? orderedModules.OrderByDescending(m => m.Active)
                : orderedModules.OrderBy(m => m.Active);

        // Сортировка по номеру
        if (sortByNum)
            orderedModules = sortByNumDirection == "descending"
                ? orderedModules.OrderByDescending(m => m.Num)
                : orderedModules.OrderBy(m => m.Num);

        // Сортировка по наименованию
        if (sortByName)
            orderedModules = sortByNameDirection == "descending"
                ? orderedModules.OrderByDescending(m => m.Name)
                : orderedModules.OrderBy(m => m.Name);

        // Сортировка по доступности для обучения 
        if (sortByAvailableForLearning)
            orderedModules = sortByAvailableForLearningDirection == "descending"
                ? orderedModules.OrderByDescending(m => m.Program.AvailableForLearning)
                : orderedModules.OrderBy(m => m.Program.AvailableForLearning);

        // Сортировка по количеству используемых
        if (sortByCountUsed)
            orderedModules = sortByCountUsedDirection == "descending"
                ? orderedModules.OrderByDescending(m => m.Program.Modules.Count())
                : orderedModules.OrderBy(m => m.Program.Modules.Count());

        // Сортировка по количеству связанных тем
        if (sortByCountTickets)
            orderedModules = sortByCountTicketsDirection == "descending"
                ? orderedModules.OrderByDescending(m => m.Program.Tickets.Count())
                : orderedModules.OrderBy(m => m.Program.Tickets.Count());

        // Сортировка по автору
        if (sortByAuthor)
            orderedModules = sortByAuthorDirection == "descending"
                ? orderedModules.OrderByDescending(m => m.UserHasChanged)
                : orderedModules.OrderBy(m => m.UserHasChanged);

        // Сортировка по дате изменения 
        if (sortByDateOfChange)
            orderedModules = sortByDateOfChangeDirection == "descending"
                ? orderedModules.OrderByDescending(m => m.DateOfChange)
                : orderedModules.OrderBy(m => m.DateOfChange);

        // Фильтрация
        var filteredModules = await orderedModules
            // Фильтрация по номеру
            .Where(n => n.Num == num || num == 0)
            // Фильтрация по наименованию
            .Where(n => n.Name.Contains(name) || name == null)
            // Фильтрация по автору
            .Where(n => n.UserHasChanged.Contains(author) || author == null)
            // Фильтрация по периоду создания или изменения
            .Where(n => n.DateOfChange >= fromDateOfChange && n.DateOfChange <= toDateOfChange)
            .Skip(skip)
            .Take(take)
            .ToListAsync();

        // Boolean flags choose which sort keys apply. Any direction string other than exactly
        // "descending", such as "desc" or null, gives ascending order. Keys are chained with
        // OrderBy rather than ThenBy, so the last enabled key in the sequence sets the primary
        // order. Filters run before Skip and Take, so paging counts only matching rows: skip 20
        // and take 10 yield matches 21 to 30. A num of 0 and a null name or author disable those
        // filters. The date range always applies with both ends inclusive, so to get every row,
        // pass bounds such as DateTime.MinValue and DateTime.MaxValue.
        return filteredModules;
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<Module>> GetModulesAsync(
        int skip,
        int take,
        int[] programsIds)
    {
        // Returns a page of modules whose ProgramId is in programsIds, newest change first.
        // Contains acts as a set-membership test, so an empty array returns no rows and duplicate
        // ids change nothing. Ordering comes before Skip and Take, so pages follow change date.
        var modules = await _databaseContext.ModuleRepository
                .Get()
                .OrderByDescending(m => m.DateOfChange)
                .Where(m => programsIds.Contains(m.ProgramId))
                .Skip(skip)
                .Take(take)
                .ToListAsync();

        // The list is already materialized, so callers enumerate it without going back to the
        // database.
        return modules;
    }

    #endregion Module

    #region Question

    /// <inheritdoc/>
    public async Task<IEnumerable<Question>> GetQuestionsAsync(
        int skip,
        int take,
        int num,
        string sortByNum,
        string name,
        string numRef,
        string qType,
        string fromDateOfChange,
        string toDateOfChange,
        string author,
        string sortByName,
        string sortByNumRef,
        string sortByQType,
        string sortByBookMark,
        string sortByDocument,
        string sortByDateOfChange)
    {
        // Сортировка
        var orderedQuestions = _databaseContext.QuestionRepository
                .Get()
                .OrderBy(m => m.Id)
                .AsQueryable();
        // Сортировка по номеру
        if (sortByNum == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Num);
        else if (sortByNum == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Num);
        // Сортировка по наименованию
        if (sortByName == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Name);
        else if (sortByName == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Name);
        // Сортировка по номеру ссылки
        if (sortByNumRef == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.NumRef);
        else if (sortByNumRef == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.NumRef);
        // Сортировка по типу
        if (sortByQType == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.QuestType);
        else if (sortByQType == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.QuestType);
        // Сортировка по закладке
        if (sortByBookMark == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.BookMark);
        else if (sortByBookMark == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.BookMark);
        // Сортировка по документу
        if (sortByDocument == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Document.Name);
        else if (sortByDocument == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Document.Name);
        // In the string-direction methods, only the exact values "descending" and "ascending" take
        // effect. Any other value, including null, leaves the ordering built so far as it is. Each
        // active key becomes the new primary order: with sortByNum and sortByDocument both set,
        // rows come out ordered primarily by document name.
        if (sortByDateOfChange == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.DateOfChange);
        else if (sortByDateOfChange == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.DateOfChange);
        // Сортировка по дате изменения (удаления)
        if (sortByDateOfChange == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.DateOfChange);
        else if (sortByDateOfChange == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.DateOfChange);
        // Фильтрация
        var filteredModules = await orderedQuestions
            // Фильтрация по номеру
            .Where(n => n.Num == num || num == 0)
            // Фильтрация по наименованию
            .Where(n => n.Name.Contains(name) || name == null)
            // Фильтрация по номеру ссылки
            .Where(n => n.NumRef.Contains(numRef) || numRef == null)
            // Фильтрация по типу
            .Where(n => (int)n.QuestType == 0 || int.Parse(qType) == 0 || (int)n.QuestType == int.Parse(qType))
            // Фильтрация по автору
            .Where(n => n.UserHasChanged.Contains(author) || author == null)
            // Фильтрация по периоду создания или изменения
            .Where(n => n.DateOfChange >= (DateTime.Parse(fromDateOfChange) == DateTime.MinValue ? n.DateOfChange :
                DateTime.Parse(fromDateOfChange)) && n.DateOfChange <= (DateTime.Parse(toDateOfChange) == DateTime.MinValue
                ? n.DateOfChange : DateTime.Parse(toDateOfChange)))
            .Skip(skip)
            .Take(take)
            .ToListAsync();
        // Filters apply after all sorting and before paging. qType must parse as an integer. "0"
        // disables the type filter, and questions whose own QuestType is 0 pass any type filter.
        // Each date bound must parse as a DateTime. A bound equal to DateTime.MinValue is replaced
        // by the row's own DateOfChange, which makes that comparison always true. For example,
        // from set to DateTime.MinValue and to set to a given day keeps only rows changed on or
        // before that day; both bounds are inclusive.
        return filteredModules;
    }

    #endregion Question

    #region Ticket

    /// <inheritdoc/>
    public async Task<IEnumerable<Ticket>> GetTicketsAsync(
        int skip,
        int take,
        int num,
        string sortByNum,
        string qType,
        string program,
        string fromDateOfChange,
        string toDateOfChange,
        string author,
        string sortByQuestion,
        string sortByProgram,
        string sortByAuthor,
        string sortByDateOfChange)
    {
        // Сортировка
        var orderedQuestions = _databaseContext.TicketRepository
                .Get()
                .OrderBy(m => m.Id)
                .AsQueryable();
        // Сортирровка по номеру
        if (sortByNum == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Num);
        else if (sortByNum == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Num);
        // Сортирровка по вопросу
        if (sortByQuestion == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Questions.Count());
        else if (sortByQuestion == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Questions.Count());
        // Сортирровка по программе
        if (sortByProgram == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Program.Name);
        else if (sortByProgram == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Program.Name);
        // Сортирровка по автору
        if (sortByAuthor == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.UserHasChanged);
        else if (sortByAuthor == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.UserHasChanged);
        // Сортирровка по дате изменения
        if (sortByDateOfChange == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.DateOfChange);
        else if (sortByDateOfChange == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.DateOfChange);
        // Фильтрация
        var filteredModules = await orderedQuestions
            // Фильтрация по номеру
            .Where(n => n.Num == num || num == 0)
            // Фильтрация по типу вопроса
            .Where(n => (int)n.QuestType == 0 || int.Parse(qType) == 0 || (int)n.QuestType == int.Parse(qType))
            // Фильтрация по наименованию программы
            .Where(n => n.Program.Name.Contains(program) || program == null)
            // Фильтрация по автору
            .Where(n => n.UserHasChanged.Contains(author) || author == null)
            // Фильтрация по периоду создания или изменения
            .Where(n => n.DateOfChange >= (DateTime.Parse(fromDateOfChange) == DateTime.MinValue
                ? n.DateOfChange : DateTime.Parse(fromDateOfChange)) 
                && n.DateOfChange <= (DateTime.Parse(toDateOfChange) == DateTime.MinValue ? n.DateOfChange
                : DateTime.Parse(toDateOfChange)))
            .Skip(skip)
            .Take(take)
            .ToListAsync();
        // Follows the question query for tickets. Sorting by question orders by how many questions
        // each ticket has, and sorting by program uses the linked program's name. The type and
        // date filters use the same rules as for questions. The program filter keeps tickets whose
        // program name contains the given text, or every ticket when it is null. Paging happens
        // after filtering.
        return filteredModules;
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<TicketQuestion>> GetTicketQuestionsAsync(
        int num,
        int qNum,
        string qName,
        string qNumRef,
        string sortByNum,
        string sortByQnum,
        string sortByQname,
        string sortByQnumRef,
        string sortByQtype,
        string sortByQbookMark,
        string sortByQDocument,
        string sortByQdateOfChange)
    {
        // Сортировка
        var orderedQuestions = _databaseContext.TicketQuestionRepository
                .Get()
                .OrderBy(m => m.Id)
                .AsQueryable();
        // Сортирровка по номеру
        if (sortByNum == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Num);
        else if (sortByNum == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Num);
        // Сортирровка по номеру вопроса
        if (sortByQnum == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Question.Num);
        else if (sortByQnum == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Question.Num);
        // Сортирровка по наименованию вопроса
        if (sortByQname == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Question.Name);
        else if (sortByQname == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Question.Name);
        // Сортирровка по номеру ссылки вопроса
        if (sortByQnumRef == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Question.NumRef);
        else if (sortByQnumRef == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Question.NumRef);
        // Сортирровка по типу вопроса
        if (sortByQtype == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Question.QuestType);
        else if (sortByQtype == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Question.QuestType);
        // Сортирровка по закладке
        if (sortByQbookMark == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Question.BookMark);
        else if (sortByQbookMark == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Question.BookMark);
        // Сортирровка по документу
        if (sortByQDocument == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.Question.Document.Name);
        else if (sortByQDocument == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.Question.Document.Name);
        // Сортирровка по дате изменения
        if (sortByQdateOfChange == "descending")
            orderedQuestions = orderedQuestions.OrderByDescending(m => m.DateOfChange);
        else if (sortByQdateOfChange == "ascending")
            orderedQuestions = orderedQuestions.OrderBy(m => m.DateOfChange);
        // Фильтрация
        var filteredModules = await orderedQuestions
            // Фильтрация по номеру
            .Where(n => n.Num == num || num == 0)
            // Фильтрация по номеру вопроса
            .Where(n => n.Question.Num == qNum || qNum == 0)
            // Фильтрация по наименованию вопроса
            .Where(n => n.Question.Name.Contains(qName) || qName == null)
            // Фильтрация по номеру ссылки вопроса
            .Where(n => n.Question.NumRef.Contains(qNumRef) || qNumRef == null)
            .ToListAsync();
        // Unlike the list queries above, this one does not page: every matching row is returned.
        // Question-related sort and filter keys go through the Question navigation. The date sort,
        // however, uses the ticket question's own DateOfChange rather than the question's. A num
        // or qNum of 0 disables that number filter, and a null qName or qNumRef disables the
        // matching text filter.
        return filteredModules;
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<TicketQuestion>> GetTicketQuestionsAsync(
        int num)
    {
        // This overload matches Num exactly, so 0 here selects rows whose Num is 0 instead of
        // disabling the filter as in the overload above. No ordering is applied, so the database
        // decides the row order.
        var ticketQuestions = await _databaseContext.TicketQuestionRepository
                .Get()
                .Where(tq => tq.Num == num)
                .ToListAsync();

        return ticketQuestions;
    }

    #endregion Ticket

    #region ProgramModule

    /// <inheritdoc/>
    public async Task<IEnumerable<ProgramModule>> GetProgramModulesAsync(
        int skip,
        int take,
        int num,
        string name,
        string typeOfModule,
        string sortByReceipt,
        string sortByNum,
        string sortByName,
        string sortByTypeOfModule,
        string sortByDuration,
        string sortByIsFinalControl,
        string sortByControlType,
        string sortByAvailableForLearning,
        string sortByCountUsed,
        string sortByCountTickets,
        string sortByAuthor,
        string sortByDateOfChange)
    {
        // Сортировка
        var orderedModules = _databaseContext.ProgramModuleRepository
                .Get()
                .OrderBy(m => m.Id)
                .AsQueryable();
        // Сортирровка по способу поступления
        if (sortByReceipt == "descending")
            orderedModules = orderedModules.OrderByDescending(m => m.Program.AvailableForLearning);
        else if (sortByReceipt == "ascending")
            orderedModules = orderedModules.OrderBy(m => m.Program.AvailableForLearning);
        // Сортирровка по номеру
        if (sortByNum == "descending")
            orderedModules = orderedModules.OrderByDescending(m => m.Num);
        else if (sortByNum == "ascending")
            orderedModules = orderedModules.OrderBy(m => m.Num);
        // Сортирровка по названию
        if (sortByName == "descending")
            orderedModules = orderedModules.OrderByDescending(m => m.Program.Name);
        else if (sortByName == "ascending")
            orderedModules = orderedModules.OrderBy(m => m.Program.Name);
        // Сортирровка по типу программы
        if (sortByTypeOfModule == "descending")
            orderedModules = orderedModules.OrderByDescending(m => (int)m.TypeOfModule);
        else if (sortByTypeOfModule == "ascending")
            orderedModules = orderedModules.OrderBy(m => (int)m.TypeOfModule);
        // Сортирровка по продолжительности
        if (sortByDuration == "descending")
            orderedModules = orderedModules.OrderByDescending(m => m.Duration);
        else if (sortByDuration == "ascending")
            orderedModules = orderedModules.OrderBy(m => m.Duration);
        // Сортирровка по является итоговой формой аттестации
        if (sortByIsFinalControl == "descending")
            orderedModules = orderedModules.OrderByDescending(m => m.IsFinalControl);
        else if (sortByIsFinalControl == "ascending")
            orderedModules = orderedModules.OrderBy(m => m.IsFinalControl);
        // Сортирровка по форме контроля 
        if (sortByControlType == "descending")
            orderedModules = orderedModules.OrderByDescending(m => m.ControlType);
        else if (sortByControlType == "ascending")
            orderedModules = orderedModules.OrderBy(m => m.ControlType);
        // Сортирровка по доступности для обучения
        if (sortByAvailableForLearning == "descending")
            orderedModules = orderedModules.OrderByDescending(m => m.Program.AvailableForLearning);
        else if (sortByAvailableForLearning == "ascending")
            orderedModules = orderedModules.OrderBy(m => m.Program.AvailableForLearning);
        // Сортирровка по количеству используемых
        if (sortByCountUsed == "descending")
            orderedModules = orderedModules.OrderByDescending(m => m.Program.Modules.Count());
        else if (sortByCountUsed == "ascending")
            orderedModules = orderedModules.OrderBy(m => m.Program.Modules.Count());
        // Сортирровка по количеству связанных тем
        if (sortByCountTickets == "descending")
            orderedModules = orderedModules.OrderByDescending(m => m.Program.Tickets.Count());
        else if (sortByCountTickets == "ascending")
            orderedModules = orderedModules.OrderBy(m => m.Program.Tickets.Count());
        // Сортирровка по автору 
        if (sortByAuthor == "descending")
            orderedModules = orderedModules.OrderByDescending(m => m.UserHasChanged);
        else if (sortByAuthor == "ascending")
            orderedModules = orderedModules.OrderBy(m => m.UserHasChanged);
        // Сортирровка по дате изменения 
        if (sortByDateOfChange == "descending")
            orderedModules = orderedModules.OrderByDescending(m => m.DateOfChange);
        else if (sortByDateOfChange == "ascending")
            orderedModules = orderedModules.OrderBy(m => m.DateOfChange);
        // Фильтрация
        var filteredModules = await orderedModules
            // Фильтрация по номеру
            .Where(n => n.Num == num || num == 0)
            // Фильтрация по наименованию
            .Where(n => n.Name.Contains(name) || name == null)
            // Фильтрация по типу программы
            .Where(n => (int)n.TypeOfModule == 0 || int.Parse(typeOfModule) == 0 || (int)n.TypeOfModule
                == int.Parse(typeOfModule))
            .Skip(skip)
            .Take(take)
            .ToListAsync();

        // The receipt and availability sorts both key on the linked program's
        // AvailableForLearning. The name sort uses the program's name, while the name filter
        // checks the program module's own Name. Module type is sorted by its integer value.
        // typeOfModule must parse as an integer: "0" disables that filter, and modules of type 0
        // always pass it. This query has no author or date filter, although it can sort by both.
        return filteredModules;
    }

    #endregion ProgramModule
}
