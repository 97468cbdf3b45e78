/*
 * Serves the designer's screens for linking test questions to a document within a module, the
 * ModuleQuestion rows. It provides paged lists, autocomplete hints and a report export for
 * questions already linked, plus a paged list and hints for questions not yet linked. It also
 * links and unlinks questions. The two private builders turn a SearchTableDto into a filter
 * expression and an ordering, and both the linked list and the report use them, so their rows
 * match. Every public method writes an ERROR entry to the system log through the repository
 * manager and rethrows, so callers still see the original exception.
 */
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
    #region модуль -> документ -> вопросы


    public async Task<EntityResponseDto<QuestionTestDataDto?>> GetRandomQuestionAsync(Guid moduleId, Guid documentId, string bookMark)
    {
        try
        {
            // The repository chooses the question using the module, the document and the bookmark
            // text. A null result means that bookmark has no linked questions.
            var result = await _repositoryManager.ModuleQuestionRepository.GetRandomQuestionAsync(moduleId, documentId, bookMark);

            if (result == null)
            {
                // Turning the empty case into an exception routes it through the catch below. It
                // is logged as a Read error and then reaches the caller rather than giving back an
                // empty response.
                throw new Exception("У выбранной закладки отсутствуют тестовые задания");
            }
            
            return new EntityResponseDto<QuestionTestDataDto?>(ServiceMapper.Mapper.Map<QuestionTestDataDto>(result));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read,
                DebugLevel.ERROR, "Получение случайного тестового задания", ex);
            throw;
        }
    }



    /// <summary>
    /// Builds the filter for a module's linked questions, scoped to one module and document. It
    /// adds an optional text filter chosen by search_param and a DateOfChange range. The paged list
    /// and the report both call it with the same search.
    /// </summary>
    private Expression<Func<ModuleQuestion, bool>> GetIncludedInModuleDocumentQuestionsSearchPredicate(SearchTableDto search, Guid moduleId, Guid documentId)
    {
        try
        {
            // Starts from an always-true expression so each And below only narrows the set.
            var predicate = PredicateBuilder.True<ModuleQuestion>();

            predicate = predicate.And(m => m.DocumentId == documentId && m.ModuleId == moduleId);

            if (!string.IsNullOrEmpty(search.search_data))
            {
                // Writes the lowered, trimmed text back into the caller's SearchTableDto, so any
                // later use of the same search object sees the normalized value.
                search.search_data = search.search_data.ToLower().Trim();
                // Any search_param other than 0 to 5 adds no text filter, so only the scope and
                // the date range apply.
                switch (search.search_param)
                {
                    case 0:
                        // Because && binds tighter than ||, this reads as (number present and its
                        // text contains the term) or (name contains the term). With "12", question
                        // 112 matches by number and a question named "Task 12" matches by name.
                        predicate = predicate.And(m => m.Question.Num.HasValue && m.Question.Num.ToString().Contains(search.search_data) || m.Question.Name.ToLower().Contains(search.search_data));
                        break;
                    case 1:
                        // A non-numeric term such as "abc" fails to parse and adds no filter, so
                        // every linked question in the date range is returned.
                        if (int.TryParse(search.search_data, out var num))
                        {
                            predicate = predicate.And(m => m.Question.Num.HasValue && m.Question.Num == num);
                        }
                        break;
                    case 2:
                        predicate = predicate.And(m => m.Question.Name.ToLower().Contains(search.search_data));
                        break;
                    case 3:
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.Question.BookMark) && m.Question.BookMark.ToLower().Contains(search.search_data));
                        break;
                    case 4:
                        // The FilialId check keeps questions with no filial out before Filial.Name
                        // is compared.
                        predicate = predicate.And(m => m.Question.FilialId.HasValue && m.Question.Filial.Name.ToLower().Contains(search.search_data));
                        break;
                    case 5:
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                        break;
                }
            }

            // The date bounds come from dt_start and dt_end on the same search. This is applied
            // whether or not any text was given.
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            return predicate;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Maps the grid's sidx and sord to an ordering function. The repository applies it to the
    /// query before paging.
    /// </summary>
    private Func<IQueryable<ModuleQuestion>, IOrderedQueryable<ModuleQuestion>>? GetIncludedInModuleDocumentQuestionsOrderPredicate(SearchTableDto search)
    {
        try
        {
            Func<IQueryable<ModuleQuestion>, IOrderedQueryable<ModuleQuestion>>? orderBy = null;

            // Only the exact string "asc" gives ascending order. Any other value, including null,
            // falls into the descending branch.
            if (search.sord == "asc")
            {
                // An unknown or missing sidx sorts by DateOfChange. "publisherName" sorts by
                // FilialId rather than by a name. "isHaveFile" sorts by whether FileExtension is
                // non-empty, so in ascending order questions without a file come first.
                orderBy = search.sidx switch
                {
                    "num" => x => x.OrderBy(m => m.Question.Num),
                    "name" => x => x.OrderBy(m => m.Question.Name),
                    "questTypeName" => x => x.OrderBy(m => m.Question.QuestType),
                    "bookMark" => x => x.OrderBy(m => m.Question.BookMark),
                    "publisherName" => x => x.OrderBy(m => m.Question.FilialId),
                    "answerCount" => x => x.OrderBy(m => m.Question.Answers.Count),
                    "isHaveFile" => x => x.OrderBy(m => !string.IsNullOrEmpty(m.Question.FileExtension)),
                    "userHasChanged" => x => x.OrderBy(m => m.UserHasChanged),
                    _ => x => x.OrderBy(m => m.DateOfChange)
                };
            }
            else
            {
                // Mirrors the ascending switch key for key, so a new sort column has to be added
                // to both branches.
                orderBy = search.sidx switch
                {
                    "num" => x => x.OrderByDescending(m => m.Question.Num),
                    "name" => x => x.OrderByDescending(m => m.Question.Name),
                    "questTypeName" => x => x.OrderByDescending(m => m.Question.QuestType),
                    "bookMark" => x => x.OrderByDescending(m => m.Question.BookMark),
                    "publisherName" => x => x.OrderByDescending(m => m.Question.FilialId),
                    "answerCount" => x => x.OrderByDescending(m => m.Question.Answers.Count),
                    "isHaveFile" => x => x.OrderByDescending(m => !string.IsNullOrEmpty(m.Question.FileExtension)),
                    "userHasChanged" => x => x.OrderByDescending(m => m.UserHasChanged),
                    _ => x => x.OrderByDescending(m => m.DateOfChange)
                };
            }

            return orderBy;
        }
        catch
        {
            throw;
        }
    }



    public async Task<DataTableResponseDto<QuestionTableDto>> GetIncludedInModuleDocumentQuestionsAsync(SearchTableDto search, Guid moduleId, Guid documentId)
    {
        try
        {
            var predicate = GetIncludedInModuleDocumentQuestionsSearchPredicate(search, moduleId, documentId);
            var orderBy = GetIncludedInModuleDocumentQuestionsOrderPredicate(search);

            // The count uses the same predicate as the page fetch but no paging, so totalRecords
            // covers every match.
            var totalRecords = await _repositoryManager.ModuleQuestionRepository.CountAsync(predicate);
            // Pages are rounded up. For example, 23 records with rows = 10 gives 2.3, which
            // becomes 3 pages. Zero records gives 0 pages without dividing.
            var totalPages = totalRecords != 0 ? (int)Math.Ceiling((double)totalRecords / search.rows) : 0;

            // Pages are 1-based, so the skip is (page - 1) * rows. Page 3 with rows = 10 skips 20
            // records and takes 10.
            var result = 
                await _repositoryManager.ModuleQuestionRepository.GetModuleQuestionsAsync(predicate, orderBy,
                    (search.page - 1) * search.rows, search.rows);

            return new DataTableResponseDto<QuestionTableDto>(totalPages, search.page, totalRecords,
                ServiceMapper.Mapper.Map<IReadOnlyList<QuestionTableDto>>(result));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read,
                DebugLevel.ERROR, "Получение списка тестовых заданий документа, включенных в модуль", ex);
            throw;
        }
    }


    /// <summary>
    /// Returns up to 15 distinct strings for the search box, taken from linked questions of one
    /// module and document. The search_param numbering differs from the table filter: here 3 is the
    /// filial name and 4 is the last editor, while the table filter uses 3 for bookmark, 4 for
    /// filial and 5 for editor.
    /// </summary>
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetIncludedInModuleDocumentQuestionAutocompleteRecordsAsync(SearchTableDto search,
        Guid moduleId, Guid documentId)
    {
        try
        {
            // Uses a local term and leaves search.search_data unchanged, unlike the table filter.
            // Blank or whitespace-only input leaves the term as an empty string.
            var term = "";
            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                term = search.search_data.ToLower().Trim();
            }

            // fio chooses which text is projected into the suggestions and by orders them. The
            // defaults, question name sorted by name, serve params 0 and 2 and any unknown param.
            Expression<Func<ModuleQuestion, string>> fio = x => x.Question.Name;
            var predicate = PredicateBuilder.True<ModuleQuestion>();

            predicate =
                predicate.And(m => m.DocumentId == documentId && m.ModuleId == moduleId);

            Func<IQueryable<ModuleQuestion>, IOrderedQueryable<ModuleQuestion>> by =
                (x) => x.OrderBy(m => m.Question.Name);

            // An unknown search_param adds no text filter but keeps the default name projection
            // and ordering.
            switch (search.search_param)
            {
                case 0:
                    predicate =
                        predicate.And(m => m.Question.Name.ToLower().Contains(term) ||
                                           (m.Question.Num.HasValue &&
                                            m.Question.Num.ToString().Contains(term)));
                    break;
                case 1:
                    // Suggestions become question numbers sorted numerically. Numbers in the list
                    // still appear as strings.
                    fio = x => x.Question.Num.ToString();
                    by =
                        (x) => x.OrderBy(m => m.Question.Num);
                    predicate =
                        predicate.And(m =>
                            m.Question.Num.HasValue && m.Question.Num.ToString().Contains(term));
                    break;
                case 2:
                    predicate = predicate.And(m => m.Question.Name.ToLower().Contains(term));
                    break;
                case 3:
                    // FilialId.HasValue in the predicate below keeps questions without a filial
                    // from producing suggestions here.
                    fio = x => x.Question.Filial.Name;
                    by =
                        (x) => x.OrderBy(m => m.Question.Filial.Name);
                    predicate =
                        predicate.And(m =>
                            m.Question.FilialId.HasValue && m.Question.Filial.Name.ToLower().Contains(term));
                    break;
                case 4:
                    fio = x => x.UserHasChanged;
                    by =
                        (x) => x.OrderBy(m => m.UserHasChanged);
                    predicate =
                        predicate.And(m =>
                            !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                    break;
            }

            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            return new EntityResponseDto<IReadOnlyList<string>>(
                await _repositoryManager.ModuleQuestionRepository.GetUniqueElementsAsync(predicate, by, fio, 15));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read,
                DebugLevel.ERROR, "Получение записей автозавершения при поиске тестовых заданий документа, включенных в модуль", ex);
            throw;
        }
    }

    



    /// <summary>
    /// Exports the linked questions of one module and document as a file. It uses the same filter,
    /// ordering and paging as the list, so the report holds only the requested page.
    /// </summary>
    public async Task<FileDto> GetIncludedInModuleDocumentQuestionReportAsync(SearchTableDto search, Guid moduleId,
        Guid documentId, string format, string template)
    {
        try
        {
            // Module and document are loaded first because their number and name go into the
            // report header. A missing one stops the export before any question query runs.
            var module = await _repositoryManager.ModuleRepository.GetAsync(moduleId);
            if (module == null)
            {
                throw new Exception("Запись не найдена");
            }

            var document = await _repositoryManager.DocumentRepository.GetAsync(documentId);
            if (document == null)
            {
                throw new Exception("Запись не найдена");
            }


            var predicate = GetIncludedInModuleDocumentQuestionsSearchPredicate(search, moduleId, documentId);
            var orderBy = GetIncludedInModuleDocumentQuestionsOrderPredicate(search);

            var result =
                await _repositoryManager.ModuleQuestionRepository.GetModuleQuestionsAsync(predicate, orderBy,
                    (search.page - 1) * search.rows, search.rows);

            // The header strings look like "4. Introduction": the number, a dot and the name.
            // format is passed both to FileDto and to the report builder.
            return new FileDto("Тестовые задания в составе учебной единицы", format,
                _reportGenerator.BuildIncludedInModuleDocumentQuestionReport(
                    ServiceMapper.Mapper.Map<IReadOnlyList<QuestionTableDto>>(result),
                    $"{module.Num}. {module.Name}", $"{document.Num}. {document.Name}", format, template));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read,
                DebugLevel.ERROR, "Экспорт справочника тестовых заданий в составе учебной единицы", ex);
            throw;
        }
    }


    /// <summary>
    /// Removes question links by their ids after checking edit rights for the data area of each
    /// link. All checks run before any delete, so one failing id leaves every link in place.
    /// </summary>
    public async Task DeleteModuleQuestionsAsync(Guid[] ids, string userName)
    {
        try
        {

            // An empty array is refused up front. The ArgumentException is then logged under
            // Delete and rethrown like any other failure.
            if (ids.Length == 0)
            {
                throw new ArgumentException("Полученный список ключей пуст");
            }

            var checkedFilials = new HashSet<Guid>();
            foreach (var id in ids)
            {
                // The data area is looked up per link id. The root check comes before the
                // null-or-empty check, so a root link is refused with the root message.
                var filialId = await _repositoryManager.ModuleQuestionRepository.GetFilialIdAsync(id);

                if (filialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Удаление тестовых заданий из состава учебной единицы модуля корневой области данных запрещено");
                }
                if (!filialId.HasValue || filialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность вариантов задачи к области данных");
                }
                // HashSet.Add returns false for a data area already seen, so rights are checked
                // once per distinct area. For example, ids in areas A, A and B lead to two rights
                // checks, one for A and one for B.
                if (!checkedFilials.Add(filialId.Value))
                {
                    continue;
                }
                var rightsInfo = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
                // A null rights result counts as denied, just like Allowed being false.
                if (rightsInfo == null || !rightsInfo.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
            }

            // Runs only when every id has passed the checks above.
            await _repositoryManager.ModuleQuestionRepository.DeleteAsync(ids);
        }
        catch (Exception ex)
        {
            // The user name is included so the failed attempt is logged against that user.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Delete,
                DebugLevel.ERROR, "Исключение тестовых заданий из модуля", ex, userName);
            throw;
        }
    }


    /// <summary>
    /// Pages through questions offered for linking. The user's filial id is read first and passed
    /// into the shared question predicate together with the document id.
    /// </summary>
    public async Task<DataTableResponseDto<QuestionTableDto>> GetNotIncludedInModuleDocumentQuestionsAsync(
        SearchTableDto search, Guid moduleId, Guid documentId, string userName)
    {
        try
        {
            Expression<Func<Question, bool>> predicate = GetQuestionSearchPredicate(search, null, documentId, await _repositoryManager.UserRepository.GetFilialIdAsync(userName));

            var totalRecords = await _repositoryManager.QuestionRepository.CountAsync(predicate);
            // Uses the same rounding rule as the linked list, so an empty result reports 0 pages.
            var totalPages = totalRecords != 0 ? (int)Math.Ceiling((double)totalRecords / search.rows) : 0;

            // moduleId goes to this repository call rather than into the predicate. Skip and take
            // follow the same 1-based paging as elsewhere.
            var result =
                await _repositoryManager.QuestionRepository.GetNotIncludedInModuleDocumentQuestionsAsync(
                    moduleId, predicate, GetQuestionOrderPredicate(search),
                    (search.page - 1) * search.rows, search.rows);

            return new DataTableResponseDto<QuestionTableDto>(totalPages, search.page, totalRecords,
                ServiceMapper.Mapper.Map<IReadOnlyList<QuestionTableDto>>(result));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read,
                DebugLevel.ERROR, "Получение списка тестовых заданий документа, не включенных в модуль", ex);
            throw;
        }
    }


    /// <summary>
    /// Gives autocomplete hints for questions offered for linking. It uses the same param
    /// numbering, 15-item cap and defaults as the linked-questions hints, but it queries Question
    /// directly.
    /// </summary>
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetNotIncludedInModuleDocumentQuestionAutocompleteRecordsAsync(SearchTableDto search,
        Guid moduleId, Guid documentId, string userName)
    {
        try
        {
            var term = "";
            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                term = search.search_data.ToLower().Trim();
            }

            Expression<Func<Question, string>> fio = x => x.Name;
            // Keeps only questions where none of their module links point to this documentId.
            var predicate =
                PredicateBuilder.True<Question>().And(x => x.Modules.All(m => m.DocumentId != documentId));

            Func<IQueryable<Question>, IOrderedQueryable<Question>> by =
                (x) => x.OrderBy(m => m.Name);

            switch (search.search_param)
            {
                case 0:
                    predicate =
                        predicate.And(m => m.Name.ToLower().Contains(term) ||
                                           (m.Num.HasValue &&
                                            m.Num.ToString().Contains(term)));
                    break;
                case 1:
                    fio = x => x.Num.ToString();
                    by =
                        (x) => x.OrderBy(m => m.Num);
                    // Num.HasValue drops unnumbered questions before their number is turned into
                    // text.
                    predicate =
                        predicate.And(m =>
                            m.Num.HasValue && m.Num.ToString().Contains(term));
                    break;
                case 2:
                    predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                    break;
                case 3:
                    fio = x => x.Filial.Name;
                    by =
                        (x) => x.OrderBy(m => m.Filial.Name);
                    predicate =
                        predicate.And(m =>
                            m.FilialId.HasValue && m.Filial.Name.ToLower().Contains(term));
                    break;
                case 4:
                    fio = x => x.UserHasChanged;
                    by =
                        (x) => x.OrderBy(m => m.UserHasChanged);
                    predicate =
                        predicate.And(m =>
                            !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                    break;
            }

            // The date range is applied last, on top of both the document exclusion and any text
            // filter.
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            return new EntityResponseDto<IReadOnlyList<string>>(
                await _repositoryManager.QuestionRepository.GetUniqueElementsAsync(predicate, by, fio, 15));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read,
                DebugLevel.ERROR, "Получение записей автозавершения при поиске тестовых заданий документа, не включенных в модуль", ex);
            throw;
        }
    }


    /// <summary>
    /// Links the given questions to one module and document. Rights are checked once, against the
    /// module's data area, not per question.
    /// </summary>
    public async Task IncludeQuestionsToModuleAsync(Guid[] ids, Guid moduleid, Guid documentid,
        string userName)
    {
        try
        {
            // An empty id list is refused before any lookup, so no transaction is opened.
            if (ids.Length == 0)
            {
                throw new ArgumentException("Полученный список ключей пуст");
            }


            // The module must exist, because its FilialId decides which rights check applies.
            var module = await _repositoryManager.ModuleRepository.GetAsync(moduleid);
            if (module == null)
            {
                throw new Exception("Запись не найдена");
            }

            // A module with no FilialId is refused, since its data area cannot be resolved.
            if (!module.FilialId.HasValue)
            {
                throw new Exception("Не удалось определить принадлежность учебной единицы модуля к области данных");
            }

            if (module.FilialId.HasValue)
            {
                // An empty Guid is treated as an unresolved data area, like a null one.
                if (module.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность учебной единицы модуля к области данных");
                }

                // Links in the root data area cannot be changed through this path, whatever rights
                // the user has.
                if (module.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception(
                        "Внесение изменений в хранимые данных области корневой области данных запрещено");
                }

                // A null rights result is treated as denied, as in DeleteModuleQuestionsAsync.
                var rightsInfo =
                    await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                        module.FilialId);
                if (rightsInfo == null || !rightsInfo.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
            }

            // The transaction scope covers only the insert. The checks above run outside it and
            // write nothing.
            using (var transaction = await _repositoryManager.BeginTransactionAsync())
            {
                try
                {
                    // One ModuleQuestion per id; any failure rolls back so no partial set is saved.
                    await _repositoryManager.ModuleQuestionRepository.AddAsync(
                        ids.Select(id => new ModuleQuestion(moduleid, documentid, id, userName)));
                    await transaction.CommitAsync();
                }
                catch
                {
                    // Rollback happens before the rethrow. The outer catch then logs the failure
                    // as a Create error.
                    await transaction.RollbackAsync();
                    throw;
                }
            }

            // The INFO entry is written only after the commit succeeds. It records the user but no
            // exception.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Create,
                DebugLevel.INFO, "Включение тестовых заданий в модуль", null, userName);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Create,
                DebugLevel.ERROR, "Включение тестовых заданий в модуль", ex, userName);
            throw;
        }
    }

    #endregion
}
