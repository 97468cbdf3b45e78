/*
 * Serves the testing-regulation screens of DesignerService, plus one export of ticket questions.
 * Each public method resolves the caller's filial through the user repository where needed. It
 * then builds a filter expression, and for tables an ordering delegate, and passes both to
 * repository queries before mapping entities to DTOs with the shared service mapper.
 * GetTestingRegulationViewRightPredicate is the common base filter, which the search and
 * autocomplete builders extend with And and then a DateOfChange range. Every public method writes
 * a failure to the system log with its own message and rethrows it.
 */
using System.Linq.Expressions;
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;

namespace WE.Services
{
  internal sealed partial class DesignerService : IDesignerService
  {
    /// <summary>
    /// Builds an export file of one ticket's questions. An Error result from
    /// GetTicketQuestionsAsync becomes an exception, and so does a missing ticket. The method then
    /// loads the program name, queries one page of questions through the ticket-question search and
    /// order helpers, and passes the mapped rows, ticket number and program name to the report
    /// generator with the requested format and template.
    /// </summary>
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

        // Only the requested page is exported: with page 2 and rows 50 the query skips 50 rows and
        // takes 50, so page is expected to start at 1.
        var questions = await _repositoryManager.TicketQuestionRepository.GetTicketQuestionsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
        var reportBytes = _reportGenerator.BuildTicketQuestionReport(Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<TicketQuestionTableDto>>(questions), currentTicket.Num, programName, format, template);

        return new FileDto("Тестовые задания билета", format, reportBytes);
      }
      catch (Exception ex)
      {
        // The error is logged as a UI read failure, and the bare throw then rethrows it with its
        // original stack trace.
        await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Ui, Domain.Core.Enums.OperationType.Read, Domain.Core.Enums.DebugLevel.ERROR, "Экспорт тестовых заданий билета", ex);
        throw;
      }
    }
    
    
    /// <summary>
    /// Builds the base visibility filter that the list, search and autocomplete queries all extend.
    /// It starts from an always-true predicate and adds conditions that depend on the requested
    /// filial and the caller's own filial.
    /// </summary>
    private Expression<Func<Domain.Core.Entities.TestingRegulation, bool>> GetTestingRegulationViewRightPredicate(Guid? filialId, Guid? userFilialId)
    {
      try
      {
        var predicate = PredicateBuilder.True<Domain.Core.Entities.TestingRegulation>();

        if (filialId.HasValue)
        {
          predicate = predicate.And(m => m.FilialId == filialId.Value);

          // Internal records of the requested filial stay visible only to a user of that same
          // filial. A user with no filial, or from another filial, sees only its non-internal
          // records.
          if (!userFilialId.HasValue || userFilialId.Value != filialId.Value)
            predicate = predicate.And(m => m.Internal == false);
        }
        else if (userFilialId.HasValue)
        {
          // With no filial requested, a user sees every record of their own filial plus the
          // non-internal records of all other filials.
          predicate = predicate.And(m => m.FilialId == userFilialId.Value || !m.Internal);
        }
        else
        {
          // A caller with neither a requested filial nor one of their own sees only non-internal
          // records.
          predicate = predicate.And(m => !m.Internal);
        }

        return predicate;
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// Returns key/name pairs for a picker: the visibility filter for the caller is passed with
    /// term to GetKeyNamesAsync, and the results are mapped to TextDto.
    /// </summary>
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
    
    /// <summary>
    /// Adds the table's text search and date range to the visibility filter; search_param picks
    /// which fields the term is matched against.
    /// </summary>
    private Expression<Func<Domain.Core.Entities.TestingRegulation, bool>> GetTestingRegulationSearchPredicate(SearchTableDto search, Guid? userFilialId)
    {
      try
      {
        var predicate = GetTestingRegulationViewRightPredicate(search.filialid, userFilialId);

        if (!string.IsNullOrEmpty(search.search_data))
        {
          // The normalized term is written back into search.search_data, so the caller's object
          // holds the lowercased, trimmed value after this call.
          search.search_data = search.search_data.ToLower().Trim();

          switch (search.search_param)
          {
            case 0:
              // Param 0 matches either the number's text or the lowercased name, so the term 12
              // matches number 120 as well as any name containing 12.
              predicate = predicate.And(m => (m.Num.HasValue && m.Num.ToString().Contains(search.search_data)) || m.Name.ToLower().Contains(search.search_data));
              break;
            case 1:
              // When the term is not an integer, for example abc, no number condition is added and
              // only the visibility and date filters apply.
              if (!int.TryParse(search.search_data, out var num))
                break;

              // Unlike param 0, this is an exact match: 12 does not match 120.
              predicate = predicate.And(m => m.Num.HasValue && m.Num == num);
              break;
            case 2:
              predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
              break;
            case 3:
              // Records with a null or empty UserHasChanged never match param 3.
              predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
              break;
          }
        }

        // The DateOfChange range from dt_start and dt_end is applied last, whichever search_param
        // was used.
        predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

        return predicate;
      }
      catch
      {
        throw;
      }
    }
    
    /// <summary>
    /// Maps the grid's sort column and direction to an ordering delegate that the repository
    /// applies to its query.
    /// </summary>
    private Func<IQueryable<Domain.Core.Entities.TestingRegulation>, IOrderedQueryable<Domain.Core.Entities.TestingRegulation>> GetTestingRegulationOrderPredicate(SearchTableDto search)
    {
      try
      {
        Func<IQueryable<Domain.Core.Entities.TestingRegulation>, IOrderedQueryable<Domain.Core.Entities.TestingRegulation>> orderBy = null;

        // Any sord other than exactly asc, including null or ASC, selects the descending branch.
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
              orderBy = (x) => x.OrderBy(m => m.EvaluationType);
              break;
            case "courseCount":
              // Sorts by how many Programs each regulation has.
              orderBy = (x) => x.OrderBy(m => m.Programs.Count);
              break;
            case "filialName":
              // Records without a Filial sort as if their filial name were an empty string.
              orderBy = (x) => x.OrderBy(m => m.Filial != null ? m.Filial.Name : "" );
              break;
            case "userHasChanged":
              orderBy = (x) => x.OrderBy(m => m.UserHasChanged);
              break;
            default:
              // An unknown or null sidx falls back to ordering by DateOfChange.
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
              orderBy = (x) => x.OrderByDescending(m => m.EvaluationType);
              break;
            case "courseCount":
              orderBy = (x) => x.OrderByDescending(m => m.Programs.Count);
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
    
    /// <summary>
    /// Returns one page of the regulations table together with the paging totals.
    /// </summary>
    public async Task<DataTableResponseDto<TestingRegulationTableDto>> GetTestingRegulationsAsync(SearchTableDto search, string userName)
    {
      try
      {
        var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

        var predicate = GetTestingRegulationSearchPredicate(search, userFilialId);
        var orderBy = GetTestingRegulationOrderPredicate(search);

        // The count uses the same predicate without paging, so the totals describe the whole
        // filtered set rather than one page.
        var totalRecords = await _repositoryManager.TestingRegulationRepository.CountAsync(predicate);
        // For example, 45 records with rows 20 give ceil(2.25) = 3 pages, and zero records give 0
        // pages.
        var totalPages = totalRecords > 0 ? (int)Math.Ceiling((double)totalRecords / search.rows) : 0;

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

        // Uses a local term rather than rewriting search.search_data. With an empty term, Contains
        // matches every record that passes the other filters.
        if (!string.IsNullOrWhiteSpace(search.search_data))
          term = search.search_data.ToLower().Trim();

        /* Параметры сортировки и выборки данных на сервере */
        var selector = (Expression<Func<Domain.Core.Entities.TestingRegulation, string>>)(x => x.Name);
        // The autocomplete applies the same visibility rules as the table.
        var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

        var predicate = GetTestingRegulationViewRightPredicate(search.filialid, userFilialId);
        // The default is to suggest names in name order; params 1 and 3 replace both the selector
        // and the ordering.
        Func<IQueryable<Domain.Core.Entities.TestingRegulation>, IOrderedQueryable<Domain.Core.Entities.TestingRegulation>> and = (x) => x.OrderBy(m => m.Name);

        // A search_param outside 0 to 3 adds no text condition and keeps suggesting names.
        switch (search.search_param)
        {
          case 0:// По всем полям заполнения
            predicate = predicate.And(m => (m.Name.ToLower().Contains(term) || (m.Num.HasValue && m.Num.ToString().Contains(term))));
            break;
          case 1:// По номеру
            // Numbers are suggested as text but ordered by their numeric value.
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

        // Returns at most 15 distinct values of the chosen selector.
        var additional = await _repositoryManager.TestingRegulationRepository.GetUniqueElementsAsync(predicate, and, selector, 15);
        return new EntityResponseDto<IReadOnlyList<string>>(additional);
      }
      catch (Exception ex)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Ui, Domain.Core.Enums.OperationType.Read, Domain.Core.Enums.DebugLevel.ERROR, "Получение записей автозавершения при поиске регламентов контроля", ex);
        throw;
      }
    }

    /// <summary>
    /// Loads one regulation by id and maps it to a DTO. A missing record throws, and the error is
    /// logged with the id.
    /// </summary>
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
    
    /// <summary>
    /// Deletes a batch of regulations that must all belong to one data area the caller may edit. It
    /// returns the regulations as they were loaded before deletion.
    /// </summary>
    public async Task<IReadOnlyList<TestingRegulationDto>> DeleteTestingRegulationsAsync(Guid[] ids, string userName)
    {
      try
      {
        // An empty id array is rejected before any query runs.
        if (ids.Length == 0)
          throw new ArgumentException("Полученный список ключей пуст");

        var regulations = await _repositoryManager.TestingRegulationRepository.GetTestingRegulationsAsync(ids);
        if (regulations.Count == 0)
          throw new Exception("Записи не найдены");

        // The found records must share one FilialId. Two records from one filial and one from
        // another form two groups and throw before anything is deleted.
        var filialId = regulations.GroupBy(m => m.FilialId).Count() == 1 ? regulations[0].FilialId : throw new Exception("Операция множественного удаления доступна для записей, относящихся к одной области данных");

        // Records of the root data area cannot be deleted, whatever the caller's rights.
        if (filialId == Domain.Core.Keys.ReferenceKeys.DataArea.Root)
          throw new Exception("Удаление регламентов контроля корневой области данных запрещено");

        // Проверка прав на удаление записей в области данных
        var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
        // Both a missing rights record and one that is not Allowed stop the operation.
        if (rights is null || !rights.Allowed)
          throw new Exception("У вас недостаточно прав для выполнения данной операции");

        // Deletion uses the ids exactly as passed in.
        await _repositoryManager.TestingRegulationRepository.DeleteAsync(ids);

        return Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<TestingRegulationDto>>(regulations);
      }
      catch (Exception ex)
      {
        // Unlike the read methods, this log entry is marked as a Delete operation and records the
        // user name.
        await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Ui, Domain.Core.Enums.OperationType.Delete, Domain.Core.Enums.DebugLevel.ERROR, "Удаление регламентов контроля", ex, userName);
        throw;
      }
    }
  }
}
