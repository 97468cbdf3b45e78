/*
 * Handles the files attached to test questions and the bulk import and export of a document's
 * questions, as part of the designer service. Every public method wraps its work in a try block,
 * writes an error entry to the system log on failure and rethrows, so callers always see the
 * original exception. Import goes from the public stream overload, which checks the document's
 * data area and the user's rights, to a private overload that parses the template and merges its
 * rows into the document's existing questions and answers. The two cache methods write stored file
 * bytes to a given folder, named by id plus extension. The answer search predicate builds a filter
 * expression for an answers table from a search parameter and text.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Common.Extensions;
 
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Core.QueryModels.Base;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;
 
namespace WE.Services;
 
sealed partial class DesignerService : IDesignerService
{
    //{{ Тестовые задания
    public async Task<QuestionDto?> DeleteQuestionFilesAsync(Guid[] ids, string currentUserLogin)
    {
        try
        {
            // Exactly one key is accepted: an empty array and an array of two or more keys both
            // fail before any database access.
            if (ids.Length == 0)
                throw new ArgumentException("Полученный список ключей пуст");
            if (ids.Length > 1)
                throw new ArgumentException("Операция множественного удаления недоступна для удаления файлов тестовых заданий");
 
            var dbQuestion = _repositoryManager.QuestionRepository.Get(ids[0]);
            if (dbQuestion == null)
                throw new Exception("Запись не найдена");
            // Questions in the root data area cannot lose their file, whoever the user is.
            if (dbQuestion.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Редактирование тестового задания корневой области данных запрещено");
 
            // Rights are checked first against the question's own data area; only if that fails
            // are they checked again against the data area of the question's section, and the
            // rights that pass supply the profile name recorded as the editor.
            var userCurrentRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, dbQuestion.FilialId);
            if (userCurrentRights == null || !userCurrentRights.Allowed)
            {
                userCurrentRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, await _repositoryManager.QuestionRepository.GetSectionFilialIdAsync(ids[0]));
                if (userCurrentRights == null || !userCurrentRights.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }
 
            // The change is made on the loaded entity and saved, and the returned DTO is mapped
            // from that same updated entity.
            dbQuestion.DeleteFile(userCurrentRights.ProfileName);
            await _repositoryManager.QuestionRepository.UpdateAsync(dbQuestion);
            return ServiceMapper.Mapper.Map<QuestionDto>(dbQuestion);
        }
        catch (Exception e)
        {
            // The failure is logged under the current login and then rethrown unchanged, so the
            // caller still gets the exception.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WorkPlace, OperationType.Delete, DebugLevel.ERROR, "Удаление файлов тестовых заданий", e, currentUserLogin);
            throw;
        }
    }
 
    /// <summary>
    /// Returns the stored file of one question under a fixed display name, keeping the stored
    /// extension and bytes.
    /// </summary>
    public FileDto GetQuestionFile(Guid id)
    {
        try
        {
            var fileQuestion = _repositoryManager.QuestionRepository.GetQuestionFileData(id);
            if (fileQuestion == null)
                throw new Exception("Запись не найдена");
 
            return new(fileQuestion.Id,"Файл тестового задания",fileQuestion.Extension, fileQuestion.Data!);
        }
        catch (Exception e)
        {
            // The log write is started but not awaited, since this method is synchronous, so the
            // exception is rethrown without waiting for the log entry.
            _ = _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WorkPlace, OperationType.Read, DebugLevel.ERROR, "Получение файла тестового задания", e);
            throw;
        }
    }
 
    public async Task<FileDto> GetQuestionSpecializedReportAsync(SearchTableDto search, Guid documentId, Guid? publisherId, string userName)
    {
        try
        {
            // Export is refused for documents in the root data area, the same rule the import
            // applies.
            var documentFilialId = await _repositoryManager.DocumentRepository.GetFilialIdAsync(documentId);
            if (documentFilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Экспорт в специализированный формат для редактирования и последующего импорта тестовых заданий в систему недоступен для документов корневой области данных");
            var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            // The filter combines the table search, the document and the user's data area; when a
            // publisher is given it is narrowed further to questions whose data area equals that
            // publisher id, and questions with no data area then drop out.
            var predicate = GetQuestionSearchPredicate(search, null, documentId, userFilialId);
            var orderPredicate = GetQuestionOrderPredicate(search);
            if (publisherId.HasValue)
                predicate = PredicateBuilder.And<Question>(predicate, m => m.FilialId.HasValue && m.FilialId.Value == publisherId.Value);
            var reportData = await _repositoryManager.QuestionRepository.GetQuestionsReportDataAsync(predicate, orderPredicate);
            // The generated bytes are returned as a ".csv" file, which is the format the import
            // template parser reads back.
            var excelReport = _reportGenerator.BuildQuestionSpecializedReport(reportData);
            return new FileDto("Список тестовых заданий для редактирования", ".csv", excelReport);
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WorkPlace, OperationType.Read, DebugLevel.ERROR, $"Экспорт тестовых заданий для редактирования", e);
            throw;
        }
    }
    
    public async Task ImportQuestionsAsync(MemoryStream ms, Guid documentId, string userName)
    {
        try
        {
            // The public import first rejects root-area documents, then requires edit rights on
            // the document's data area.
            var documentFilialId = await _repositoryManager.DocumentRepository.GetFilialIdAsync(documentId);
            if (documentFilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Импорт тестовых заданий в систему недоступен для документов корневой области данных");

            var userCurrentRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, documentFilialId);
            if (userCurrentRights == null || !userCurrentRights.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            // No image folder is passed, so questions imported this way keep no file from the
            // import; the user's data area and profile name from the rights check go on to number
            // and stamp the new rows.
            await ImportQuestionsAsync(ms, documentId, null, userCurrentRights.FilialId, userCurrentRights.ProfileName);
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WorkPlace, OperationType.Create, DebugLevel.ERROR, "Импорт справочника тестовых заданий", e);
            throw;
        }
    }

    /// <summary>
    /// Import from a file on disk: the whole file is copied into memory and the image folder is
    /// taken to be "_images" next to the import file.
    /// </summary>
    private async Task ImportQuestionsAsync(string pathToImportFile, Guid documentId, Guid? userFilialId, string profileName)
    {
        try
        {
            if (!File.Exists(pathToImportFile))
                throw new Exception("Файл для импорта не найден");

            var documentFilialId = await _repositoryManager.DocumentRepository.GetFilialIdAsync(documentId);
            if (documentFilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Импорт тестовых заданий в систему недоступен для документов корневой области данных");

            await using var fsInput = File.OpenRead(pathToImportFile);
            await using var ms = new MemoryStream();
            fsInput.CopyTo(ms);

            await ImportQuestionsAsync(ms, documentId, Path.Combine(Path.GetDirectoryName(pathToImportFile)!, "_images"), userFilialId, profileName);
        }
        catch
        {
            // Rethrows unchanged without logging.
            throw;
        }
    }

    private async Task ImportQuestionsAsync(MemoryStream ms, Guid documentId, string? pathToImgFolder, Guid? userFilialId, string profileName)
    {
        try
        {
            // The parsed rows drive the merge; an import with no rows fails before anything is
            // read or written.
            var questionsImport = _reportGenerator.ParseQuestionImportTemplate(ms);
            if (questionsImport.Count == 0)
                throw new Exception("Файл импорта не содержит данных");

            // All questions and answers of the document are loaded once, and every change below is
            // made on these lists or on new lists, then saved together at the end.
            var dbQuestions = _repositoryManager.QuestionRepository.GetQuestionsByDocumentId(documentId);
            var dbAnswers = await _repositoryManager.AnswerRepository.GetAnswersByDocumentIdAsync(documentId);
            // The next free question number is fetched once and increased locally, so if it
            // returns 12, three new questions in the file get 12, 13 and 14.
            var questionNumber = await _repositoryManager.QuestionRepository.GetNextNumberAsync(null, null, documentId, userFilialId);
            var addQuestions = new List<Question>();
            var addAnswers = new List<Answer>();

            // With no folder, or a folder that does not exist, the list stays empty and the image
            // lookup below is skipped for every row.
            var imgFiles = Array.Empty<string>();
            if (!string.IsNullOrEmpty(pathToImgFolder) && Directory.Exists(pathToImgFolder))
                imgFiles = Directory.GetFiles(pathToImgFolder);
            var questionDeleteIds = new List<Guid>();
            var answerDeleteIds = new List<Guid>();
            foreach (var qst in questionsImport)
            {
                if(qst.MarkForDeletion)
                {
                    // A row marked for deletion only counts if its id belongs to this document;
                    // unknown ids are ignored, and such a row is never added or updated.
                    if (dbQuestions.Any(x => x.Id == qst.Id))
                        questionDeleteIds.Add(qst.Id);
                }
                else
                {
                    byte[]? fileBytes = null;
                    string? fileExtension = null;
                    if (imgFiles.Length > 0)
                    {
                        // The first file whose full path contains the question id in its default
                        // hyphenated form is used; when none matches, the result is null and
                        // File.Exists returns false, so the question gets no file bytes.
                        var imgFile = imgFiles.Where(x => x.Contains(qst.Id.ToString())).FirstOrDefault();
                        if (File.Exists(imgFile))
                        {
                            fileExtension = Path.GetExtension(imgFile);
                            if (string.IsNullOrEmpty(fileExtension))
                                throw new Exception("Не удалось определить расширение информационного файла тестового задания");

                            // Only these four extensions are accepted, and the comparison is
                            // case-sensitive, so a file ending in ".PNG" fails the whole import.
                            if(fileExtension!= ".pdf" && fileExtension!= ".jpeg" && fileExtension!= ".jpg" && fileExtension!= ".png")
                                throw new Exception("Неверное расширение информационного файла тестового задания "+ fileExtension);

                            using var fsImport = File.OpenRead(imgFile);
                            fileBytes = new byte[fsImport.Length];
                            fsImport.Read(fileBytes, 0, fileBytes.Length);
                        }
                    }
                    // A row whose id is not among the document's questions becomes a new question;
                    // otherwise the existing question is updated in place.
                    var dbQst = dbQuestions.Where(x => x.Id == qst.Id).FirstOrDefault();
                    if (dbQst == null)
                    {
                        var question = new Question(questionNumber++, qst.Name, qst.QuestType, qst.BookMark, qst.ShowHint, qst.Weight, documentId, userFilialId, fileBytes, fileExtension, profileName);
                        // Answers of a new question are numbered from 1 in the order they appear
                        // in the import row.
                        var ansNum = 1;
                        foreach (var ans in qst.Answers)
                            question.Answers.Add(new (ansNum++,ans.Name, ans.Conformity, ans.Correct, ans.Numeric, ans.Prec, question.Id, profileName));
                        addQuestions.Add(question);
                    }
                    else
                    {
                        // Number, question type and hint flag are kept from the database; name,
                        // bookmark and the file values found above come from the import.
                        dbQst.Update(dbQst.Num, qst.Name, dbQst.QuestType, qst.BookMark, dbQst.ShowHint, fileBytes, fileExtension, profileName);
                        var answers = dbAnswers.Where(x => x.QuestionId == dbQst.Id).ToList();
                        // New answers continue after the highest existing number: with answers
                        // numbered 1 to 4 the next is 5, and with no answers the nullable maximum
                        // is null, so numbering starts at 0 + 1 = 1.
                        var ansNum = answers.Max(x => x.Num).GetValueOrDefault() + 1;
                        foreach (var ans in qst.Answers)
                        {
                            // An imported answer updates a stored answer only when both its id and
                            // its question match; any other answer in the row is added as new with
                            // the next number.
                            var dbAns = dbAnswers.Where(x => x.Id == ans.Id && x.QuestionId == dbQst.Id).FirstOrDefault();
                            if (dbAns == null)
                                addAnswers.Add(new Answer(ansNum++, ans.Name, ans.Conformity, ans.Correct, ans.Numeric, ans.Prec, dbQst.Id, profileName));
                            else
                                dbAns.Update(dbAns.Num, ans.Name, ans.Conformity, ans.Correct, ans.Numeric, ans.Prec, profileName);
                        }
                        // Stored answers of this question that the import row no longer lists are
                        // queued for deletion.
                        foreach (var ans in answers)
                        {
                            var rAns = qst.Answers.Where(x => x.Id == ans.Id).FirstOrDefault();
                            if (rAns == null)
                                answerDeleteIds.Add(ans.Id);
                        }
                    }
                }
            }

            // Updates are saved first, then new questions and answers are inserted, and the queued
            // question and answer deletions run last.
            await _repositoryManager.QuestionRepository.UpdateAsync(dbQuestions);
            await _repositoryManager.AnswerRepository.UpdateAsync(dbAnswers);
            await _repositoryManager.QuestionRepository.AddAsync(addQuestions);
            await _repositoryManager.AnswerRepository.AddAsync(addAnswers);

            await _repositoryManager.QuestionRepository.DeleteAsync(questionDeleteIds);
            await _repositoryManager.AnswerRepository.DeleteAsync(answerDeleteIds);
        }
        catch
        {
            throw;
        }
    }

    public async Task<FileDto> GetQuestionImportTemplateAsync(Guid? rowid)
    {
        try
        {
            // Without a document id the template is built with an empty document name.
            var documentName = "";
            if (rowid.HasValue)
                documentName = await _repositoryManager.DocumentRepository.GetNameAsync(rowid.Value);
            var excelReport = _reportGenerator.BuildQuestionImportTemplate(rowid, documentName);
            return new FileDto("Шаблон импорта тестовых заданий", ".csv", excelReport);
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WorkPlace, OperationType.Read, DebugLevel.ERROR, $"Формирование шаблона импорта тестовых заданий", e);
            throw;
        }
    }
    public async Task<EntityResponseDto<string>> CacheQuestImageFileBeforeOpenAsync(Guid questionId, string path, string userName)
    {
        try
        {
            var fileQuestion = _repositoryManager.QuestionRepository.GetQuestionFileData(questionId);
            if (fileQuestion == null)
                throw new Exception("Запись не найдена");
            if (fileQuestion.Data == null || fileQuestion.Data.Length == 0)
                throw new Exception("Файл поврежден или имеет неизвестный формат");

            // The cached file is named by the question id plus its stored extension, and
            // FileMode.Create overwrites an earlier copy with the same name.
            var fileName = $"{questionId}{fileQuestion.Extension}";
            using (FileStream fstream = new(Path.Combine(path, fileName), FileMode.Create))
            {
                fstream.Write(fileQuestion.Data, 0, fileQuestion.Data.Length);
                fstream.Close();
            }

            return new EntityResponseDto<string>(fileName);
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WorkPlace, OperationType.Read, DebugLevel.ERROR, "Кэширование файла тестового задания", e, userName);
            throw;
        }
    }
    public async Task<EntityResponseDto<FileDto>> CacheDocumentBeforeOpenAsync(Guid? documentFileId, Guid documentId, string path, string userName)
    {
        try
        {
            // When no file id is given, the document's primary file is used; if the document has
            // none, the lookup is skipped and the method fails with "record not found".
            var fileId = documentFileId ?? (await _repositoryManager.DocumentFileRepository.GetPrimaryDocumentFileAsync(documentId))?.Id;
            var fileDocument = fileId.HasValue ? _repositoryManager.DocumentFileRepository.GetDocumentFileData(fileId.Value) : null;
            if (fileDocument == null)
                throw new Exception("Запись не найдена");
            if (fileDocument.Data == null || fileDocument.Data.Length == 0)
                throw new Exception("Файл поврежден или имеет неизвестный формат");

            var fileName = $"{fileDocument.Id}{fileDocument.Extension}";
            // WriteAllBytesAsync replaces any existing file of the same name; the response returns
            // both the cache file name and the bytes.
            await File.WriteAllBytesAsync(Path.Combine(path, fileName), fileDocument.Data);
            return new EntityResponseDto<FileDto>(new FileDto(fileDocument.Id, fileName, fileDocument.Extension, fileDocument.Data));
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WorkPlace, OperationType.Read, DebugLevel.ERROR, "Кэширование файла документа", e, userName);
            throw;
        }
    }

    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetDocumentBookmarksHaveQuestionsAsync(Guid documentId, string userName)
    {
        try
        {
            // Returns the bookmarks of the document that have questions linked to them, wrapped in
            // a response object.
            return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.QuestionRepository.GetDocumentBookmarksHaveQuestionsAsync(documentId));
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WorkPlace, OperationType.Read, DebugLevel.ERROR, "Получение списка закладок, к которым привязаны тестовые задания", e, userName);
            throw;
        }
    }
    #region Ответы
    /// <summary>
    /// Builds the filter for one question's answers; the search text narrows it according to the
    /// chosen column, and an empty text leaves only the question filter.
    /// </summary>
    private Expression<Func<Answer, bool>> GetAnswerSearchPredicate(SearchTableDto search, Guid questionId)
    {
        try
        {
            // Starting from an always-true expression lets each condition be added with And
            // without a special case for the first one.
            Expression<Func<Answer, bool>> predicate = PredicateBuilder.True<Answer>();
            predicate = predicate.And(m => m.QuestionId == questionId);
            if (!string.IsNullOrEmpty(search.search_data))
            {
                // The caller's search object is changed here: its text is stored lower-cased and
                // trimmed, and the comparisons below use that stored value.
                search.search_data = search.search_data.ToLower().Trim();
                switch (search.search_param)
                {
                    case 0:
                        // Because && binds tighter than ||, this matches either the number text or
                        // the lower-cased name; for "12" it matches answers numbered 12 or 120 and
                        // names containing "12".
                        predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString()!.Contains(search.search_data) || !string.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(search.search_data));
                        break;
                    case 1:
                        // Text that does not parse as an integer adds no condition, so every
                        // answer of the question matches.
                        if (int.TryParse(search.search_data, out var num))
                            predicate = predicate.And(m => m.Num.HasValue && m.Num == num);
                        break;
                    case 2:
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(search.search_data));
                        break;
                    case 3:
                        // Searches by the name recorded as the last user to change the answer.
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                        break;
                    // Any other parameter value adds no condition beyond the question filter.
                    default:
                        break;
                }
            }
            return predicate;
        }
        catch
        {
            throw;
        }
    }
    #endregion
    //}}
}
