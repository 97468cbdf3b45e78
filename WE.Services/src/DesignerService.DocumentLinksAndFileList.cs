/*
 * Handles bulk changes to library documents and reads of their attached files, all through the
 * shared repository manager. Each write method follows the same order: reject empty input, resolve
 * a single data area, refuse a null or root area, check that the user may edit that area, then
 * load, change and save records. Including documents in courses groups the documents by section,
 * reuses or creates one module per section in each course, and links each document and its
 * questions to that module. Every method writes a failure to the system log and then rethrows it.
 */
using AutoMapper;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Core.QueryModels.Base;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;
using document = WE.Domain.Core.Entities.Document;
using guid = System.Guid;
using module = WE.Domain.Core.Entities.Module;

namespace WE.Services;

/// <inheritdoc cref="IDesignerService" />
internal sealed partial class DesignerService : IDesignerService
{
    /// <inheritdoc cref="IDesignerService.IncludeDocsInProgramsAsync" />
    public async Task IncludeDocsInProgramsAsync(guid[] documentIds,
        guid[] programIds,
        string userName)
    {
        // The try covers validation too, so rejected input is logged like any other failure before
        // it reaches the caller.
        try
        {
            // Both key lists must be non-empty.
            if (documentIds.Length is 0 || programIds.Length is 0) throw new ArgumentException("Полученный список ключей пуст");

            var docsInfo = await _repositoryManager.DocumentRepository.GetDocumentsAsync(documentIds);
            // Courses come back with their modules and each module's documents, which are used
            // both for the area check and for matching sections to modules.
            var progsInfo = await _repositoryManager.CourseRepository.GetCoursesDocumentsAsync(programIds);
            // All courses must belong to one area, so exactly one FilialId group must exist. If no
            // course is found there are zero groups and this throws too, which guarantees that
            // progsInfo[0] below exists.
            if (progsInfo.GroupBy(m => m.FilialId).Count() is not 1)
                throw new Exception(
                    "Операция множественного включения документов доступна для учебных курсов, относящихся к одной области данных");

            guid? filialId = progsInfo[0].FilialId;
            if (filialId is null || filialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Включение документов в учебные курсы корневой области данных запрещено");

            // Rights are checked for the single area found above; a missing user or an Allowed
            // value of null or false stops the operation, so user is non-null afterwards.
            var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
            if (user?.Allowed is null or false) throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // progModulePairs queues modules to create as (course id, (new module id, section
            // name)); moduleDocPairs queues (module id, document id) links.
            var progModulePairs = new List<KeyValuePair<guid, KeyValuePair<guid, string>>>();
            var moduleDocPairs = new List<KeyValuePair<guid, guid>>();
            foreach (var prog in progsInfo)
            {
                // ReSharper disable once ComplexConditionExpression
                var modDocIds = prog.Modules.SelectMany(m => m.Documents.Select(i => i.Id)).ToList();
                // Documents already in any module of this course are skipped later. The remaining
                // documents are grouped by section id and name, and each section maps to one
                // module per course.
                foreach (var grpDocs in docsInfo.GroupBy(m =>
                             new { m.SectionId, m.SectionName }))
                {
                    // The target is the first module whose trimmed, case-insensitive name equals
                    // the section name, or that already holds a document of that section. For
                    // example, section " Safety " matches module "safety". FirstOrDefault on Guid
                    // yields Guid.Empty, not null, when nothing matches.
                    guid? addToModId = prog.Modules.Where(m =>
                            m.Name.Trim().ToLower() == grpDocs.Key.SectionName.Trim().ToLower() ||
                            m.Documents.Where(x => x.SectionId == grpDocs.Key.SectionId).Count() is not 0)
                        .Select(m => m.Id)
                        .FirstOrDefault();

                    // With no match, a new module id is generated and queued with the section name
                    // as its name. All documents of this section in this course then go into that
                    // one new module.
                    if (addToModId is null || addToModId == default(guid))
                    {
                        addToModId = Guid.NewGuid();
                        progModulePairs.Add(new KeyValuePair<guid, KeyValuePair<guid, string>>(prog.Id,
                            new KeyValuePair<guid, string>(addToModId.Value, grpDocs.Key.SectionName)));
                    }

                    // ReSharper disable once LoopCanBeConvertedToQuery
                    foreach (QmDocument doc in grpDocs)
                    {
                        // A document already anywhere in this course is not added again.
                        if (modDocIds.Contains(doc.Id)) continue;

                        // This stops the same module and document pair from being queued twice.
                        if (moduleDocPairs.Where(m => m.Key == addToModId && m.Value == doc.Id).Count() is 0)
                            moduleDocPairs.Add(new KeyValuePair<guid, guid>(addToModId.Value, doc.Id));
                    }
                }
            }

            // The new rows are collected in memory and written in four batches at the end.
            var dbModules = new List<module>();
            var dbProgramModules = new List<ProgramModule>();
            var dbModuleDocuments = new List<ModuleDocument>();
            var dbModuleQuestions = new List<ModuleQuestion>();
            // Numbering is only fetched when there are modules to create.
            if (progModulePairs.Count() is not 0)
            {
                // One counter for the area is incremented across all courses. If it returns 10 and
                // three modules are created, they get numbers 10, 11 and 12.
                var moduleNextNum = await _repositoryManager.ModuleRepository.GetNextNumberAsync(filialId);
                foreach (IGrouping<guid, KeyValuePair<guid, KeyValuePair<guid, string>>> grpProg in progModulePairs
                             .GroupBy(m => m.Key))
                {
                    // Position numbers are kept per course and continue from that course's next
                    // free position.
                    int sc = await _repositoryManager.CourseModuleRepository.GetNextNumberAsync(grpProg.Key);
                    foreach (KeyValuePair<guid, KeyValuePair<guid, string>> ti in grpProg)
                    {
                        // The module reuses the id queued above, so the links in moduleDocPairs
                        // point to it. The user's profile name is recorded as the author.
                        dbModules.Add(new module(
                            ti.Value.Key,
                            moduleNextNum++,
                            ti.Value.Value,
                            false,
                            true,
                            true,
                            false,
                            true,
                            ComponentType.Theory,
                            filialId,
                            user.ProfileName));

                        // This links the course to the new module at the next position in that
                        // course.
                        dbProgramModules.Add(new ProgramModule(ti.Key,
                            ti.Value.Key,
                            true,
                            sc++,
                            user.ProfileName));
                    }
                }
            }

            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (
                IGrouping<guid, KeyValuePair<guid, guid>> grp in moduleDocPairs
                    .GroupBy(m => m.Value))
            {
                // Pairs are grouped by document so its question ids are fetched once. Each module
                // link then gets one row per question: a document going into 2 modules with 3
                // questions yields 2 ModuleDocument rows and 6 ModuleQuestion rows.
                IReadOnlyList<guid> add = await _repositoryManager.QuestionRepository.GetQuestionIdsAsync(grp.Key);
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (KeyValuePair<guid, guid> cfg in grp)
                {
                    dbModuleDocuments.Add(new ModuleDocument(cfg.Key, cfg.Value, user.ProfileName));
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    foreach (var fio in add)
                        dbModuleQuestions.Add(new ModuleQuestion(cfg.Key, cfg.Value, fio, user.ProfileName));
                }
            }

            // Modules are inserted first, before the course links, document links and question
            // links that refer to their ids.
            await _repositoryManager.ModuleRepository.AddAsync(dbModules);
            await _repositoryManager.CourseModuleRepository.AddAsync(dbProgramModules);
            await _repositoryManager.ModuleDocumentRepository.AddAsync(dbModuleDocuments);
            await _repositoryManager.ModuleQuestionRepository.AddAsync(dbModuleQuestions);
        }
        catch (Exception ex)
        {
            // The failure is logged as a create operation and then rethrown with its original
            // stack trace.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebClient,
                OperationType.Create,
                DebugLevel.ERROR,
                "Включение документов в учебные курсы",
                ex);
            throw;
        }
    }

    /// <inheritdoc cref="IDesignerService.AcceptDebLinkAsync" />
    public async Task AcceptDebLinkAsync(guid[] ids,
        string userName)
    {
        try
        {
            // An empty id list is rejected.
            if (ids.Length is 0) throw new ArgumentException("Полученный список ключей пуст");

            // The repository must return exactly one area id for the whole set; zero or several
            // ids reject the call.
            guid?[] filialIds = (await _repositoryManager.DocumentRepository.GetFilialIdsByDocumentIdsAsync(ids)).ToArray();
            if (filialIds.Length is not 1)
                throw new Exception("Операция доступна для записей, относящихся к одной области данных");

            guid? filialId = filialIds[0];
            // Documents with no area or in the root area cannot be changed.
            if (filialId is null || filialId == ReferenceKeys.DataArea.Root)
                throw new Exception(
                    "Ознакомление с изменениями документов корневой области данных запрещено");

            QmUserRights? user =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
            // The edit right is checked for that area; after this check user is non-null.
            if (user?.Allowed is null or false) throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // Only the documents that were found are changed; if none are found the call fails.
            document[] docs = (await _repositoryManager.DocumentRepository.GetAsync(ids)).ToArray();
            if (docs.Length is 0) throw new Exception("Записи не найдены");

            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (document? doc in docs) doc.AcceptDebChanges(user.ProfileName);

            // Each document has recorded the change under the user's profile name, and all of them
            // are saved in one update call.
            await _repositoryManager.DocumentRepository.UpdateAsync(docs);
        }
        catch (Exception ex)
        {
            // The failure is logged as an update and rethrown.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebClient,
                OperationType.Update,
                DebugLevel.ERROR,
                "Ознакомление с изменениями документов в ИУС «ДЭБ»",
                ex);
            throw;
        }
    }

    /// <inheritdoc cref="IDesignerService.ChangePropertyQuestionsOnUpdatingAsync(Guid[],bool,string)" />
    public async Task ChangePropertyQuestionsOnUpdatingAsync(
        guid[] ids,
        bool onUpdating,
        string userName)
    {
        try
        {
            // The bulk variant rejects an empty id list before any lookup.
            if (ids.Length is 0) throw new ArgumentException("Полученный список ключей пуст");

            // As with accepting changes, the ids must resolve to exactly one area.
            guid?[] filialIds = (await _repositoryManager.DocumentRepository.GetFilialIdsByDocumentIdsAsync(ids)).ToArray();
            if (filialIds.Length is not 1)
                throw new Exception("Операция доступна для записей, относящихся к одной области данных");

            guid? filialId = filialIds[0];
            if (filialId is null || filialId == ReferenceKeys.DataArea.Root)
                throw new Exception(
                    "Изменение признака «Тестовые задания на проверке» документов корневой области данных запрещено");

            QmUserRights? user =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
            // The right to edit that area is required before any document is loaded.
            if (user?.Allowed is null or false) throw new Exception("У вас недостаточно прав для выполнения данной операции");

            document[] docs = (await _repositoryManager.DocumentRepository.GetAsync(ids)).ToArray();
            if (docs.Length is 0) throw new Exception("Записи не найдены");

            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (document? doc in docs) doc.QuestionsOnUpdatingChange(onUpdating, user.ProfileName);

            // Every found document has been given the onUpdating flag value, and all are saved
            // together.
            await _repositoryManager.DocumentRepository.UpdateAsync(docs);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebClient,
                OperationType.Update,
                DebugLevel.ERROR,
                "Изменение признака «Тестовые задания на проверке»",
                ex);
            throw;
        }
    }

    /// <inheritdoc cref="IDesignerService.ChangePropertyQuestionsOnUpdatingAsync(Guid,bool,string)" />
    public async Task ChangePropertyQuestionsOnUpdatingAsync(
        guid documentId, 
        bool onUpdating,
        string userName)
    {
        try
        {
            // The single-document variant reads the area of that one document directly.
            guid? filialId = await _repositoryManager.DocumentRepository.GetFilialIdAsync(documentId);
            if (filialId is null || filialId == ReferenceKeys.DataArea.Root)
                throw new Exception(
                    "Изменение признака «Тестовые задания на проверке» документа корневой области данных запрещено");

            QmUserRights? user =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
            if (user?.Allowed is null or false) throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // The document is loaded only after the rights check passes; a null result fails the
            // call.
            document? doc = await _repositoryManager.DocumentRepository.GetAsync(documentId);
            if (doc is null) throw new Exception("Запись не найдена");

            doc.QuestionsOnUpdatingChange(onUpdating, userName);
            // Only this one document is saved.
            await _repositoryManager.DocumentRepository.UpdateAsync(doc);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebClient,
                OperationType.Update,
                DebugLevel.ERROR,
                "Изменение признака «Тестовые задания на проверке»",
                ex);
            throw;
        }
    }

    /// <summary>
    /// Returns one page of a document's files along with the total record and page counts for a
    /// data table.
    /// </summary>
    public async Task<DataTableResponseDto<DocumentFileDto>> GetDocumentFilesAsync(SearchTableDto search, 
        Guid documentId, string userName)
    {
        try
        {
            // An ordering is chosen from search.sidx and search.sord. Only the exact value "asc"
            // sorts ascending; any other value sorts descending. An unknown column sorts by
            // DateOfChange.
            Func<IQueryable<DocumentFile>, IOrderedQueryable<DocumentFile>> orderBy;
            if (search.sord == "asc")
            {
                orderBy = search.sidx switch
                {
                    "num" => x => x.OrderBy(m => m.Num),
                    "name" => x => x.OrderBy(m => m.Name),
                    "extension" => x => x.OrderBy(m => m.FileExtension),
                    "userHasChanged" => x => x.OrderBy(m => m.UserHasChanged),
                    _ => x => x.OrderBy(m => m.DateOfChange)
                };
            }
            else
            {
                orderBy = search.sidx switch
                {
                    "num" => x => x.OrderByDescending(m => m.Num),
                    "name" => x => x.OrderByDescending(m => m.Name),
                    "extension" => x => x.OrderByDescending(m => m.FileExtension),
                    "userHasChanged" => x => x.OrderByDescending(m => m.UserHasChanged),
                    _ => x => x.OrderByDescending(m => m.DateOfChange)
                };
            }

            int totalRecords = await _repositoryManager.DocumentFileRepository.CountAsync(documentId);
            // The page count is rounded up: 25 records at 10 rows per page give 3 pages. Zero
            // records give 0 pages.
            int totalPages = totalRecords != 0 ? (int)Math.Ceiling(totalRecords / (double)search.rows) : 0;

            // Pages are 1-based, so page 3 with 10 rows skips 20 records and takes 10.
            IReadOnlyList<QmDocumentFile> dbDocFiles = await _repositoryManager.DocumentFileRepository.GetDocumentFilesAsync(
                documentId,
                orderBy,
                (search.page - 1) * search.rows,
                search.rows);

            // The page number is echoed back, and the files are mapped to DTOs.
            return new DataTableResponseDto<DocumentFileDto>(totalPages, search.page, totalRecords,
                ServiceMapper.Mapper.Map<IReadOnlyList<DocumentFileDto>>(dbDocFiles));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebClient,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение списка файлов документа электронной библиотеки",
                ex);
            throw;
        }
    }

    /// <summary>
    /// Reads a single file with its content, synchronously.
    /// </summary>
    public FileDto GetDocumentFileData(guid id)
    {
        try
        {
            QmDocumentFile? docFile = _repositoryManager.DocumentFileRepository.GetDocumentFileData(id);
            // A missing record raises an error.
            if (docFile is null) throw new Exception("Запись не найдена");
            // Files of documents with no area or in the root area are not served.
            if (docFile.FilialId is null || docFile.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Функция недоступна для документов корневой области данных");

            // The id, name, extension and raw data are passed to the caller.
            return new FileDto(docFile.Id, docFile.Name, docFile.Extension, docFile.Data);
        }
        catch (Exception ex)
        {
            // The failure is logged as a read and then rethrown.
            _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebClient,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение файла документа электронной библиотеки",
                ex);
            throw;
        }
    }
}
