/*
 * Creates, updates and copies electronic-library documents, and exports document lists as reports,
 * working through the repository manager and report generator fields. The three editing methods
 * follow the same path. They validate the request and resolve the data area that owns the section
 * or document, rejecting the root area. They check the user's edit rights, then handle an optional
 * main file, which may be a zip archive carrying a data file and a questions CSV. They persist the
 * entities and only then import questions from the CSV, because the import needs the saved
 * document id. Every public method logs a failure to the system log and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AutoMapper;
using WE.Common.Asop;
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
    #region IDesignerService implementation

    /// <summary>
    /// Builds a new document from the request in the data area of the chosen section. It attaches
    /// the main file and department links to the entity, so they are saved in one AddAsync call.
    /// Any questions CSV found in an uploaded archive is imported afterwards.
    /// </summary>
    public async Task AddDocumentAsync(DocumentDto document, string path, string userName)
    {
        try
        {
            // Name and SectionId are required; SectionId.Value is dereferenced further down
            // without another check.
            if (document == null || string.IsNullOrEmpty(document.Name) || document.SectionId == null)
            {
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            }

            // A document from the external system may be linked to at most one library document,
            // so an id that is already in use is rejected.
            if (document.DebId != null && await _repositoryManager.DocumentRepository.ExistsDebLinkAsync(document.DebId.Value))
            {
                throw new Exception("Связь с выбранным документом ИУС «ДЭБ» уже существует");
            }

            // The data area comes from the target section. A section that resolves to no area, or
            // to the root area, cannot hold new documents.
            Guid? filialId = await _repositoryManager.SectionRepository.GetFilialIdAsync(document.SectionId.Value);
            if (filialId == null || filialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Создание нового документа в корневой области данных запрещено");
            }

            // Rights are checked against the section's data area, not against the user's own area.
            QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
            if (user == null || !user.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // A user editing another data area (FilialId differs) may still create documents
            // there, but cannot mark them Internal.
            if (user.FilialId != filialId && document.Internal)
            {
                throw new Exception("У вас недостаточно прав для установки признака «Доступен только внутри области данных»");
            }

            // The entity is built before the file is handled because its Id names the folder the
            // archive is extracted into, so the Id must already exist at construction.
            Document doc = new(document.Num,
                               document.Name,
                               document.SectionId,
                               document.DateOfPublication,
                               document.ValidByDate,
                               document.ApprovedBy,
                               document.Note,
                               document.Internal,
                               document.QuestionsPlan,
                               document.DebId,
                               document.DebName,
                               document.DebVersion,
                               user.ProfileName);

            // Stays empty unless an archive carries import data; File.Exists returns false for an
            // empty string, so the later import is skipped.
            string loadTiPath = "";
            if (document.MainFile != null && document.MainFile.Data != null && document.MainFile.Data.Length > 0)
            {
                int maxSize = await _repositoryManager.SystemSettingRepository.GetMaximumUploadFileSizeAsync();
                // The setting is in megabytes. For example, a setting of 10 allows up to 10 *
                // 1048576 = 10485760 bytes, and an upload of 10485761 bytes is rejected.
                if (document.MainFile.Data.Length > maxSize * 1048576)
                {
                    throw new Exception($"Превышен максимальный размер файла {maxSize}Мб");
                }
                if (string.IsNullOrEmpty(document.MainFile.Extension))
                {
                    throw new Exception("Не удалось определить расширение файла");
                }

                // An archive is extracted into a folder named after the new document id under
                // path. The code then looks in that folder for a single data file.
                if (document.MainFile.Extension == ".zip")
                {
                    AsopService.UnZipDocument(doc.Id.ToString(), document.MainFile.Data, path);
                    string[] importDataFile = Directory.GetFiles(Path.Combine(path, doc.Id.ToString()), "we_file_data.*");
                    // Two or more we_file_data files make the archive ambiguous, so it is
                    // rejected.
                    if (importDataFile.Length > 1)
                    {
                        throw new Exception("Некорректный формат файла импорта");
                    }

                    // With exactly one data file, a we_ti.csv must sit beside it. With none, the
                    // archive is stored unchanged as the main file.
                    if (importDataFile.Length == 1)
                    {
                        loadTiPath = Path.Combine(path, doc.Id.ToString(), "we_ti.csv");
                        if (!File.Exists(loadTiPath))
                        {
                            throw new Exception("Некорректный формат файла импорта");
                        }

                        // The stored file takes the data file's extension; for example,
                        // we_file_data.pdf gives ".pdf" instead of ".zip".
                        document.MainFile.Extension = Path.GetExtension(importDataFile[0]);
                        if (string.IsNullOrEmpty(document.MainFile.Extension))
                        {
                            throw new Exception("Не удалось определить расширение файла");
                        }

                        // The extracted data file replaces the uploaded archive bytes in the
                        // request, so the file entity below stores the unpacked content.
                        using var fs = File.OpenRead(importDataFile[0]);
                        document.MainFile.Data = new byte[fs.Length];
                        fs.Read(document.MainFile.Data, 0, document.MainFile.Data.Length);
                    }
                }

                // The main file is added to the document's Files collection and is persisted
                // together with the document.
                doc.Files.Add(new DocumentFile(document.MainFile.Num,
                                               document.MainFile.Name,
                                               doc.Id,
                                               document.MainFile.Data,
                                               document.MainFile.Extension,
                                               user.ProfileName));
            }

            // Each department id becomes a link row; a null or empty list simply leaves the
            // document without links.
            if (document.DepartmentIds != null && document.DepartmentIds.Count > 0)
            {
                foreach (Guid departmentId in document.DepartmentIds)
                {
                    doc.Departments.Add(new DepartmentDocument(doc.Id, departmentId, user.ProfileName));
                }
            }

            // The document is saved before the question import, since the imported questions are
            // tied to doc.Id.
            await _repositoryManager.DocumentRepository.AddAsync(doc);

            if (File.Exists(loadTiPath))
            {
                await ImportQuestionsAsync(loadTiPath, doc.Id, filialId, user.ProfileName);
            }
        }
        catch (Exception exception)
        {
            // The error is logged with the caller's name and then rethrown unchanged, so callers
            // still see the original exception.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.CommonData,
                                                                  OperationType.Create,
                                                                  DebugLevel.ERROR,
                                                                  "Создание документа электронной библиотеки",
                                                                  exception,
                                                                  userName);
            throw;
        }
    }

    /// <summary>
    /// Applies the request to an existing document and may move it to another section and data
    /// area. It replaces the primary file when a new one is sent and rebuilds the department links.
    /// Returns true only when this call sets QuestionsOnUpdating on a document that had none
    /// before.
    /// </summary>
    public async Task<bool> UpdateDocumentAsync(DocumentDto document, string path, string userName)
    {
        try
        {
            if (document == null || string.IsNullOrEmpty(document.Name) || document.SectionId == null)
            {
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            }

            // The stored record supplies the current DebId and QuestionsOnUpdating, which the
            // checks below compare against.
            Document dbDocument = await _repositoryManager.DocumentRepository.GetAsync(document.Id);
            if (dbDocument == null)
            {
                throw new Exception("Запись не найдена");
            }

            // The == and != operators share precedence and group left to right, so this reads (new
            // DebId == stored DebId) != true. The uniqueness check runs only when the link
            // changes: stored X and sent X skips it, while sent Y checks it.
            if (document.DebId != null
                && document.DebId == dbDocument.DebId != true
                && await _repositoryManager.DocumentRepository.ExistsDebLinkAsync(document.DebId.Value))
            {
                throw new Exception("Связь с выбранным документом ИУС «ДЭБ» уже существует");
            }

            // The current data area comes from the stored document, not from the requested
            // section, so editing rights are checked where the document lives now.
            Guid? filialId = await _repositoryManager.DocumentRepository.GetFilialIdAsync(document.Id);
            if (filialId == null || filialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Редактирование документа корневой области данных запрещено");
            }

            QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
            if (user == null || !user.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            if (user.FilialId != filialId && document.Internal)
            {
                throw new Exception("У вас недостаточно прав для редактирования признака «Доступен только внутри области данных»");
            }

            // The requested section may lie in another data area, which would move the document;
            // the root area is not allowed as a destination.
            Guid? targetFilialId = await _repositoryManager.SectionRepository.GetFilialIdAsync(document.SectionId.Value);
            if (targetFilialId == null || targetFilialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Перемещение документа в корневую область данных запрещено");
            }

            // Moving between areas needs edit rights in both the current and the target area,
            // including the Internal-flag rule in each.
            if (targetFilialId != filialId)
            {
                QmUserRights targetUser = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, targetFilialId);
                if (targetUser == null || !targetUser.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                if (targetUser.FilialId != targetFilialId && document.Internal)
                {
                    throw new Exception("У вас недостаточно прав для редактирования признака «Доступен только внутри области данных»");
                }
            }

            string loadTiPath = "";
            if (document.MainFile != null && document.MainFile.Data != null && document.MainFile.Data.Length > 0)
            {
                int maxSize = await _repositoryManager.SystemSettingRepository.GetMaximumUploadFileSizeAsync();

                if (document.MainFile.Data.Length > maxSize * 1048576)
                {
                    throw new Exception($"Превышен максимальный размер файла {maxSize}Мб");
                }

                if (string.IsNullOrEmpty(document.MainFile.Extension))
                {
                    throw new Exception("Не удалось определить расширение файла");
                }

                // The extraction folder is named after the existing document id; the rest of the
                // archive handling matches AddDocumentAsync.
                if (document.MainFile.Extension == ".zip")
                {
                    AsopService.UnZipDocument(document.Id.ToString(), document.MainFile.Data, path);
                    string[] importDataFile = Directory.GetFiles(Path.Combine(path, document.Id.ToString()), "we_file_data.*");
                    if (importDataFile.Length > 1)
                    {
                        throw new Exception("Некорректный формат файла импорта");
                    }

                    if (importDataFile.Length == 1)
                    {
                        loadTiPath = Path.Combine(path, document.Id.ToString(), "we_ti.csv");
                        if (!File.Exists(loadTiPath))
                        {
                            throw new Exception("Некорректный формат файла импорта");
                        }

                        document.MainFile.Extension = Path.GetExtension(importDataFile[0]);
                        if (string.IsNullOrEmpty(document.MainFile.Extension))
                        {
                            throw new Exception("Не удалось определить расширение файла");
                        }

                        using var fs = File.OpenRead(importDataFile[0]);
                        document.MainFile.Data = new byte[fs.Length];
                        fs.Read(document.MainFile.Data, 0, document.MainFile.Data.Length);
                    }
                }

                // The old primary file is deleted before the new one is added, so the document
                // keeps a single primary file.
                await _repositoryManager.DocumentFileRepository.DeletePrimaryDocumentFileAsync(document.Id);
                await _repositoryManager.DocumentFileRepository.AddAsync(new DocumentFile(document.MainFile.Num,
                                                                                          document.MainFile.Name,
                                                                                          document.Id,
                                                                                          document.MainFile.Data,
                                                                                          document.MainFile.Extension,
                                                                                          user.ProfileName));                
            }
            
            // Links are always cleared first, so a request with a null or empty DepartmentIds
            // removes every department link from the document.
            await _repositoryManager.DepartmentDocumentRepository.DeleteByDocumentIdAsync(document.Id);
            if (document.DepartmentIds != null && document.DepartmentIds.Count > 0)
            {
                List<DepartmentDocument> departmentDocuments = new();
                foreach (Guid departmentId in document.DepartmentIds)
                {
                    departmentDocuments.Add(new(document.Id, departmentId, user.ProfileName));
                }

                await _repositoryManager.DepartmentDocumentRepository.AddAsync(departmentDocuments);
            }

            // Worked out before Update overwrites the stored value. Stored null and sent a value
            // gives true; stored a value and sent a value gives false.
            bool submitQuestionForReview = dbDocument.QuestionsOnUpdating == null && document.QuestionsOnUpdating != null;

            // Scalar fields and QuestionsOnUpdating are applied to the tracked entity; files and
            // departments were already written through their own repositories above.
            dbDocument.Update(document.Num,
                              document.Name,
                              document.SectionId,
                              document.DateOfPublication,
                              document.ValidByDate,
                              document.ApprovedBy,
                              document.Note,
                              document.Internal,
                              document.QuestionsPlan,
                              document.QuestionsOnUpdating,
                              document.DebId,
                              document.DebName,
                              document.DebVersion,
                              user.ProfileName);

            await _repositoryManager.DocumentRepository.UpdateAsync(dbDocument);

            // The CSV path is set only when an archive held import data; questions go into the
            // current data area (filialId), not the target one.
            if (File.Exists(loadTiPath))
            {
                await ImportQuestionsAsync(loadTiPath, document.Id, filialId, user.ProfileName);
            }

            return submitQuestionForReview;
        }
        catch (Exception exception)
        {
            // The null-conditional access keeps the logging itself from failing when the request
            // was null.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.CommonData,
                                                                  OperationType.Update,
                                                                  DebugLevel.ERROR,
                                                                  $"Обновление документа электронной библиотеки {document?.Id}",
                                                                  exception,
                                                                  userName);
            throw;
        }
    }

    /// <summary>
    /// Creates a new document from a source document (document.Id) and the request's fields,
    /// possibly in another data area. It copies the source's files, department links, questions and
    /// answers. Values sent in the request take precedence, and a questions CSV from an uploaded
    /// archive is imported afterwards.
    /// </summary>
    public async Task CopyDocumentAsync(DocumentDto document, string path, string userName)
    {
        try
        {
            if (document == null || string.IsNullOrEmpty(document.Name) || document.SectionId == null)
            {
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            }

            // The source document's data area is checked first; copying from the root area is not
            // allowed.
            Guid? filialId = await _repositoryManager.DocumentRepository.GetFilialIdAsync(document.Id);
            if (filialId == null || filialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Создание копии документа корневой области данных запрещено");
            }

            QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
            if (user == null || !user.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            if (user.FilialId != filialId && document.Internal)
            {
                throw new Exception("У вас недостаточно прав для установки признака «Доступен только внутри области данных»");
            }

            Guid? targetFilialId = await _repositoryManager.SectionRepository.GetFilialIdAsync(document.SectionId.Value);
            if (targetFilialId == null || targetFilialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Создание копии документа в корневой области данных запрещено");
            }

            if (targetFilialId != filialId)
            {
                QmUserRights targetUser = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, targetFilialId);
                if (targetUser == null || !targetUser.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                if (targetUser.FilialId != targetFilialId && document.Internal)
                {
                    throw new Exception("У вас недостаточно прав для установки признака «Доступен только внутри области данных»");
                }
            }

            // Loads the source with its related data (departments, questions with answers), which
            // the copy loops below read.
            Document dbDocument = _repositoryManager.DocumentRepository.GetDocumentFullDataSet(document.Id);
            if (dbDocument == null)
            {
                throw new Exception("Запись не найдена");
            }

            // Same changed-link test as in UpdateDocumentAsync: sending the source's own DebId
            // skips the uniqueness check, even though the copy then carries that same DebId.
            if (document.DebId != null
                && document.DebId == dbDocument.DebId != true
                && await _repositoryManager.DocumentRepository.ExistsDebLinkAsync(document.DebId.Value))
            {
                throw new Exception("Связь с выбранным документом ИУС «ДЭБ» уже существует");
            }

            // A new entity with its own Id; the request's fields, not the source's, fill it.
            Document doc = new(document.Num,
                               document.Name,
                               document.SectionId,
                               document.DateOfPublication,
                               document.ValidByDate,
                               document.ApprovedBy,
                               document.Note,
                               document.Internal,
                               document.QuestionsPlan,
                               document.DebId,
                               document.DebName,
                               document.DebVersion,
                               user.ProfileName);

            string loadTiPath = "";
            if (document.MainFile != null && document.MainFile.Data != null && document.MainFile.Data.Length > 0)
            {
                int maxSize = await _repositoryManager.SystemSettingRepository.GetMaximumUploadFileSizeAsync();
                if (document.MainFile.Data.Length > maxSize * 1048576)
                {
                    throw new Exception($"Превышен максимальный размер файла {maxSize}Мб");
                }

                if (string.IsNullOrEmpty(document.MainFile.Extension))
                {
                    throw new Exception("Не удалось определить расширение файла");
                }

                if (document.MainFile.Extension == ".zip")
                {
                    // The extraction folder is named after the copy's new Id, so extracting does
                    // not touch any folder of the source document.
                    AsopService.UnZipDocument(doc.Id.ToString(), document.MainFile.Data, path);
                    string[] importDataFile = Directory.GetFiles(Path.Combine(path, doc.Id.ToString()), "we_file_data.*");
                    if (importDataFile.Length > 1)
                    {
                        throw new Exception("Некорректный формат файла импорта");
                    }

                    if (importDataFile.Length == 1)
                    {
                        loadTiPath = Path.Combine(path, doc.Id.ToString(), "we_ti.csv");
                        if (!File.Exists(loadTiPath))
                        {
                            throw new Exception("Некорректный формат файла импорта");
                        }

                        document.MainFile.Extension = Path.GetExtension(importDataFile[0]);
                        if (string.IsNullOrEmpty(document.MainFile.Extension))
                        {
                            throw new Exception("Не удалось определить расширение файла");
                        }

                        using var fs = File.OpenRead(importDataFile[0]);
                        document.MainFile.Data = new byte[fs.Length];
                        fs.Read(document.MainFile.Data, 0, document.MainFile.Data.Length);
                    }
                }

                doc.Files.Add(new DocumentFile(document.MainFile.Num,
                                               document.MainFile.Name,
                                               doc.Id,
                                               document.MainFile.Data,
                                               document.MainFile.Extension,
                                               user.ProfileName));
            }

            // Set to 1 when the request already supplied a main file for the copy, and left null
            // otherwise; the repository receives the flag to decide which of the source's files to
            // return.
            int? notPrimaryFlag = null;
            if (doc.Files.Count != 0)
            {
                notPrimaryFlag = 1;
            }

            // Each returned source file is duplicated with its data re-pointed to the new document
            // id and attributed to the current user.
            foreach (DocumentFile file in _repositoryManager.DocumentFileRepository.GetFilesByDocumentId(document.Id, notPrimaryFlag))
            {
                doc.Files.Add(new DocumentFile(file.Num,
                                               file.Name,
                                               doc.Id,
                                               file.FileData,
                                               file.FileExtension,
                                               user.ProfileName));
            }

            // Department ids in the request replace the source's links. If the request has none,
            // the source's links are copied instead.
            if (document.DepartmentIds != null && document.DepartmentIds.Count > 0)
            {
                foreach (Guid departmentId in document.DepartmentIds)
                {
                    doc.Departments.Add(new DepartmentDocument(doc.Id, departmentId, user.ProfileName));
                }
            }
            else
            {
                foreach (DepartmentDocument department in dbDocument.Departments)
                {
                    doc.Departments.Add(new DepartmentDocument(doc.Id, department.DepartmentId, user.ProfileName));
                }
            }

            // Questions are copied into the target data area (targetFilialId) rather than the
            // source's, together with their stored file data.
            foreach (Question question in dbDocument.Questions)
            {
                Question questionCopy = new(question.Num,
                                            question.Name,
                                            question.QuestType,
                                            question.BookMark,
                                            question.ShowHint,
                                            question.Weight,
                                            doc.Id,
                                            targetFilialId,
                                            question.FileData,
                                            question.FileExtension,
                                            user.ProfileName);
                foreach (Answer answer in question.Answers)
                {
                    // Answers reference questionCopy.Id, so the question copy must have its Id
                    // from the constructor before it is saved.
                    questionCopy.Answers.Add(new Answer(answer.Num,
                                                        answer.Name,
                                                        answer.Conformity,
                                                        answer.Correct,
                                                        answer.Numeric,
                                                        answer.Prec,
                                                        questionCopy.Id,
                                                        user.ProfileName));
                }

                doc.Questions.Add(questionCopy);
            }

            // One AddAsync persists the copy with its files, departments, questions and answers.
            await _repositoryManager.DocumentRepository.AddAsync(doc);

            if (File.Exists(loadTiPath))
            {
                // Questions imported from the CSV go into the target data area, matching the
                // copied questions.
                await ImportQuestionsAsync(loadTiPath, doc.Id, targetFilialId, user.ProfileName);
            }
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.CommonData,
                                                                  OperationType.Copy,
                                                                  DebugLevel.ERROR,
                                                                  "Создание копии документа электронной библиотеки",
                                                                  exception,
                                                                  userName);
            throw;
        }
    }

    /// <summary>
    /// Asks the repository for the next free document number within the given data area and
    /// section, wrapped in a response object; failures are logged without a user name.
    /// </summary>
    public async Task<SimpleResponseDto<int>> GetNextDocumentNumberAsync(Guid? filialId, Guid? sectionid)
    {
        try
        {
            int num = await _repositoryManager.DocumentRepository.GetNextNumberAsync(filialId, sectionid);
            return new(num);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.CommonData,
                                                                  OperationType.Read,
                                                                  DebugLevel.ERROR,
                                                                  "Получение следующего номера документа электронной библиотеки",
                                                                  exception);
            throw;
        }
    }

    /// <summary>
    /// Exports one page of the document table as a file in the requested format and template. The
    /// search filter is restricted to the caller's data area.
    /// </summary>
    public async Task<FileDto> GetDocumentReportAsync(SearchTableDto search,
                                                      Guid? sectionId,
                                                      string userName,
                                                      string format,
                                                      string template)
    {
        try
        {
            // The user's own data area is passed into the search predicate together with the
            // section and search settings.
            Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            var predicate = GetDocumentSearchPredicate(search, sectionId, filialId);
            var orderPredicate = GetDocumentOrderPredicate(search);

            // Only the requested page is exported. For example, page 3 with 20 rows skips (3 - 1)
            // * 20 = 40 records and takes 20.
            var documents = await _repositoryManager.DocumentRepository.GetDocumentsAsync(predicate,
                                                                                          orderPredicate,
                                                                                          (search.page - 1) * search.rows,
                                                                                          search.rows);
            // Repository rows are mapped to table DTOs before the report generator turns them into
            // bytes.
            byte[] data = _reportGenerator.BuildDocumentReport(ServiceMapper.Mapper.Map<IReadOnlyList<DocumentTableDto>>(documents), format, template);
            return new("Документы библиотеки", format, data);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.CommonData,
                                                                  OperationType.Read,
                                                                  DebugLevel.ERROR,
                                                                  $"Экспорт справочника документов электронной библиотеки",
                                                                  exception);
            throw;
        }
    }

    /// <summary>
    /// Exports every document matching the search whose questions are currently under review,
    /// without paging.
    /// </summary>
    public async Task<FileDto> GetDocumentWithQuestionOnUpdateReportAsync(SearchTableDto search,
                                                                          Guid? sectionId,
                                                                          string userName,
                                                                          string format,
                                                                          string template)
    {
        try
        {
            await _repositoryManager.SystemSettingRepository.GetDeadlineForUpdatingQuestionAsync();

            Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            // The usual search predicate is narrowed to documents with a non-null
            // QuestionsOnUpdating, the same field whose null-to-set change UpdateDocumentAsync
            // reports.
            var predicate = GetDocumentSearchPredicate(search, sectionId, filialId).And(m => m.QuestionsOnUpdating != null);

            IReadOnlyList<QmDocumentWithQuestionOnUpdateReport> documents =
                await _repositoryManager.DocumentRepository.GetDocumentWithQuestionOnUpdateReportDataAsync(predicate);
            
            // Report rows are mapped to DTOs, and the generator builds the file in the given
            // format and template.
            byte[] data = _reportGenerator.BuildDocumentWithQuestionOnUpdateReport(ServiceMapper.Mapper.Map<IReadOnlyList<DocumentWithQuestionOnUpdateDto>>(documents), format, template);
            return new("Документы библиотеки c тз на проверке", format, data);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.CommonData,
                                                                  OperationType.Read,
                                                                  DebugLevel.ERROR,
                                                                  $"Экспорт документов c тестовыми заданиями, находящимися на проверке",
                                                                  exception);
            throw;
        }
    }

    #endregion

    #region Business logic implementation

    /// <summary>
    /// Records that a document was changed by the given profile by calling its single-argument
    /// Update and saving it. A missing id is ignored without an error.
    /// </summary>
    private async Task UpdateDocumentChangedInfo(Guid id, string profileName)
    {
        try
        {
            Document document = await _repositoryManager.DocumentRepository.GetAsync(id);
            // No update is made when the id is not found, so callers cannot tell a missing
            // document from a successful update.
            if (document != null)
            {
                document.Update(profileName);
                await _repositoryManager.DocumentRepository.UpdateAsync(document);
            }
        }
        catch
        {
            throw;
        }
    }

    #endregion
}
