/*
 * Creates designer records (questions, lecture-hour modules, programmable and sequence exam tasks,
 * training special courses and sequence-answer graph rows) and uploads a document file into
 * storage. Each create method follows the same path. It validates the required fields, resolves
 * the caller's profile through the user repository to obtain the filial and profile name, builds
 * or maps the entity, and adds it through the matching repository together with the profile name.
 * On failure each create method writes an Edtr-subsystem Addition entry to the system log and
 * rethrows. The upload method instead registers a temp-file slot, hands the document to the file
 * storage service and polls it, returning errors inside a response object rather than throwing.
 */
using AutoMapper.Configuration.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Helpers;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Repositories;
using WE.Domain.Core.Extensions;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.IProtocolStorageInteraction;
using WE.Domain.Core.DoubleEntries;

namespace WE.Services
{
    /// <summary>
    /// Сервис для управления элементами первой закладки редактора УМК
    /// </summary>
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Создание вопроса
        /// </summary>
        public async Task CreateQuestionAsync(QuestionDto question, string userName)
        {
            try
            {
                // A question needs a theme, text and value; empty strings are rejected like nulls.
                if (question == null || question.ThemeId == null ||
                    string.IsNullOrEmpty(question.Text) || string.IsNullOrEmpty(question.Value))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }
                
                var profile = await _repositoryManager.UserRepository.GetProfileAsync(userName);
                
                // The DTO's filial is overwritten with the caller's own before mapping, so the new
                // question is placed in the creator's data area whatever the client sent.
                question.FilialId = profile.FilialId;

                var result = new Question();

                question.MapTo(result);

                // The caller's profile name is passed to the repository together with the mapped
                // entity.
                await _repositoryManager.QuestionRepository.AddAsync(result, profile.ProfileName);
            }
            catch (Exception exc)
            {
                // The exception is logged at Error level as an addition in the editor subsystem
                // and then rethrown unchanged.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Edtr,
                    OperationType.Addition,
                    DebugLevel.Error,
                    "Создание вопроса программируемого контроля",
                    exc,
                    userName);

                throw;
            }
        }

        /// <summary>
        /// Создание часа цикла лекций для дисциплины
        /// </summary>
        public async Task CreateModuleAsync(ModuleDto module, string userName)
        {
            try
            {
                // Program, auditory form type, name and hours are required, while Num is not
                // checked here.
                if (module == null || module.ProgramId == null || module.AuditoryFormType == null ||
                    string.IsNullOrEmpty(module.Name) || module.Hours == null)
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }
                
                // Получение текущего пользователя в рамках контекста базы данных
                var profile = await _repositoryManager.UserRepository.GetProfileAsync(userName);

                // Every existing module of the same program is loaded only so that the highest
                // ModuleCycle can be found.
                var next = await _repositoryManager.ModuleRepository
                    .GetAsync(m => m.ProgramId == module.ProgramId);

                // ModuleCycle continues the program's numbering: with existing cycles 1, 2 and 5
                // the new module gets 6, and in a program with no modules it gets 1. Filial and
                // department come from the caller's profile, not from the DTO.
                await _repositoryManager.ModuleRepository.AddAsync(new Module()
                {
                    Name = module.Name,
                    Num = module.Num,
                    ProgramId = module.ProgramId,

                    Hours = module.Hours,
                    ModuleCycle = next.Any() ? next.Max(lesson => lesson.ModuleCycle) + 1 : 1,
                    ModuleControl = module.ModuleControl,
                    AuditoryFormType = module.AuditoryFormType,

                    IncludeInControlAll = module.IncludeInControlAll,
                    AvailableForLearning = module.AvailableForLearning,
                    ShowProtocol = module.ShowProtocol,
                    
                    Lesson = module.Lesson,
                    Internal = module.Internal,

                    FilialId = profile.FilialId,
                    DepartmentId = profile.DepartmentId
                }, profile.ProfileName);
            }
            catch (Exception exc)
            {
                // The module argument may be null when this runs, so the program id is read with
                // ?. to keep the log call itself from throwing.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Edtr,
                    OperationType.Addition,
                    DebugLevel.Error,
                    $"Добавление час дисциплины для раздела программы (Идентификатор:{module?.ProgramId})",
                    exc,
                    userName);

                throw;
            }
        }

        /// <summary>
        /// Создание задачи для экзамена
        /// </summary>
        public async Task CreateProgrammableTaskAsync(ProgrammableTaskDto programmable, string currentUserLogin)
        {
            try
            {
                // Only the exam program and the condition text are required for a programmable
                // task.
                if (programmable == null || programmable.ExamProgramId == null ||
                    string.IsNullOrEmpty(programmable.Condition))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var profile = await _repositoryManager.UserRepository.GetProfileAsync(currentUserLogin);

                // The caller's filial replaces the one in the DTO before mapping, as for
                // questions.
                programmable.FilialId = profile.FilialId;

                var result = new ProgrammableTask();

                programmable.MapTo(result);

                await _repositoryManager.ProgrammableTaskRepository.AddAsync(result, profile.ProfileName);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Edtr,
                    OperationType.Addition,
                    DebugLevel.Error,
                    "Создание задачи программируемого контроля",
                    exc, 
                    currentUserLogin);
                
                throw;
            }
        }
        
        /// <summary>
        /// Создание задачи последовательности
        /// </summary>
        public async Task CreateSequenceTaskAsync(SequenceTaskDto sequence, string currentUserLogin)
        {
            try
            {
                // The same required fields as for a programmable task apply: exam program and
                // condition text.
                if (sequence == null || sequence.ExamProgramId == null ||
                    string.IsNullOrEmpty(sequence.Condition))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var profile = await _repositoryManager.UserRepository.GetProfileAsync(currentUserLogin);
                // The caller's filial is set on the DTO before MapTo so the mapped entity receives
                // it.
                sequence.FilialId = profile.FilialId;
                
                var result = new SequenceTask();
                sequence.MapTo(result);
                
                await _repositoryManager.SequenceTaskRepository.AddAsync(result, profile.ProfileName);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Edtr,
                    OperationType.Addition,
                    DebugLevel.Error,
                    "Создание варианта задания проверяемой последовательности",
                    exc,
                    currentUserLogin);
                
                throw;
            }
        }
        
        /// <summary>
        /// Создание учебного спецкурса
        /// </summary>
        public async Task CreateAsync(TestingRegulationDto regulation, string userName)
        {
            try
            {
                // Here, unlike the other create methods, the filial must be supplied in the DTO
                // together with name and code.
                if (regulation == null || regulation.FilialId == null ||
                    string.IsNullOrEmpty(regulation.Name) || string.IsNullOrEmpty(regulation.Code))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var profile = await _repositoryManager.UserRepository.GetProfileAsync(userName);

                // The supplied filial must equal the caller's own filial, so a special course
                // cannot be created in another data area.
                if (regulation.FilialId != profile.FilialId)
                {
                    throw new Exception("Вы не можете работать с данными не из своей области данных");
                }
                
                // Only name, code and the two availability flags are taken from the DTO; the
                // filial is taken from the profile, which the check above made equal to the DTO's.
                await _repositoryManager.TestingRegulationRepository.AddAsync(new TestingRegulation()
                {
                    Name = regulation.Name,
                    Code = regulation.Code,
                    AvailableForExecution = regulation.AvailableForExecution,
                    AvailableForEducation = regulation.AvailableForEducation,

                    FilialId = profile.FilialId
                }, profile.ProfileName);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Edtr,
                    OperationType.Addition,
                    DebugLevel.Error,
                    "Создание учебного спецкурса",
                    exc, 
                    userName);
                
                throw;
            }
        }
        
        /// <summary>
        /// Создание ответа задания последовательности
        /// </summary>
        public async Task CreateSequenceAnswerAsync(Guid[] ids, Guid? sequenceOptionId,
            Guid? sequenceTestItemId, string userName)
        {
            try
            {
                // An empty key array is refused before any lookup; both option and test item keys
                // are required as well.
                if (ids.Length == 0) throw new AggregateException("Полученный список ключей пуст");
                if (sequenceOptionId == null || sequenceTestItemId == null)
                {
                    throw new AggregateException("Полученная модель пуста или некорректно заданы обязательные поля");
                }
                
                // Проверка необходимости предварительных действий
                var temp = await _repositoryManager.SequenceTestItemRepository
                    .GetAsync(sequenceTestItemId.Value);
                
                if (temp == null)
                {
                    throw new Exception("Запись не найдена");
                }

                // For a logical test item only one answer may be added per call, and only when the
                // option has no graph rows yet for this test item. A second logical answer for the
                // same option is refused.
                if (temp.TestItemType == SequenceTestItemType.Логический)
                {
                    if (ids.Length > 1 || await _repositoryManager.SequenceGraphRepository.CountAsync(predicate:
                            model => model.SequenceOptionId == sequenceOptionId &&
                                     model.SequenceAnswer.SequenceTestItemId == sequenceTestItemId) > 0)
                    {
                        throw new Exception("Операция множественного добавления ответов недоступна для тестовых " +
                                            $"заданий типа «{SequenceTestItemType.Логический.Description()}»");
                    }
                }
                
                // Определение ключа тестового задания последовательности
                var task = await _repositoryManager.SequenceTaskRepository.GetAsync(temp.SequenceTaskId);

                // A task with no filial, or with Guid.Empty as its filial, cannot be checked for
                // rights, so the operation stops here.
                if (task == null || task.FilialId is null or Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность тестового задания " +
                                        "последовательности к области данных");
                }

                // The root data area is read-only for graph editing, and this is checked before
                // any rights lookup.
                if (task.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование графа выполнения варианта задания типа «Последовательность» " +
                                        "корневой области данных запрещено");
                }

                // Определение ключа пользователя в рамках контекста базы данных
                var editor = await _repositoryManager.UserRepository
                    .GetRightsToEditFilialDataAsync(userName, task.FilialId);

                // Rights are checked against the filial of the task, not the caller's own filial,
                // and editor.ProfileName then stamps every graph row and the task.
                if (editor == null || !editor.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
                
                var graphs = new List<SequenceGraph>();

                // Each key yields one Действие row. For a logical item an Или row and an И row
                // follow it, so one logical answer produces three rows in that order, and n keys
                // for a non-logical item produce n rows.
                foreach (var id in ids)
                {
                    graphs.Add(new SequenceGraph(
                        sequenceOptionId.Value, 
                        id, 
                        OperandType.Действие,
                        editor.ProfileName));
                    
                    if (temp.TestItemType == SequenceTestItemType.Логический)
                    {
                        graphs.Add(new SequenceGraph(
                            sequenceOptionId.Value, 
                            id, 
                            OperandType.Или,
                            editor.ProfileName));
                        
                        graphs.Add(new SequenceGraph(
                            sequenceOptionId.Value, 
                            id, 
                            OperandType.И,
                            editor.ProfileName));
                    }
                }
                
                //Добавление в базу
                await _repositoryManager.SequenceGraphRepository.AddAsync(graphs);
                // The parent sequence task is updated with the editor's profile name and saved
                // after the graph rows have been added.
                task.Update(editor.ProfileName);
                await _repositoryManager.SequenceTaskRepository.UpdateAsync(task);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Edtr,
                    OperationType.Addition,
                    DebugLevel.Error,
                    "Создание ответа тестового задания последовательности",
                    exc, 
                    userName);
                
                throw;
            }
        }

        /// <summary>
        /// Загрузка файла в хранилище
        /// </summary>
        public async Task<EntityResponseDto<FileDto>> UploadStorageFileAsync(
            Guid? id, Guid? documentid, string path)
        {
            try
            {
                // All three arguments are required, and the path is also the key of the temp-file
                // entry read back below.
                if (id == null || documentid == null || string.IsNullOrEmpty(path))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                var document = await _repositoryManager.DocumentRepository.GetDocumentFile(documentid.Value, id.Value);

                // An empty ContentTempFile is registered under the path before the file is handed
                // to storage, and the result is read from this entry once storage reports
                // completion.
                _tempFilesCollection.Add(path, new ContentTempFile());

                var temp = _fileStorageService.AddFile(document, path);

                // The loop checks every 300 ms whether the handle returned by AddFile is
                // completed. It ends only by returning that entry's Data or through an exception.
                while (true)
                {
                    await Task.Delay(300);

                    if (_fileStorageService.IsCompleted(temp))
                    {
                        return _tempFilesCollection[path].Data;
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors here are neither logged nor rethrown; the message goes back to the caller
                // inside the response DTO.
                return new EntityResponseDto<FileDto>(exc.Message);
            }
        }
    }
}
