using System.Linq.Expressions;
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Base;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;

namespace WE.Services
{
  internal sealed partial class DesignerService : IDesignerService
  {
    public async Task<FileDto> GetTicketQuestionReportAsync(SearchTableDto search, Guid ticketId, string format, string template)
    {
      try
      {
        var exportResponse = await GetTicketQuestionsAsync(search, ticketId);

        if(exportResponse.Result == ResponseResultType.Error)
          throw new Exception(exportResponse.Message);

        var currentTicket = await _repositoryManager.TicketRepository.GetAsync(ticketId);
        if (currentTicket is null)
          throw new Exception("Запись не найдена");

        var programName = await _repositoryManager.CourseRepository.GetNameAsync(currentTicket.ProgramId);

        var predicate = GetTicketQuestionsSearchPredicate(search, ticketId);
        var orderBy = GetTicketQuestionsOrderPredicate(search);

        var questions = await _repositoryManager.TicketQuestionRepository.GetTicketQuestionsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
        var reportBytes = _reportGenerator.BuildTicketQuestionReport(Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<TicketQuestionTableDto>>(questions), currentTicket.Num, programName, format, template);

        return new FileDto("Тестовые задания билета", format, reportBytes);
      }
      catch (Exception ex)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Ui, Domain.Core.Enums.OperationType.Read, Domain.Core.Enums.DebugLevel.ERROR, "Экспорт тестовых заданий билета", ex);
        throw;
      }
    }
    
    
    public async Task IncludeQuestionsToTicketAsync(Guid[] ids, Guid ticketid, string userName)
    {
      try
      {
        if (ticketid == Guid.Empty)
          throw new ArgumentException("Не указан ключ билета");

        if (ids.Length == 0)
          throw new ArgumentException("Полученный список ключей пуст");

        var questions = await _repositoryManager.TestingTaskRepository.GetTestingsAsync(ids);
        if (questions.Count == 0)
          throw new Exception("Записи не найдены");

        var ticket = await _repositoryManager.TicketRepository.GetTicketAsync(ticketid);
        // Every failure below, validation included, is caught, logged as a Create error and
        // rethrown; nothing is written before line 156, so a rejected call leaves the ticket
        // unchanged.
        if (ticket == null)
          throw new Exception("Запись не найдена");

        // Editing is allowed only on the calendar day the ticket was last changed, compared in
        // server local time: a ticket changed yesterday at 23:00 local is rejected today even if
        // the UTC day matches.
        if(ticket.DateOfChange.ToLocalTime().Date < DateTime.Now.Date)
          throw new Exception("Режим редактирования не активен. Необходимо открыть знания");

        if(ticket.TicketPublished)
          throw new Exception("Редактирование доступно после снятия признака готовности билетов");

        var tickets = await _repositoryManager.TicketRepository.GetProgramTicketsAsync(ticket.ProgramId);
        // Rejects the whole batch if any requested key is already used by any ticket of the same
        // program, not just this ticket, so one task cannot appear in two tickets of a program.
        if (tickets.Any(t => ids.Contains(t.KeyTestingTask)))
          throw new Exception("Выбранные задания уже включены в тестовый комплект программы обучения");

        // Rights are checked against the ticket's data area, after the cheaper existence and state
        // checks, so a missing ticket reports "not found" before any rights failure.
        var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, ticket.FilialId);
        if (rights == null || rights.Allowed == false)
          throw new Exception("У вас недостаточно прав для выполнения данной операции");

        var normativeSettings = await _repositoryManager.NormativeSettingsRepository.GetSettingsAsync();
        // The limit applies only when settings exist and the maximum is set; a null maximum means
        // no cap. Example: max 20, 18 already used, 3 requested gives 21 > 20 and the message says
        // 2 can still be added. The check counts requested ids, not found questions, so unknown
        // ids still use up room.
        if(normativeSettings?.MaxTicketQuestionCount != null)
        {
          var maxCount = normativeSettings.MaxTicketQuestionCount;
          var usedIds = await _repositoryManager.TicketQuestionRepository.GetTestingsKeysAsync(ticketid);
          if (usedIds.Count + ids.Length > maxCount)
            throw new Exception($"Количество тестовых заданий в билете превысит количество, указанное в настроечных параметрах системы. Доступно для добавления: {maxCount - usedIds.Count}");
        }

        // Each included question is a deep copy: topic, problem, help reference, answers and
        // groupings get new object graphs, and answers and group lines get fresh Ids, so later
        // edits to the source testing task do not reach the ticket. Confirmation is reset to
        // version 0 with no date, and usage and result lists start empty.
        var entities = new List<Domain.Core.Entities.TicketQuestion>();
        foreach (var source in questions)
        {
          entities.Add(new Domain.Core.Entities.TicketQuestion
          {
            Id = Guid.NewGuid(),
            TicketId = ticketid,
            Topic = source.TestingTask.Topic is not null ? new Domain.Core.Entities.Topic
            {
              Id = source.TestingTask.Topic.Id,
              Num = source.TestingTask.Topic.Num,
              Name = source.TestingTask.Topic.Name,
              IsSpecial = source.TestingTask.Topic.IsSpecial
            } : null,
            Problem = source.TestingTask.Problem is not null ? new Domain.Core.Entities.Problem
            {
              Id = source.TestingTask.Problem.Id,
              Num = source.TestingTask.Problem.Num,
              Name = source.TestingTask.Problem.Name
            } : null,
            Question = source.TestingTask.Question,
            Num = source.TestingTask.Num,
            Comment = source.TestingTask.Comment,
            Correct = source.TestingTask.Correct,
            HelpReference = source.TestingTask.HelpReference is not null ? new Domain.Core.Entities.HelpReference
            {
              Id = source.TestingTask.HelpReference.Id,
              Name = source.TestingTask.HelpReference.Name,
              Comment = source.TestingTask.HelpReference.Comment
            } : null,
            IsDemo = source.TestingTask.IsDemo,
            UploadOrder = source.TestingTask.UploadOrder,
            LevelOfDifficulty = source.TestingTask.LevelOfDifficulty,
            UserHasChanged = null,
            DateOfChange = DateTime.UtcNow,
            CorrectFalseQuestion = source.TestingTask.CorrectFalseQuestion,
            PairedMatching = source.TestingTask.PairedMatching,
            Confirmed = source.TestingTask.Confirmed,
            ConfirmationDate = null,
            ConfirmedVersion = 0,
            Answers = source.Answers.Select(a => new Domain.Core.Entities.QuestionAnswer
            {
              Id = Guid.NewGuid(),
              Value = a.Value,
              Num = a.Num,
              Right = a.Right
            }).ToList(),
            UsingTickets = new List<Domain.Core.Entities.UsingTicket>(),
            TicketQuestionAnswers = new List<Domain.Core.Entities.TicketQuestionAnswer>(),
            TicketUserQuestions = new List<Domain.Core.Entities.TicketUserQuestion>(),
            Groupings = source.TestingTask.Groupings.Select(a => new Domain.Core.Entities.TestTaskGroupLine
            {
              Id = Guid.NewGuid(),
              Group = new Domain.Core.Entities.QuestionTestingGroup
              {
                Id = a.QuestionTestingGroup.Id,
                Num = a.QuestionTestingGroup.Num,
                Name = a.QuestionTestingGroup.Name
              }
            }).ToList(),
            QuestionResults = new List<Domain.Core.Entities.TicketExamQuestionResult>()
          });
        }

        // Questions are saved before the ticket is recounted; if the recount fails the questions
        // stay saved while the error is still logged and rethrown.
        await _repositoryManager.TicketQuestionRepository.AddAsync(entities);
        await _repositoryManager.TicketRepository.CountTicketAsync(ticket);
      }
      catch (Exception ex)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Ui, Domain.Core.Enums.OperationType.Create, Domain.Core.Enums.DebugLevel.ERROR, "Включение тестового задания в тестовый комплект программы обучения", ex);
        throw;
      }
    }

    /// <summary>
    /// Visibility rule: records marked Internal are visible only to users of the same data area.
    /// With a requested area, only that area's records are returned, and its internal ones only
    /// when the user belongs to it. Without one, the user sees all non-internal records plus their
    /// own area's internal ones, and a user with no area sees only non-internal records.
    /// </summary>
    private Expression<Func<Domain.Core.Entities.TestingRegulation, bool>> GetTestingRegulationViewRightPredicate(Guid? filialId, Guid? userFilialId)
    {
      try
      {
        var predicate = PredicateBuilder.True<Domain.Core.Entities.TestingRegulation>();

        if (filialId.HasValue)
        {
          predicate = predicate.And(m => m.FilialId == filialId.Value);

          if (!userFilialId.HasValue || userFilialId.Value != filialId.Value)
            predicate = predicate.And(m => m.Internal == false);
        }
        else if (userFilialId.HasValue)
        {
          // Both FilialId and Internal conditions are combined with OR here, unlike the filialId
          // branch where they are separate AND terms.
          predicate = predicate.And(m => m.FilialId == userFilialId.Value || !m.Internal);
        }
        else
        {
          predicate = predicate.And(m => !m.Internal);
        }

        return predicate;
      }
      catch
      {
        throw;
      }
    }

    public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetTestingRegulationsAsync(Guid? filialId, string userName, string? term = "")
    {
      try
      {
        var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

        var predicate = GetTestingRegulationViewRightPredicate(filialId, userFilialId);

        var additional = await _repositoryManager.TestingRegulationRepository.GetKeyNamesAsync(predicate, term);
        var returnList = Mapper.ServiceMapper.Mapper.Map<List<TextDto>>(additional);
        return new EntityResponseDto<IReadOnlyList<TextDto>>(returnList);
      }
      catch (Exception ex)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Ui, Domain.Core.Enums.OperationType.Read, Domain.Core.Enums.DebugLevel.ERROR, "Получение списка регламентов контроля", ex);
        throw;
      }
    }
    
    private Expression<Func<Domain.Core.Entities.TestingRegulation, bool>> GetTestingRegulationSearchPredicate(SearchTableDto search, Guid? userFilialId)
    {
      try
      {
        var predicate = GetTestingRegulationViewRightPredicate(search.filialid, userFilialId);

        if (!string.IsNullOrEmpty(search.search_data))
        {
          // Overwrites the caller's search object so the lowered and trimmed text is what the
          // captured lambdas below compare against.
          search.search_data = search.search_data.ToLower().Trim();

          switch (search.search_param)
          {
            // search_param selects the field: 0 any of number or name, 1 exact number, 2 name, 3
            // user who changed the record. Other values add no text filter.
            case 0:
              predicate = predicate.And(m => (m.Num.HasValue && m.Num.ToString().Contains(search.search_data)) || m.Name.ToLower().Contains(search.search_data));
              break;
            case 1:
              // Text that is not an integer adds no filter at all, so an unparseable number search
              // returns every visible record rather than none.
              if (!int.TryParse(search.search_data, out var num))
                break;

              predicate = predicate.And(m => m.Num.HasValue && m.Num == num);
              break;
            case 2:
              predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
              break;
            case 3:
              predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
              break;
          }
        }

        // The date range on DateOfChange is applied even when there is no search text.
        predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

        return predicate;
      }
      catch
      {
        throw;
      }
    }
    
    private Func<IQueryable<Domain.Core.Entities.TestingRegulation>, IOrderedQueryable<Domain.Core.Entities.TestingRegulation>> GetTestingRegulationOrderPredicate(SearchTableDto search)
    {
      try
      {
        // Only the exact value "asc" sorts ascending; anything else, null included, sorts
        // descending. An unknown or missing sidx falls back to DateOfChange.
        Func<IQueryable<Domain.Core.Entities.TestingRegulation>, IOrderedQueryable<Domain.Core.Entities.TestingRegulation>> orderBy = null;

        if (search.sord == "asc")
        {
          switch (search.sidx)
          {
            case "num":
              orderBy = (x) => x.OrderBy(m => m.Num);
              break;
            case "name":
              orderBy = (x) => x.OrderBy(m => m.Name);
              break;
            case "testTime":
              orderBy = (x) => x.OrderBy(m => m.TestTime);
              break;
            case "nextTesting":
              orderBy = (x) => x.OrderBy(m => m.NextTesting);
              break;
            case "internal":
              orderBy = (x) => x.OrderBy(m => m.Internal);
              break;
            case "evaluationName":
              orderBy = (x) => x.OrderBy(m => m.EvaluationSheetsAssignment.Name);
              break;
            case "courseCount":
              orderBy = (x) => x.OrderBy(m => m.CourseForMastering!.Count);
              break;
            case "filialName":
              // Records without a data area sort as an empty name, which puts them first in
              // ascending order.
              orderBy = (x) => x.OrderBy(m => m.Filial != null ? m.Filial.Name : "" );
              break;
            case "userHasChanged":
              orderBy = (x) => x.OrderBy(m => m.UserHasChanged);
              break;
            default:
              orderBy = (x) => x.OrderBy(m => m.DateOfChange);
              break;
          }
        }
        else
        {
          switch (search.sidx)
          {
            case "num":
              orderBy = (x) => x.OrderByDescending(m => m.Num);
              break;
            case "name":
              orderBy = (x) => x.OrderByDescending(m => m.Name);
              break;
            case "testTime":
              orderBy = (x) => x.OrderByDescending(m => m.TestTime);
              break;
            case "nextTesting":
              orderBy = (x) => x.OrderByDescending(m => m.NextTesting);
              break;
            case "internal":
              orderBy = (x) => x.OrderByDescending(m => m.Internal);
              break;
            case "evaluationName":
              orderBy = (x) => x.OrderByDescending(m => m.EvaluationSheetsAssignment.Name);
              break;
            case "courseCount":
              orderBy = (x) => x.OrderByDescending(m => m.CourseForMastering!.Count);
              break;
            case "filialName":
              orderBy = (x) => x.OrderByDescending(m => m.Filial != null ? m.Filial.Name : "");
              break;
            case "userHasChanged":
              orderBy = (x) => x.OrderByDescending(m => m.UserHasChanged);
              break;
            default:
              orderBy = (x) => x.OrderByDescending(m => m.DateOfChange);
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
    
    public async Task<DataTableResponseDto<TestingRegulationTableDto>> GetTestingRegulationsAsync(SearchTableDto search, string userName)
    {
      try
      {
        var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

        var predicate = GetTestingRegulationSearchPredicate(search, userFilialId);
        var orderBy = GetTestingRegulationOrderPredicate(search);

        var totalRecords = await _repositoryManager.TestingRegulationRepository.CountAsync(predicate);
        // Example: 41 records with 20 rows per page give 3 pages; 0 records give 0 pages without
        // dividing. A rows value of 0 with records present makes the division produce infinity.
        var totalPages = totalRecords > 0 ? (int)Math.Ceiling((double)totalRecords / search.rows) : 0;

        // Skip is (page - 1) * rows, so page is 1-based; page 0 gives a negative skip.
        var regulations = await _repositoryManager.TestingRegulationRepository.GetTestingRegulationsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

        return new DataTableResponseDto<TestingRegulationTableDto>(totalPages, search.page, totalRecords, Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<TestingRegulationTableDto>>(regulations));
      }
      catch (Exception ex)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Ui, Domain.Core.Enums.OperationType.Read, Domain.Core.Enums.DebugLevel.ERROR, "Получение списка регламентов контроля", ex);
        throw;
      }
    }

    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetTestingRegulationAutocompleteRecordsAsync(SearchTableDto search, string userName)
    {
      try
      {
        var term = "";

        if (!string.IsNullOrWhiteSpace(search.search_data))
          term = search.search_data.ToLower().Trim();

        /* Параметры сортировки и выборки данных на сервере */
        var selector = (Expression<Func<Domain.Core.Entities.TestingRegulation, string>>)(x => x.Name);
        // Autocomplete returns distinct values of the selected field, at most 15, ordered by that
        // field; the selector and order change together with search_param so the list shows what
        // was matched.
        var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

        var predicate = GetTestingRegulationViewRightPredicate(search.filialid, userFilialId);
        Func<IQueryable<Domain.Core.Entities.TestingRegulation>, IOrderedQueryable<Domain.Core.Entities.TestingRegulation>> and = (x) => x.OrderBy(m => m.Name);

        switch (search.search_param)
        {
          case 0:// По всем полям заполнения
            // Unlike the table search, an empty term still applies these filters; Contains with an
            // empty term matches every name, and the number branch then also requires a non-null
            // number.
            predicate = predicate.And(m => (m.Name.ToLower().Contains(term) || (m.Num.HasValue && m.Num.ToString().Contains(term))));
            break;
          case 1:// По номеру
            // Number search here is a substring match on the number text, so "2" suggests 2, 12
            // and 20, while the table search with search_param 1 requires an exact number.
            selector = (x) => x.Num.ToString();
            and = (x) => x.OrderBy(m => m.Num);

            predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));
            break;
          case 2:// По наименованию
            predicate = predicate.And(m => m.Name.ToLower().Contains(term));
            break;
          case 3:// По сотруднику, внесшему запись
            selector = (x) => x.UserHasChanged;
            and = (x) => x.OrderBy(m => m.UserHasChanged);

            predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
            break;
        }

        predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

        var additional = await _repositoryManager.TestingRegulationRepository.GetUniqueElementsAsync(predicate, and, selector, 15);
        return new EntityResponseDto<IReadOnlyList<string>>(additional);
      }
      catch (Exception ex)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Ui, Domain.Core.Enums.OperationType.Read, Domain.Core.Enums.DebugLevel.ERROR, "Получение записей автозавершения при поиске регламентов контроля", ex);
        throw;
      }
    }

    public async Task<EntityResponseDto<TestingRegulationDto>> GetTestingRegulationAsync(Guid id)
    {
      try
      {
        var testingRegulation = await _repositoryManager.TestingRegulationRepository.GetTestingRegulationAsync(id);
        if (testingRegulation == null)
          throw new Exception("Запись не найдена");

        return new EntityResponseDto<TestingRegulationDto>(Mapper.ServiceMapper.Mapper.Map<TestingRegulationDto>(testingRegulation));
      }
      catch (Exception ex)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Ui, Domain.Core.Enums.OperationType.Read, Domain.Core.Enums.DebugLevel.ERROR, $"Получение регламента контроля {id}", ex);
        throw;
      }
    }
    
    public async Task<IReadOnlyList<TestingRegulationDto>> DeleteTestingRegulationsAsync(Guid[] ids, string userName)
    {
      try
      {
        if (ids.Length == 0)
          throw new ArgumentException("Полученный список ключей пуст");

        var regulations = await _repositoryManager.TestingRegulationRepository.GetTestingRegulationsAsync(ids);
        if (regulations.Count == 0)
          throw new Exception("Записи не найдены");

        // Multi-delete requires every found record to share one data area, since rights are
        // checked once for that area.
        var filialId = regulations.GroupBy(m => m.FilialId).Count() == 1 ? regulations[0].FilialId : throw new Exception("Операция множественного удаления доступна для записей, относящихся к одной области данных");

        // Records of the root data area are never deleted through this method, regardless of user
        // rights.
        if (filialId == Domain.Core.Keys.ReferenceKeys.DataArea.Root)
          throw new Exception("Удаление регламентов контроля корневой области данных запрещено");

        // Проверка прав на удаление записей в области данных
        var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
        if (rights is null || !rights.Allowed)
          throw new Exception("У вас недостаточно прав для выполнения данной операции");

        // Deletes by the requested ids, not only the found records; the returned list holds only
        // the records that were found before deletion.
        await _repositoryManager.TestingRegulationRepository.DeleteAsync(ids);

        return Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<TestingRegulationDto>>(regulations);
      }
      catch (Exception ex)
      {
        // Unlike the other logging calls, this one also records the user name.
        await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Ui, Domain.Core.Enums.OperationType.Delete, Domain.Core.Enums.DebugLevel.ERROR, "Удаление регламентов контроля", ex, userName);
        throw;
      }
    }
  }
}
