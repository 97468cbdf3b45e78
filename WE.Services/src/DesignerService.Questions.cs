/*
 * Serves the designer's question features: lookup lists, paged tables, autocomplete, reports,
 * single reads, and create, update, copy and delete. Read methods get the caller's data area from
 * the user repository and build a filter with GetQuestionViewRightPredicate or
 * GetQuestionSearchPredicate. They query the question repository and map the results through
 * ServiceMapper into response DTOs. Write methods check edit rights for a data area before they
 * change anything, and they refuse root-area records. Every public method logs a failure to the
 * system log under the DesktopUser subsystem and then rethrows, so callers still receive the
 * original exception.
 */
using System.Linq.Expressions;
using AutoMapper;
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

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
    /// <summary>
    /// Turns the grid's sort field (sidx) and direction (sord) into a function that orders a
    /// question query. GetQuestionsAsync and GetQuestionReportAsync use it so the table and the
    /// export sort the same way. For example, sidx "answerCount" with sord "desc" gives
    /// OrderByDescending(x =&gt; x.Answers.Count).
    /// </summary>
    private Func<IQueryable<Question>, IOrderedQueryable<Question>> GetQuestionOrderPredicate(SearchTableDto search)
    {
        try
        {
            Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy = null;
            // Only the exact lowercase "asc" sorts ascending; "desc", "ASC", null or any other
            // value takes the descending branch.
            if (search.sord == "asc")
            {
                switch (search.sidx)
                {
                    case "num":
                        orderBy = h => h.OrderBy(x => x.Num);
                        break;
                    case "name":
                        orderBy = h => h.OrderBy(x => x.Name);
                        break;
                    case "questTypeName":
                        orderBy = h => h.OrderBy(x => x.QuestType);
                        break;
                    case "bookMark":
                        orderBy = h => h.OrderBy(x => x.BookMark);
                        break;
                    case "documentName":
                        orderBy = h => h.OrderBy(x => x.Document.Name);
                        break;
                    case "sectionName":
                        orderBy = h => h.OrderBy(x => x.Document.Section.Name);
                        break;
                    case "publisherName":
                        orderBy = h => h.OrderBy(x => x.Document.Section.Filial.Name);
                        break;
                    case "moduleCount":
                        // The three count cases sort by the size of a navigation collection, not
                        // by any stored column.
                        orderBy = h => h.OrderBy(x => x.Modules.Count);
                        break;
                    case "ticketCount":
                        orderBy = h => h.OrderBy(x => x.Tickets.Count);
                        break;
                    case "answerCount":
                        orderBy = h => h.OrderBy(x => x.Answers.Count);
                        break;
                    case "isHaveFile":
                        // Sorts on a boolean, so ascending puts questions without a file first
                        // (false before true) and descending puts them last.
                        orderBy = h => h.OrderBy(x => !string.IsNullOrEmpty(x.FileExtension));
                        break;
                    case "userHasChanged":
                        orderBy = h => h.OrderBy(x => x.UserHasChanged);
                        break;
                    // An unknown or empty sidx falls back to the change date, so the method never
                    // returns null.
                    default:
                        orderBy = h => h.OrderBy(x => x.DateOfChange);
                        break;
                }
            }
            else
            {
                // Mirrors the ascending switch case for case; a sort field added to one branch
                // must also be added here, or it falls to the DateOfChange default.
                switch (search.sidx)
                {
                    case "num":
                        orderBy = h => h.OrderByDescending(x => x.Num);
                        break;
                    case "name":
                        orderBy = h => h.OrderByDescending(x => x.Name);
                        break;

                    case "questTypeName":
                        orderBy = h => h.OrderByDescending(x => x.QuestType);
                        break;
                    case "bookMark":
                        orderBy = h => h.OrderByDescending(x => x.BookMark);
                        break;
                    case "documentName":
                        orderBy = h => h.OrderByDescending(x => x.Document.Name);
                        break;
                    case "sectionName":
                        orderBy = h => h.OrderByDescending(x => x.Document.Section.Name);
                        break;
                    case "publisherName":
                        orderBy = h => h.OrderByDescending(x => x.Document.Section.Filial.Name);
                        break;
                    case "moduleCount":
                        orderBy = h => h.OrderByDescending(x => x.Modules.Count);
                        break;
                    case "ticketCount":
                        orderBy = h => h.OrderByDescending(x => x.Tickets.Count);
                        break;
                    case "answerCount":
                        orderBy = h => h.OrderByDescending(x => x.Answers.Count);
                        break;
                    case "isHaveFile":
                        orderBy = h => h.OrderByDescending(x => !string.IsNullOrEmpty(x.FileExtension));
                        break;
                    case "userHasChanged":
                        orderBy = h => h.OrderByDescending(x => x.UserHasChanged);
                        break;
                    default:
                        orderBy = h => h.OrderByDescending(x => x.DateOfChange);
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
    /// Returns key/name pairs for a lookup list, narrowed by publisher, section and document and by
    /// the caller's own data area. The term is handed to the repository unchanged.
    /// </summary>
    public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetQuestionsAsync(Guid? filialId, Guid? sectionId,
        Guid? documentId, string userName, string term = "")
    {
        try
        {
            // The user's data area id is passed into the view-rights predicate, so the list holds
            // only what this user may see.
            var legalDataId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            var predicate = GetQuestionViewRightPredicate(filialId, sectionId, documentId, legalDataId);
            var keyNames = await _repositoryManager.QuestionRepository.GetKeyNamesAsync(predicate, term);
            return new EntityResponseDto<IReadOnlyList<TextDto>>(
                ServiceMapper.Mapper.Map<List<TextDto>>(keyNames));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesktopUser,
                OperationType.Read, DebugLevel.ERROR,
                "Получение списка тестовых заданий", ex);
            throw;
        }
    }

    /// <summary>
    /// Returns one page of the question table together with the paging totals the grid needs.
    /// </summary>
    public async Task<DataTableResponseDto<QuestionTableDto>> GetQuestionsAsync(SearchTableDto search,
        Guid? sectionId, Guid? documentId, string userName)
    {
        try
        {
            var legalDataId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            var predicate = GetQuestionSearchPredicate(search, sectionId, documentId, legalDataId);
            var orderBy = GetQuestionOrderPredicate(search);
            // Counts with the same predicate that selects the rows, so the totals and the page
            // contents agree.
            var totalRecords = await _repositoryManager.QuestionRepository.CountAsync(predicate);
            // Rounds up so a partial last page counts as a page: 45 records at 20 rows give
            // ceil(2.25) = 3 pages. No matches give 0 pages.
            var totalPages = totalRecords > 0
                ? (int)Math.Ceiling(totalRecords / (double)search.rows)
                : 0;

            // page is treated as 1-based: page 3 with 20 rows skips 40 records and takes 20.
            var rows = await _repositoryManager.QuestionRepository.GetQuestionsAsync(predicate, orderBy,
                (search.page - 1) * search.rows, search.rows);

            return new DataTableResponseDto<QuestionTableDto>(totalPages, search.page, totalRecords,
                ServiceMapper.Mapper.Map<IReadOnlyList<QuestionTableDto>>(rows));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesktopUser,
                OperationType.Read, DebugLevel.ERROR,
                "Получение списка тестовых заданий", ex);
            throw;
        }
    }

    /// <summary>
    /// Suggests up to a handful of distinct values while the user types in the search box. Which
    /// field is matched, shown and sorted on depends on search_param, and the result is also
    /// limited to the date range and to the caller's view rights.
    /// </summary>
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetQuestionAutocompleteRecordsAsync(
        SearchTableDto search, Guid? sectionId, Guid? documentId, string userName)
    {
        try
        {
            // A blank search leaves the term empty. Under string.Contains semantics an empty term
            // matches any string, so the switch then only keeps its null guards.
            var term = string.Empty;
            if (!string.IsNullOrWhiteSpace(search.search_data))
                term = search.search_data.ToLower().Trim();
            // Name is the default suggestion key and ordering; only the Num, Publisher and
            // UserHasChanged cases replace them.
            Expression<Func<Question, string>> keySelector = x => x.Name;
            var predicate = GetQuestionViewRightPredicate(search.filialid, sectionId, documentId,
                await _repositoryManager.UserRepository.GetFilialIdAsync(userName));

            Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy =
                x => x.OrderBy(m => m.Name);

            // There is no default case. An unrecognised search_param adds no term filter and keeps
            // the name key and ordering.
            switch (search.search_param)
            {
                case (int)SearchParams.Common:
                    // Common matches the term against the name or the number's text. The HasValue
                    // guard keeps questions without a number from failing the number test.
                    predicate = predicate.And(m =>
                        m.Name.ToLower().Contains(term) ||
                        (m.Num.HasValue && m.Num.ToString().Contains(term)));
                    break;
                case (int)SearchParams.Num:
                    // Suggestions here are number strings. For example, term "12" matches numbers
                    // 12, 112 and 120 because the test is a substring test on the text.
                    keySelector = x => x.Num.ToString();
                    orderBy = x => x.OrderBy(m => m.Num);
                    predicate = predicate.And(m =>
                        m.Num.HasValue && m.Num.ToString().Contains(term));
                    break;
                case (int)SearchParams.Name:
                    predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                    break;
                case (int)SearchParams.Publisher:
                    // Publisher suggestions come from the question's own Filial. The predicate
                    // requires FilialId to be set so that Filial.Name is never read through a
                    // missing reference.
                    keySelector = x => x.Filial.Name;
                    orderBy = x => x.OrderBy(m => m.Filial.Name);
                    predicate = predicate.And(m =>
                        m.FilialId.HasValue && m.Filial.Name.ToLower().Contains(term));
                    break;
                case (int)SearchParams.UserHasChanged:
                    keySelector = x => x.UserHasChanged;
                    orderBy = x => x.OrderBy(m => m.UserHasChanged);
                    predicate = predicate.And(m =>
                        !string.IsNullOrEmpty(m.UserHasChanged) &&
                        m.UserHasChanged.ToLower().Contains(term));
                    break;
            }

            // The date range is applied after the switch, so it narrows every search mode.
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);
            // Asks the repository for distinct values of the chosen key, filtered and ordered as
            // built above, passing 15 as the final argument.
            var values =
                await _repositoryManager.QuestionRepository.GetUniqueElementsAsync(predicate, orderBy,
                    keySelector, 15);
            return new EntityResponseDto<IReadOnlyList<string>>(values);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesktopUser,
                OperationType.Read, DebugLevel.ERROR,
                "Получение записей автозавершения при поиске тестовых заданий библиотеки", ex);
            throw;
        }
    }

    /// <summary>
    /// Loads one question in full for the edit form.
    /// </summary>
    public async Task<EntityResponseDto<QuestionDto>> GetQuestionAsync(Guid id)
    {
        try
        {
            var question = await _repositoryManager.QuestionRepository.GetQuestionAsync(id);
            // A missing id becomes an exception. The catch block below logs it with the id and
            // rethrows it, so the caller gets an error and never a null DTO.
            if (question == null)
                throw new Exception("Запись не найдена");
            return new EntityResponseDto<QuestionDto>(ServiceMapper.Mapper.Map<QuestionDto>(question));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesktopUser,
                OperationType.Read, DebugLevel.ERROR,
                $"Получение тестового задания {id}", ex);
            throw;
        }
    }

    /// <summary>
    /// Deletes several questions at once and returns them mapped as they were just before deletion.
    /// </summary>
    public async Task<List<QuestionDto>> DeleteQuestionsAsync(Guid[] ids, string userName)
    {
        try
        {
            // An empty array is rejected before any database call.
            if (ids.Length == 0)
                throw new ArgumentException("Полученный список ключей пуст");
            var questions = await _repositoryManager.QuestionRepository.GetQuestionsAsync(ids);
            // All loaded questions must share one DocumentId. This also rejects the case where
            // none of the ids exist, because grouping nothing gives a count of 0, not 1.
            if (questions.GroupBy(m => m.DocumentId).Count() != 1)
                throw new Exception(
                    "Операция множественного удаления доступна для записей, относящихся к одному документу");

            // Root-area questions are refused outright, as in the single-question edit.
            if (questions.Any(m => m.PublisherId == ReferenceKeys.DataArea.Root))
                throw new Exception("Удаление тестовых заданий корневой области данных запрещено");
            // Rights are checked first against the data area of the document's section. Only if
            // that check is denied does the per-publisher loop run.
            var rights =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                    questions[0].FilialId);
            // Only when the first check is denied must every publisher present in the batch grant
            // edit rights. One publisher without rights stops the whole batch before anything is
            // deleted.
            if (rights == null || !rights.Allowed)
            {
                foreach (var g in questions.GroupBy(m => m.PublisherId))
                {
                    if (g.Key == ReferenceKeys.DataArea.Root)
                        throw new Exception("Удаление тестовых заданий корневой области данных запрещено");
                    rights =
                        await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                            g.Key);
                    if (rights == null || !rights.Allowed)
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
            }

            // Deletion uses the ids passed in, not the loaded entities. The ids were already
            // checked through the loaded questions above.
            await _repositoryManager.QuestionRepository.DeleteAsync(ids);
            return ServiceMapper.Mapper.Map<List<QuestionDto>>(questions);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesktopUser,
                OperationType.Delete, DebugLevel.ERROR,
                $"Удаление тестовых заданий", ex, userName);
            throw;
        }
    }

    /// <summary>
    /// Creates a question from the DTO, checking the attached file and giving it a number when none
    /// was supplied.
    /// </summary>
    public async Task AddQuestionAsync(QuestionDto question, string userName)
    {
        try
        {
            if (question == null || string.IsNullOrEmpty(question.Name))
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

            // The file checks run only when bytes are present; a question without a file skips
            // them.
            if (question.FileData?.Length > 0)
            {
                // The limit is 5,000,000 bytes, so a file of exactly that size is accepted.
                if (question.FileData.Length > 5000000)
                    throw new Exception("Превышен максимальный размер файла 5Мб");
                if (string.IsNullOrEmpty(question.Extension))
                    throw new Exception("Не удалось определить расширение файла");
                // The comparison is case-sensitive and expects the leading dot, so ".PDF" or "pdf"
                // is rejected.
                if (question.Extension != ".pdf" && question.Extension != ".jpeg" &&
                    question.Extension != ".jpg" && question.Extension != ".png")
                    throw new Exception("Неверное расширение файла " + question.Extension);
            }

            // The target data area is resolved from the user and the requested FilialId. The
            // rights call then gives the profile name that is stored as the author and the data
            // area id the question is saved under.
            var legalDataIdForWrite =
                await _repositoryManager.UserRepository.GetFilialIdForWriteAsync(userName, question.FilialId);
            var (_, userProfileName, legalDataId) =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                    legalDataIdForWrite);

            Question dbQuestion;
            // A Num of 0 means auto-number: if the highest number in the document is 12, the new
            // question gets 13. Any other value is stored as given.
            if (question.Num == 0)
            {
                var num = await _repositoryManager.QuestionRepository.GetMaxNumberAsync(question.DocumentId) +
                          1;
                dbQuestion = new Question(num, question.Name, question.QuestType,
                    question.BookMark, question.ShowHint, question.Weight, question.DocumentId, legalDataId,
                    question.FileData, question.Extension, userProfileName);
            }
            else
            {
                dbQuestion = new Question(question.Num, question.Name, question.QuestType,
                    question.BookMark, question.ShowHint, question.Weight, question.DocumentId, legalDataId,
                    question.FileData, question.Extension, userProfileName);
            }

            await _repositoryManager.QuestionRepository.AddAsync(dbQuestion);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesktopUser,
                OperationType.Create, DebugLevel.ERROR,
                $"Создание нового тестового задания", ex, userName);
            throw;
        }
    }

    /// <summary>
    /// Updates an existing question after checking it is not in the root area and that the user may
    /// edit it.
    /// </summary>
    public async Task UpdateQuestionAsync(QuestionDto question, string userName)
    {
        try
        {
            if (question == null || string.IsNullOrEmpty(question.Name))
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            // Loads the tracked entity synchronously; its current FilialId, not the DTO's, decides
            // the rights checks.
            var dbQuestion = _repositoryManager.QuestionRepository.Get(question.Id);
            if (dbQuestion == null)
                throw new Exception("Запись не найдена");
            // The root-area check comes before any rights lookup, so even fully privileged users
            // cannot edit root questions here.
            if (dbQuestion.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Редактирование тестового задания корневой области данных запрещено");
            var rights =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                    dbQuestion.FilialId);
            // If the question's own data area denies editing, rights are checked again against the
            // data area of the section the question belongs to. Editing is refused only when both
            // checks fail.
            if (rights == null || !rights.Allowed)
            {
                rights =
                    await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                        await _repositoryManager.QuestionRepository.GetSectionFilialIdAsync(question.Id));
                if (rights == null || !rights.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // The file is validated only after the rights checks pass, with the same limits as in
            // AddQuestionAsync.
            if (question.FileData?.Length > 0)
            {
                if (question.FileData.Length > 5000000)
                    throw new Exception("Превышен максимальный размер файла 5Мб");
                if (string.IsNullOrEmpty(question.Extension))
                    throw new Exception("Не удалось определить расширение файла");
                if (question.Extension != ".pdf" && question.Extension != ".jpeg" &&
                    question.Extension != ".jpg" && question.Extension != ".png")
                    throw new Exception("Неверное расширение файла " + question.Extension);
            }

            // rights holds whichever check succeeded, so the recorded editor profile name comes
            // from that data area.
            dbQuestion.Update(question.Num, question.Name, question.QuestType, question.BookMark,
                question.ShowHint, question.Weight, question.FileData, question.Extension, rights.ProfileName);
            await _repositoryManager.QuestionRepository.UpdateAsync(dbQuestion);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesktopUser,
                OperationType.Update, DebugLevel.ERROR,
                $"Обновление тестового задания {question?.Id}", ex, userName);
            throw;
        }
    }

    /// <summary>
    /// Returns the number the next new question would get, scoped by the optional filters and the
    /// caller's data area.
    /// </summary>
    public async Task<SimpleResponseDto<int>> GetNextQuestionNumberAsync(Guid? filialId, Guid? sectionId,
        Guid? documentId, string userName)
    {
        try
        {
            var legalDataId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            return new SimpleResponseDto<int>(await _repositoryManager.QuestionRepository.GetNextNumberAsync(
                filialId, sectionId, documentId, legalDataId));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesktopUser,
                OperationType.Read, DebugLevel.ERROR,
                "Получение следующего номера тестового задания", ex);
            throw;
        }
    }

    /// <summary>
    /// Exports the question table as a file in the requested format and template.
    /// </summary>
    public async Task<FileDto> GetQuestionReportAsync(SearchTableDto search, Guid documentId, string userName,
        string format, string template)
    {
        try
        {
            var legalDataId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            // sectionId is passed as null, so the export is filtered by document and by the search
            // settings only.
            var predicate = GetQuestionSearchPredicate(search, null, documentId, legalDataId);
            var orderBy = GetQuestionOrderPredicate(search);
            // The same skip/take as the table is applied, so the export holds only the page
            // currently shown, not all matches. For example, page 2 with 50 rows exports records
            // 51 to 100.
            var rows = await _repositoryManager.QuestionRepository.GetQuestionsAsync(predicate, orderBy,
                (search.page - 1) * search.rows, search.rows);
            var documentName = await _repositoryManager.DocumentRepository.GetNameAsync(documentId);
            var bytes = _reportGenerator.BuildQuestionReport(
                ServiceMapper.Mapper.Map<IReadOnlyList<QuestionTableDto>>(rows), documentName, format, template);
            // The file name is fixed; only the format varies.
            return new FileDto("Тестовые задания", format, bytes);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesktopUser,
                OperationType.Read, DebugLevel.ERROR,
                "Экспорт справочника тестовых заданий", ex);
            throw;
        }
    }

    /// <summary>
    /// Copies a question, with the DTO's values, into the caller's writable data area, then copies
    /// the source question's answers onto the new one.
    /// </summary>
    public async Task CopyQuestionAsync(QuestionDto question, string userName)
    {
        try
        {
            if (question == null || string.IsNullOrEmpty(question.Name))
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            var legalDataIdForWrite =
                await _repositoryManager.UserRepository.GetFilialIdForWriteAsync(userName, question.FilialId);
            var (_, userProfileName, legalDataId) =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                    legalDataIdForWrite);

            // The repository makes the new question from the source id and the edited fields. Its
            // returned Id is needed below to attach the copied answers.
            var newQuestion = await _repositoryManager.QuestionRepository.CopyQuestionAsync(question.Id,
                question.Num, question.Name, question.QuestType, question.Weight,
                question.BookMark, question.ShowHint, userProfileName, legalDataId);
            // Answers are read from the source question id, so the copy receives the source's
            // answers as they are stored, not any edits from the form.
            var answers = await _repositoryManager.AnswerRepository.GetQuestionAnswersAsync(question.Id);
            // Mapping into new Answer instances gives entities separate from the loaded ones,
            // which can then be re-pointed and inserted.
            var newAnswers = ServiceMapper.Mapper.Map<List<Answer>>(answers);
            newAnswers.ForEach(m =>
            {
                m.Id = new Guid();
                // Moves each copied answer onto the new question so the source question keeps its
                // own answers.
                m.QuestionId = newQuestion.Id;
            });
            await _repositoryManager.AnswerRepository.AddAsync(newAnswers);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesktopUser,
                OperationType.Update, DebugLevel.ERROR,
                $"Копирование тестового задания {question?.Id}", ex, userName);
            throw;
        }
    }
}
