/*
 * Packages electronic library document files with their test questions and images into zip
 * archives, and reads, adds, updates, deletes, auto-marks-up and numbers those files. It also
 * builds the question filter predicates used by question search. Writing methods follow the same
 * path: load the record, reject the root data area, check the user's edit rights for the
 * document's filial, stage data in a temporary folder through AsopService, save through the
 * repository and then mark the parent document as changed. Add and update accept either a plain
 * file or an import package: a zip holding at most one "we_file_data.*" file, which requires a
 * "we_ti.csv" question list beside it. Every public method logs its failure to the system log and
 * rethrows it.
 */
using System.Linq.Expressions;
using System.Security.Cryptography;

using AutoMapper;

using WE.Common;
using WE.Common.Asop;
using WE.Common.Asop.Enums;
using WE.Common.Extensions;
using WE.Domain.Core;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Core.QueryModels.Base;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

using FileDto = WE.Services.Contracts.FileDto;
using Question = WE.Domain.Core.Entities.Question;

namespace WE.Services
{
  /// <summary>Cервис по работе с конструктором нормативных документов электронной библиотеки</summary>
  internal sealed partial class DesignerService : IDesignerService
  {
    /// <summary>Сформировать данные архива документа электронной библиотеки</summary>
    /// <param name="id">Идентификатор файла документа</param>
    /// <param name="path">Путь к временным данным документа</param>
    /// <param name="userName">Пользователь</param>
    /// <returns>Архив данных документа</returns>
    public FileDto GetDocumentFileIncludeTi(Guid id, string path, string userName)
    {
      // Any exception below, including the validation throws, is logged in the catch and then
      // rethrown to the caller.
      try
      {
        // Loads the file record with its raw bytes, extension, FilialId and DocumentId; everything
        // written to disk below comes from this record and its document.
        var documentFile = _repositoryManager.DocumentFileRepository.GetDocumentFileData(id);
        if (documentFile is null)
        {
          throw new Exception("Запись не найдена");
        }

        // Root data area documents are rejected before anything is written to disk.
        if (documentFile.FilialId == ReferenceKeys.DataArea.Root)
        {
          throw new Exception("Функция недоступна для документов корневой области данных");
        }

        // The staging folder is named by the file id under the given base path. A leftover folder
        // from an earlier call for the same id is removed first, so the archive holds only this
        // call's files.
        string tempPath = Path.Combine(path, id.ToString());
        if (Directory.Exists(tempPath))
        {
          Directory.Delete(tempPath, true);
        }

        var directoryInfo = Directory.CreateDirectory(tempPath);
        // The main file is saved as "we_file_data" plus the stored extension, for example ".docx"
        // becomes we_file_data.docx. This is the same name that the add and update methods look
        // for with the "we_file_data.*" pattern, so an exported archive can be read back by them.
        using (var fileStream = new FileStream(Path.Combine(directoryInfo.FullName, "we_file_data" + documentFile.Extension),
                                               FileMode.Create))
        {
          fileStream.Write(documentFile.Data, 0, documentFile.Data.Length);
          fileStream.Close();
        }

        // The question report is ordered ascending by the "num" column.
        var search = new SearchTableDto() { sord = "asc", sidx = "num" };
        // The synchronous method blocks on the async report with .Result. A failure inside it
        // surfaces as an AggregateException, which the catch still logs and rethrows.
        var questions = GetQuestionSpecializedReportAsync(search, documentFile.DocumentId, null, userName).Result;
        // we_ti.csv is written only when the report returns bytes. The import in
        // AddDocumentFileAsync and UpdateDocumentFileAsync requires this file next to
        // we_file_data.*, so only archives that contain it pass that check.
        if (questions is not null && questions.Data.Length > 0)
        {
          using (var fileStream = new FileStream(Path.Combine(directoryInfo.FullName, "we_ti.csv"), FileMode.Create)) // Ti
          {
            fileStream.Write(questions.Data, 0, questions.Data.Length);
            fileStream.Close();
          }
        }

        // The _images subfolder is created even when the document has no question files, so the
        // archive layout stays the same.
        var imageDir = directoryInfo.CreateSubdirectory("_images");
        // Each question file is written as its Id followed by its extension. Entries with null or
        // empty data are skipped, so no zero-length image files appear.
        var filesData = _repositoryManager.QuestionRepository.GetDocumentQuestionsFileData(documentFile.DocumentId);
        foreach (var item in filesData)
        {
          if (item.Data is not null && item.Data.Length > 0)
          {
            using (var fileStream = new FileStream(Path.Combine(imageDir.FullName, item.Id + item.Extension), FileMode.Create))
            {
              fileStream.Write(item.Data, 0, item.Data.Length);
              fileStream.Close();
            }
          }
        }

        // Compression receives the file id and the base path, not tempPath, which matches the
        // base/id layout built above. A null or empty result is treated as a failure.
        byte[] fileData = AsopService.CompressDocument(id, path);
        if (fileData is null || fileData.Length == 0)
        {
          throw new Exception("Ошибки сжатия данных");
        }

        // удалить временные данные 
        if (Directory.Exists(tempPath))
        {
          Directory.Delete(tempPath, true);
        }

        // The returned file keeps the record's id and name but always carries the ".zip"
        // extension, whatever the stored extension is. If an exception is thrown earlier, the
        // staging folder stays on disk until the next call for the same id clears it.
        return new FileDto(documentFile.Id, documentFile.Name, ".zip", fileData);
      }
      catch (Exception error)
      {
        _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.EquipmentManager,
                                                        OperationType.Read,
                                                        DebugLevel.ERROR,
                                                        "Получение файла документа библиотеки c включенными тестовыми заданиями",
                                                        error);
        // A bare throw keeps the original stack trace for the caller.
        throw;
      }
    }

    /// <summary>Получить данные файла документа электронной библиотеки</summary>
    ///<param name="id">Идентификатор файла документа</param>
    public async Task<EntityResponseDto<DocumentFileDto>> GetDocumentFileAsync(Guid id)
    {
      try
      {
        // A missing record becomes an exception, so callers never receive an empty response object
        // from this method.
        var data = await _repositoryManager.DocumentFileRepository.GetDocumentFileAsync(id);
        if (data is null)
        {
          throw new Exception("Запись не найдена");
        }

        // The entity is mapped to the DTO by the shared AutoMapper configuration and wrapped in a
        // response object.
        return new EntityResponseDto<DocumentFileDto>(ServiceMapper.Mapper.Map<DocumentFileDto>(data));
      }
      catch (Exception error)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.EquipmentManager,
                                                              OperationType.Read,
                                                              DebugLevel.ERROR,
                                                              $"Получение файла документа электронной библиотеки {id}",
                                                              error);
        throw;
      }
    }

    /// <summary>Создать новый файл документа электронной библиотеки</summary>
    /// <param name="documentfile">Созданный файл документа электронной библиотеки</param>
    /// <param name="path">Путь к временным данным</param>
    /// <param name="userName">Имя учётной записи пользователя</param>
    public async Task AddDocumentFileAsync(DocumentFileDto documentfile, string path, string userName)
    {
      try
      {
        // All required fields must be present: non-empty data and name, a number and a document
        // id. Num must be non-null because it is cast to int when the entity is built. If any
        // field is missing, the else branch throws an ArgumentException, which the catch logs like
        // any other failure.
        if (documentfile is not null
         && documentfile.Data is not null
         && documentfile.Data.Length > 0
         && string.IsNullOrEmpty(documentfile.Name) == false
         && documentfile.Num is not null
         && documentfile.DocumentId != Guid.Empty)
        {
          // The filial is taken from the parent document in the database, not from the DTO, so
          // both the root check and the rights check use the stored owner.
          Guid? documentFilialId = await _repositoryManager.DocumentRepository.GetFilialIdAsync(documentfile.DocumentId);

          if (documentFilialId == ReferenceKeys.DataArea.Root)
          {
            throw new Exception("Добавление нового файла к документу корневой области данных запрещено");
          }

          // Returns the user's rights for that filial. The returned ProfileName is recorded as the
          // author of every write below.
          var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, documentFilialId);
          if (user is null || user.Allowed == false)
          {
            throw new Exception("У вас недостаточно прав для выполнения данной операции");
          }

          // The setting is in megabytes and 1048576 is 1024*1024 bytes. For example, a setting of
          // 10 allows up to 10485760 bytes, and 10485761 bytes is rejected.
          int maximumUploadFileSize = await _repositoryManager.SystemSettingRepository.GetMaximumUploadFileSizeAsync();
          if (documentfile.Data.Length > (maximumUploadFileSize * 1048576))
          {
            throw new Exception($"Превышен максимальный размер файла {maximumUploadFileSize}Мб");
          }

          // An extension is required even for plain, non-zip uploads, because it is stored with
          // the file.
          if (string.IsNullOrEmpty(documentfile.Extension))
          {
            throw new Exception("Не удалось определить расширение файла");
          }

          // A .zip is unpacked into path/DocumentId and checked for an import package. A zip
          // without we_file_data.* is stored as the zip itself, which is the form
          // MarkupDocumentFileAsync requires.
          if (documentfile.Extension == ".zip")
          {
            AsopService.UnZipDocument(documentfile.DocumentId.ToString(), documentfile.Data, path);
            string[] existingFiles = Directory.GetFiles(Path.Combine(path, documentfile.DocumentId.ToString()), "we_file_data.*");
            // Two or more files named we_file_data.* make the package ambiguous, so it is
            // rejected.
            if (existingFiles.Length > 1)
            {
              throw new Exception("Некорректный формат файла импорта");
            }

            if (existingFiles.Length == 1)
            {
              // A package with a main file must also carry its question list; a main file without
              // we_ti.csv is rejected.
              string existingFileTi = Path.Combine(path, documentfile.DocumentId.ToString(), "we_ti.csv");
              if (File.Exists(existingFileTi) == false)
              {
                throw new Exception("Некорректный формат файла импорта");
              }
              // The stored extension and bytes are replaced by those of the inner file, so the zip
              // itself is not stored. For example, we_file_data.pdf gives ".pdf".
              documentfile.Extension = Path.GetExtension(existingFiles[0]);
              if (string.IsNullOrEmpty(documentfile.Extension))
              {
                throw new Exception("Не удалось определить расширение файла");
              }

              using (var file = File.OpenRead(existingFiles[0]))
              {
                // The buffer is sized to the inner file's length before it is filled from the
                // stream.
                documentfile.Data = new byte[file.Length];
                file.Read(documentfile.Data, 0, documentfile.Data.Length);
              }

              // Questions are imported before the file record is saved. If the import throws, no
              // file record is added.
              await ImportQuestionsAsync(existingFileTi, documentfile.DocumentId, documentFilialId, user.ProfileName);
            }
          }

          await _repositoryManager.DocumentFileRepository.AddAsync(new Domain.Core.Entities.DocumentFile((int)documentfile.Num,
                                                                                                           documentfile.Name,
                                                                                                           documentfile.DocumentId,
                                                                                                           documentfile.Data,
                                                                                                           documentfile.Extension,
                                                                                                           user.ProfileName));
          // Marks the parent document as changed by this profile, after the file record is
          // written.
          await UpdateDocumentChangedInfo(documentfile.DocumentId, user.ProfileName);
        }
        else
        {
          throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
        }
      }
      catch (Exception error)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.EquipmentManager,
                                                              OperationType.Create,
                                                              DebugLevel.ERROR,
                                                              "Создание файла документа электронной библиотеки",
                                                              error,
                                                              userName);
        throw;
      }
    }

    /// <summary>Сохранить файл документа электронной библиотеки</summary>
    /// <param name="documentfile">Созданный файл документа электронной библиотеки</param>
    /// <param name="path">Путь к временным данным</param>
    /// <param name="userName">Имя учётной записи пользователя</param>
    public async Task UpdateDocumentFileAsync(DocumentFileDto documentfile, string path, string userName)
    {
      try
      {
        // Unlike the add method, data is optional here. Without new data, only the number and the
        // name are updated.
        if (documentfile is not null && string.IsNullOrEmpty(documentfile.Name) == false && documentfile.Num is not null && documentfile.DocumentId != Guid.Empty)
        {
          // Confirms that the file exists and belongs to the stated document, so a file cannot be
          // edited through another document's id.
          var currentDocumentFile = await _repositoryManager.DocumentFileRepository.GetDocumentFileAsync(documentfile.Id);
          if (currentDocumentFile is null)
          {
            throw new Exception("Запись не найдена");
          }
          if (currentDocumentFile.DocumentId != documentfile.DocumentId)
          {
            throw new Exception("Файл не относится к указанному документу");
          }
          // The document id equals the stored one after the check above, so this is the filial
          // that owns the file.
          Guid? documentFilialId = await _repositoryManager.DocumentRepository.GetFilialIdAsync(documentfile.DocumentId);

          if (documentFilialId == ReferenceKeys.DataArea.Root)
          {
            throw new Exception("Редактирование файла документа корневой области данных запрещено");
          }

          var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, documentFilialId);
          if (user is null || user.Allowed == false)
          {
            throw new Exception("У вас недостаточно прав для выполнения данной операции");
          }

          // A second load returns the entity that is changed and saved; the earlier read serves
          // only the ownership check.
          var dbDocumentFile = _repositoryManager.DocumentFileRepository.Get(documentfile.Id);
          if (dbDocumentFile is null)
          {
            throw new Exception("Запись не найдена");
          }

          // File content is replaced only when new bytes are supplied; the size and extension
          // rules then match the add method.
          if (documentfile.Data is not null && documentfile.Data.Length > 0)
          {
            int maximumUploadFileSize = await _repositoryManager.SystemSettingRepository.GetMaximumUploadFileSizeAsync();
            if (documentfile.Data.Length > (maximumUploadFileSize * 1048576))
            {
              throw new Exception($"Превышен максимальный размер файла {maximumUploadFileSize}Мб");
            }

            if (string.IsNullOrEmpty(documentfile.Extension))
            {
              throw new Exception("Не удалось определить расширение файла");
            }

            // Applies the same package rules as AddDocumentFileAsync: at most one we_file_data.*,
            // a mandatory we_ti.csv and the inner file replacing the zip.
            if (documentfile.Extension == ".zip")
            {
              AsopService.UnZipDocument(documentfile.DocumentId.ToString(), documentfile.Data, path);
              string[] existingFiles = Directory.GetFiles(Path.Combine(path, documentfile.DocumentId.ToString()), "we_file_data.*");
              if (existingFiles.Length > 1)
              {
                throw new Exception("Некорректный формат файла импорта");
              }

              if (existingFiles.Length == 1)
              {
                string existingFileTi = Path.Combine(path, documentfile.DocumentId.ToString(), "we_ti.csv");
                if (File.Exists(existingFileTi) == false)
                {
                  throw new Exception("Некорректный формат файла импорта");
                }
                documentfile.Extension = Path.GetExtension(existingFiles[0]);
                if (string.IsNullOrEmpty(documentfile.Extension))
                {
                  throw new Exception("Не удалось определить расширение файла");
                }

                using (FileStream file = File.OpenRead(existingFiles[0]))
                {
                  documentfile.Data = new byte[file.Length];
                  file.Read(documentfile.Data, 0, documentfile.Data.Length);
                }

                // Questions are imported before the record is updated, so a failed import leaves
                // the stored file unchanged.
                await ImportQuestionsAsync(existingFileTi, documentfile.DocumentId, documentFilialId, user.ProfileName);
              }
            }

            // Runs after any unpacking, so it stores the inner file's bytes and extension rather
            // than the uploaded zip.
            dbDocumentFile.FileData = documentfile.Data;
            dbDocumentFile.FileExtension = documentfile.Extension;
          }

          // Sets the number, the name and the editing profile; the content fields were set above
          // only when new data came in.
          dbDocumentFile.Update((int)documentfile.Num,
                                documentfile.Name,
                                user.ProfileName);

          await _repositoryManager.DocumentFileRepository.UpdateAsync(dbDocumentFile);
          // The parent document is marked changed only after the file update is saved.
          await UpdateDocumentChangedInfo(documentfile.DocumentId, user.ProfileName);
        }
        else
        {
          throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
        }
      }
      catch (Exception error)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.EquipmentManager,
                                                              OperationType.Update,
                                                              DebugLevel.ERROR,
                                                              "Обновление файла документа электронной библиотеки",
                                                              error,
                                                              userName);
        throw;
      }
    }

    /// <summary>Удалить файлы документов электронной библиотеки</summary>
    /// <param name="ids">Идентификаторы файлов документов</param>
    /// <param name="currentUserLogin">Имя учётной записи текущего пользователя</param>
    public async Task<DocumentFileDto> DeleteDocumentFilesAsync(Guid[] ids, string currentUserLogin)
    {
      try
      {
        // Exactly one id is accepted: an empty array and an array of two or more ids are both
        // rejected.
        if (ids.Length == 0)
        {
          throw new ArgumentException("Полученный список ключей пуст");
        }

        if (ids.Length > 1)
        {
          throw new ArgumentException("Операция множественного удаления недоступна для удаления файлов документов электронной библиотеки");
        }

        // The record is read before deletion, so the filial checks and the returned DTO use its
        // values.
        var data = await _repositoryManager.DocumentFileRepository.GetDocumentFileAsync(ids[0]);
        if (data is null)
        {
          throw new Exception("Запись не найдена");
        }
        if (data.FilialId == ReferenceKeys.DataArea.Root)
        {
          throw new Exception("Удаление файла документа корневой области данных запрещено");
        }

        var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, data.FilialId);
        if (user is null || user.Allowed == false)
        {
          throw new Exception("У вас недостаточно прав для выполнения данной операции");
        }

        // Passes the whole array, which is known to hold exactly one id at this point.
        await _repositoryManager.DocumentFileRepository.DeleteAsync(ids);
        await UpdateDocumentChangedInfo(data.DocumentId, user.ProfileName);
        // Returns the mapped values of the deleted record, which were read before the delete.
        return ServiceMapper.Mapper.Map<DocumentFileDto>(data);
      }
      catch (Exception error)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.EquipmentManager,
                                                              OperationType.Delete,
                                                              DebugLevel.ERROR,
                                                              "Удаление файлов документов электронной библиотеки",
                                                              error,
                                                              currentUserLogin);
        throw;
      }
    }

    /// <summary>Автоматическая разметка структурированного документа</summary>
    /// <param name="id">Идентификатор файла документа</param>
    /// <param name="autoMarkupType">Тип автоматической разметки документа</param>
    /// <param name="path">путь к временному файлу с содержимым документа для разметки структуры</param>
    /// <returns>Данные размеченного документа электронной библиотеки</returns>
    public async Task<DocumentFileDto> MarkupDocumentFileAsync(Guid id, MarkupType autoMarkupType, string path, string userName)
    {
      try
      {
        var data = await _repositoryManager.DocumentFileRepository.GetDocumentFileAsync(id);
        if (data is null)
        {
          throw new Exception("Запись не найдена");
        }
        if (data.FilialId == ReferenceKeys.DataArea.Root)
        {
          throw new Exception("Функция недоступна для документов корневой области данных");
        }

        // Only zip files can be auto-marked up; other extensions are rejected by name in the
        // message.
        if (data.Extension != ".zip")
        {
          throw new Exception("Aвтоматическая разметка файлов формата " + data.Extension + " не поддерживается");
        }

        var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, data.FilialId);
        if (user is null || user.Allowed == false)
        {
          throw new Exception("У вас недостаточно прав для выполнения данной операции");
        }

        // Work happens in base path/_mark, cleared first, so files left by an earlier markup do
        // not mix in. The folder is not removed after success; the next call clears it.
        path = Path.Combine(path, "_mark");
        if (Directory.Exists(path))
        {
          Directory.Delete(path, true);
        }

        // The editable entity supplies the bytes to unpack and receives the result. The earlier
        // read serves only the checks and the return value.
        var editData = _repositoryManager.DocumentFileRepository.Get(id);
        if (editData is null)
        {
          throw new Exception("Запись не найдена");
        }
        // Unpacks into _mark/id; the markup step that follows reads and writes that same folder.
        AsopService.UnZipDocument(id.ToString(), editData.FileData, path);

        // выполняем разметку
        AsopService.MarkupDocument(autoMarkupType, Path.Combine(path, id.ToString()));
        // Repacks the marked-up folder; a null or empty archive is treated as a failure, and
        // nothing is saved.
        var zipData = AsopService.CompressDocument(id, path);
        if (zipData is null || zipData.Length == 0)
        {
          throw new Exception("Ошибки сжатия размеченных данных");
        }

        // Replaces the stored bytes with the marked-up archive and records the editing profile.
        editData.UpdateFileData(zipData, user.ProfileName);

        await _repositoryManager.DocumentFileRepository.UpdateAsync(editData);
        await UpdateDocumentChangedInfo(data.DocumentId, user.ProfileName);
        // Maps the record loaded before the markup, not the updated entity.
        return ServiceMapper.Mapper.Map<DocumentFileDto>(data);
      }
      catch (Exception error)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.EquipmentManager,
                                                              OperationType.Update,
                                                              DebugLevel.ERROR,
                                                              "Авторазметка файла документа электронной библиотеки",
                                                              error);
        throw;
      }
    }

    /// <summary>Получить последний доступный порядковый номер файла</summary>
    /// <param name="documentid">Идентификатор документа для которого ищется последний номер</param>
    public async Task<SimpleResponseDto<int>> GetNextDocumentFileNumberAsync(Guid documentid)
    {
      try
      {
        // The next free number is computed by the repository and wrapped in a simple response.
        return new SimpleResponseDto<int>(await _repositoryManager.DocumentFileRepository.GetNextNumberAsync(documentid));
      }
      catch (Exception error)
      {
        await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.EquipmentManager,
                                                              OperationType.Read,
                                                              DebugLevel.ERROR,
                                                              "Получение следующего номера файла",
                                                              error);
        throw;
      }
    }

    /// <summary>Сформировать условие видимости тестовых заданий с учётом прав пользователя</summary>
    /// <param name="filialId">Идентификатор филиала</param>
    /// <param name="sectionId">Идентификатор раздела</param>
    /// <param name="documentId">Идентификатор документа</param>
    /// <param name="userFilialId">Идентификатор филиала пользователя</param>
    private Expression<Func<Question, bool>> GetQuestionViewRightPredicate(Guid? filialId, Guid? sectionId, Guid? documentId, Guid? userFilialId)
    {
      try
      {
        // Starts from an always-true expression; each branch ANDs its conditions onto it.
        var predicate = PredicateBuilder.True<Question>();
        // With no scope, a user with a filial sees the questions of that filial's sections plus
        // all non-internal content. With no filial, only questions whose document and section are
        // both non-internal are visible.
        if (filialId.HasValue == false && sectionId.HasValue == false && documentId.HasValue == false)
        {
          if (userFilialId.HasValue)
          {
            // && binds tighter than ||, so this reads as: the user's filial OR (document not
            // internal AND section not internal).
            predicate = PredicateBuilder.And(predicate, m => m.Document.Section.FilialId == userFilialId.Value || !m.Document.Internal && !m.Document.Section.Internal);
          }
          else
          {
            predicate = PredicateBuilder.And(predicate, m => !m.Document.Internal && !m.Document.Section.Internal);
          }
        }
        else if (filialId.HasValue && sectionId.HasValue == false && documentId.HasValue == false)
        {
          // Filial scope is chosen only when neither a section nor a document is given. Internal
          // content is shown only when the user belongs to that filial: userFilialId F with
          // filialId F sees it, while G or null does not.
          predicate = PredicateBuilder.And(predicate, m => m.Document.Section.FilialId == filialId.Value);
          if (userFilialId.HasValue == false || userFilialId.Value != filialId.Value)
          {
            predicate = PredicateBuilder.And(predicate, m => !m.Document.Internal && !m.Document.Section.Internal);
          }
        }
        else if (sectionId.HasValue && documentId.HasValue == false)
        {
          // Section scope is used when a section is given without a document; any filialId is then
          // ignored.
          predicate = PredicateBuilder.And(predicate, m => m.Document.SectionId == sectionId.Value);
          if (userFilialId.HasValue)
          {
            predicate = PredicateBuilder.And(predicate, m => m.Document.Section.FilialId == userFilialId.Value || !m.Document.Internal && !m.Document.Section.Internal);
          }
          else
          {
            predicate = PredicateBuilder.And(predicate, m => !m.Document.Internal && !m.Document.Section.Internal);
          }
        }
        else
        {
          // By elimination, this branch is reached only when documentId has a value, so .Value
          // cannot throw here. A document id takes precedence over both the section and the
          // filial.
          predicate = PredicateBuilder.And(predicate, m => m.DocumentId == documentId.Value);
          if (userFilialId.HasValue)
          {
            predicate = PredicateBuilder.And(predicate, m => m.Document.Section.FilialId == userFilialId.Value || !m.Document.Internal && !m.Document.Section.Internal);
          }
          else
          {
            predicate = PredicateBuilder.And(predicate, m => !m.Document.Internal && !m.Document.Section.Internal);
          }
        }

        return predicate;
      }
      catch
      {
        throw;
      }
    }

    /// <summary>Сформировать условие поиска тестовых заданий</summary>
    /// <param name="search">Параметры поиска</param>
    /// <param name="sectionId">Идентификатор раздела</param>
    /// <param name="documentId">Идентификатор документа</param>
    /// <param name="userFilialId">Идентификатор филиала пользователя</param>
    private Expression<Func<Question, bool>> GetQuestionSearchPredicate(SearchTableDto search, Guid? sectionId, Guid? documentId, Guid? userFilialId)
    {
      try
      {
        // The filial from the search parameters becomes the filial scope of the visibility rules.
        var predicate = GetQuestionViewRightPredicate(search.filialid, sectionId, documentId, userFilialId);
        if (string.IsNullOrEmpty(search.search_data) == false)
        {
          // Normalizes the caller's search object in place. The lambdas read search.search_data
          // when the expression is evaluated, so they see this lowercased, trimmed value.
          search.search_data = search.search_data.ToLower().Trim();
          // search_param picks the field: 0 for name or number text, 1 for exact number, 2 for
          // name, 3 for bookmark, 4 for filial name and 5 for last editor. Other values add no
          // text filter.
          switch (search.search_param)
          {
            case 0:
              // Number matching is by text, so the search "5" also matches numbers 15 and 50.
              predicate = PredicateBuilder.And(predicate, m => m.Name.ToLower().Contains(search.search_data) || m.Num.HasValue && m.Num.ToString().Contains(search.search_data));
              break;
            case 1:
              // Non-numeric text such as "12a" adds no filter in this mode, so all visible
              // questions remain.
              if (int.TryParse(search.search_data, out int num))
              {
                predicate = PredicateBuilder.And(predicate, m => m.Num.HasValue && m.Num == num);
              }
              break;
            case 2:
              predicate = PredicateBuilder.And(predicate, m => m.Name.ToLower().Contains(search.search_data));
              break;
            case 3:
              predicate = PredicateBuilder.And(predicate, m => !string.IsNullOrEmpty(m.BookMark) && m.BookMark.ToLower().Contains(search.search_data));
              break;
            case 4:
              predicate = PredicateBuilder.And(predicate, m => m.FilialId.HasValue && m.Filial.Name.ToLower().Contains(search.search_data));
              break;
            case 5:
              predicate = PredicateBuilder.And(predicate, m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
              break;
          }
        }

        // The change-date range from the search parameters is applied whether or not a text filter
        // was added.
        predicate = LinqQueries.WhereDateBetween(predicate, x => x.DateOfChange, search.dt_start, search.dt_end);
        return predicate;
      }
      catch
      {
        throw;
      }
    }
  }
}
