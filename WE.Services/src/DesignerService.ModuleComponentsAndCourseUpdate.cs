/*
 * Attaches components to a learning module and updates a course from a DTO, both through the
 * repository manager. Each operation loads its target record, refuses records of the root data
 * area, and checks the caller's rights to edit that record's data area. It then builds or changes
 * entities stamped with the caller's profile name and saves them. Any failure is written to the
 * system log under the matching operation type and rethrown, so callers still get the original
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;
using AutoMapper;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;

namespace WE.Services
{
    /// <inheritdoc cref="IDesignerService"/>
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <inheritdoc />
        public async Task AddComponentsToModuleAsync(string userName, Guid moduleid, Guid[] ids)
        {
            try
            {
                // An empty key list is refused before any repository call; like every other
                // failure here, it is logged by the catch below.
                if (ids.Length == 0) throw new ArgumentException("Полученный список ключей пуст");

                var module = await _repositoryManager.ModuleRepository.GetAsync(moduleid);
                if (module is null) throw new Exception("Запись не найдена");

                // Root-area modules may not be changed, and a module with no area (null or
                // Guid.Empty) cannot have its rights checked, so both cases stop before the rights
                // lookup.
                if (module.FilialId == ReferenceKeys.DataArea.Root) throw new Exception("Добавление компонентов в учебный модуль корневой области данных запрещено");
                if (module.FilialId is null || module.FilialId == Guid.Empty) throw new Exception("Не удалось определить принадлежность учебного модуля к области данных");
                
                var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, module.FilialId);
                // A missing rights record and a refusal are treated alike; rights.ProfileName
                // later stamps every new link and the module update.
                if (rights is null || !rights.Allowed) throw new Exception("У вас недостаточно прав для выполнения данной операции");
                
                // The module's own component type decides which link table the ids go into, so
                // every id is taken to be of that single type.
                switch (module.ComponentType)
                {
                    case ComponentType.Theory:

                        var moduleDocuments = new List<ModuleDocument>();
                        var moduleQuestions = new List<ModuleQuestion>();
                        foreach (var id in ids)
                        {
                            // Each theory id is a document, and all of its questions are linked
                            // too: a document with 3 questions gives 3 ModuleQuestion rows and one
                            // ModuleDocument with count 3.
                            var questionIds = await _repositoryManager.QuestionRepository.GetQuestionIdsAsync(id);
                            var count = 0;
                            foreach (var questionId in questionIds)
                            {
                                moduleQuestions.Add(new ModuleQuestion(moduleid, id, questionId, rights.ProfileName));
                                ++count;
                            }

                            // The count is the number of questions linked, so a document without
                            // questions is still linked, with count 0.
                            moduleDocuments.Add(new ModuleDocument(moduleid, id, count, rights.ProfileName));
                        }

                        // Documents and questions are saved in two separate calls; the document
                        // list is never empty here because ids was checked, while questions are
                        // saved only if any exist.
                        await _repositoryManager.ModuleDocumentRepository.AddAsync(moduleDocuments);
                        if (moduleQuestions.Count > 0)
                            await _repositoryManager.ModuleQuestionRepository.AddAsync(moduleQuestions);

                        break;

                    case ComponentType.Training:

                        var moduleTrainings = new List<ModuleTraining>();
                        foreach (var id in ids)
                        {
                            moduleTrainings.Add(new ModuleTraining(moduleid, id, rights.ProfileName));
                        }

                        await _repositoryManager.ModuleTrainingRepository.AddAsync(moduleTrainings);

                        break;
                    case ComponentType.SequenceTask:

                        var moduleSequence = new List<ModuleSequenceTask>();
                        foreach (var id in ids)
                        {
                            moduleSequence.Add(new ModuleSequenceTask(moduleid, id, rights.ProfileName));
                        }

                        await _repositoryManager.ModuleSequenceTaskRepository.AddAsync(moduleSequence);

                        break;

                    case ComponentType.CalculationTask:

                        var moduleProgrammableTask = new List<ModuleProgrammableTask>();
                        foreach (var id in ids)
                        {
                            moduleProgrammableTask.Add(new ModuleProgrammableTask(moduleid, id, rights.ProfileName));
                        }

                        await _repositoryManager.ModuleProgrammableTaskRepository.AddAsync(moduleProgrammableTask);

                        break;

                    // Any other component type throws before anything is saved, so the module is
                    // left untouched.
                    default:
                        throw new Exception("Не удалось определить тип компонентов модуля");
                }

                // The module is restamped only after its links are saved, so a failed save leaves
                // the module unchanged.
                module.Update(rights.ProfileName);
                await _repositoryManager.ModuleRepository.UpdateAsync(module);
            }
            catch (Exception ex)
            {
                // Logged as a create operation; the bare throw below keeps the original stack
                // trace.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.BackEnd, OperationType.Create,
                    DebugLevel.ERROR, "Добавление учебных единиц в учебный модуль", ex);
                
                throw;
            }
        }

        /// <inheritdoc />
        public async Task UpdateCourseAsync(CourseDto program, string userName)
        {
            try
            {
                // A null DTO is caught here, and the log message below uses program?.Id so the
                // message can still be built in that case.
                if (program is null || string.IsNullOrEmpty(program.Name) || program.TestingRegulationId is null)
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

                var course = await _repositoryManager.CourseRepository.GetAsync(program.Id);
                if (course is null) throw new Exception("Запись не найдена");

                if (course.FilialId == ReferenceKeys.DataArea.Root) throw new Exception("Редактирование учебного курса корневой области данных запрещено");

                var rights = await _repositoryManager.UserRepository
                    .GetRightsToEditFilialDataAsync(userName, course.FilialId);
                if (rights is null || !rights.Allowed) throw new Exception("У вас недостаточно прав для выполнения данной операции");
                // A user whose rights come from another data area may edit the course but may not
                // leave it marked as internal to a data area.
                if (rights.FilialId != course.FilialId && program.Internal) throw new Exception("У вас недостаточно прав для редактирования признака «Доступен только внутри области данных»");

                // The DTO items are converted to int and OR-ed into one flag set, so items 1 and 4
                // give 5. A null or empty list gives None, and an item Convert.ToInt32 cannot
                // convert throws.
                var requiredTestingValues = ControlComponents.None;
                if (program.RequiredTestingValues is not null)
                    foreach (var item in program.RequiredTestingValues)
                        requiredTestingValues = requiredTestingValues | (ControlComponents)Convert.ToInt32(item);

                var intermediateAttestationValues = ControlComponents.None;
                if (program.IntermediateAttestationValues is not null)
                    foreach (var item in program.IntermediateAttestationValues)
                        intermediateAttestationValues = intermediateAttestationValues | (ControlComponents)Convert.ToInt32(item);

                // The course's stored FilialId is passed back rather than a value from the DTO, so
                // an update cannot move a course to another data area.
                course.Update(program.Num, program.Name, 
                    program.TestingRegulationId, program.Internal, program.IncludeInControlAll, 
                    program.AvailableForLearning, program.ShowProtocol,
                    requiredTestingValues,
                    intermediateAttestationValues,
                    program.IntermediateAttestationBall, course.FilialId,
                    program.DepartmentId, rights.ProfileName);
                await _repositoryManager.CourseRepository.UpdateAsync(course);
            }
            catch (Exception ex)
            {
                // Logged as an update together with the user name, then rethrown.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.BackEnd, OperationType.Update,
                    DebugLevel.ERROR, $"Обновление учебного курса  {program?.Id}", ex, userName);

                throw;
            }
        }
    }
}
