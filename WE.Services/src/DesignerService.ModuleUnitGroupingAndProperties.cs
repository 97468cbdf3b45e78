/*
 * Handles designer-side edits on the components of a learning module: grouping and ungrouping
 * them, reading one component, toggling two document properties, removing a component, and
 * totalling item counts per module. Each public write first loads the owning module or course,
 * refuses the root data area and an unset area, then asks UserRepository for edit rights on that
 * area and passes the returned ProfileName into every change. Most operations dispatch on
 * ComponentType to one of four component repositories. After the component change, the owning
 * module or course gets Update(ProfileName) and is saved as a separate call. Failures in each
 * public or counting method are written to SystemLogRepository at DEBUG level and rethrown.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Loads the module's components through the repository that matches the module's own
        /// ComponentType, calls RemoveGrp on each with the caller's profile name, and saves the
        /// batch. It then calls Update on the module and saves it too.
        /// </summary>
        public async Task UngroupModuleUnitsAsync(Guid[] ids, string[] grps, Guid moduleid, string userName)
        {
            try
            {
                // Either list alone is enough; only both empty is refused. A null array fails on
                // Length instead and reaches the catch block like any other error.
                if (ids.Length == 0 && grps.Length == 0)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }
                var dbModule = await _repositoryManager.ModuleRepository.GetAsync(moduleid);
                if (dbModule == null)
                {
                    throw new Exception("Запись не найдена");
                }
                // The root data area is checked before the unset one, so a module in the root area
                // gets the root-specific message.
                if (dbModule.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование объёма контроля для компонентов учебного модуля корневой области данных запрещено");
                }
                if (dbModule.FilialId == null || dbModule.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность учебного модуля к области данных");
                }
                // Rights are asked for the module's own data area, and the returned ProfileName is
                // what every later component and module change receives.
                QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbModule.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
                // The module's stored ComponentType, not a caller argument, picks which of the
                // four repositories holds the components; any other value throws before anything
                // is changed.
                switch (dbModule.ComponentType)
                {
                    case ComponentType.Theory:
                        // The repository receives both key lists and the loop edits whatever it
                        // returns, so an empty result saves an empty batch and the module is still
                        // updated.
                        IReadOnlyList<ModuleDocument> moduleDocuments = await _repositoryManager.ModuleDocumentRepository.GetModuleDocumentsAsync(moduleid, ids, grps);
                        foreach (var doc in moduleDocuments)
                        {
                            doc.RemoveGrp(user.ProfileName);
                        }
                        await _repositoryManager.ModuleDocumentRepository.UpdateAsync(moduleDocuments);
                        break;
                    case ComponentType.Training:
                        IReadOnlyList<ModuleTraining> moduleTrainings = await _repositoryManager.ModuleTrainingRepository.GetModuleTrainingsAsync(moduleid, ids, grps);
                        foreach (var doc in moduleTrainings)
                        {
                            doc.RemoveGrp(user.ProfileName);
                        }
                        await _repositoryManager.ModuleTrainingRepository.UpdateAsync(moduleTrainings);
                        break;
                    case ComponentType.SequenceTask:
                        IReadOnlyList<ModuleSequenceTask> moduleExercises = await _repositoryManager.ModuleSequenceTaskRepository.GetModuleSequenceTasksAsync(moduleid, ids, grps);
                        foreach (var doc in moduleExercises)
                        {
                            doc.RemoveGrp(user.ProfileName);
                        }
                        await _repositoryManager.ModuleSequenceTaskRepository.UpdateAsync(moduleExercises);
                        break;
                    case ComponentType.CalculationTask:
                        IReadOnlyList<ModuleProgrammableTask> moduleProgrammableTasks = await _repositoryManager.ModuleProgrammableTaskRepository.GetModuleProgrammableTasksAsync(moduleid, ids, grps);
                        foreach (var doc in moduleProgrammableTasks)
                        {
                            doc.RemoveGrp(user.ProfileName);
                        }
                        await _repositoryManager.ModuleProgrammableTaskRepository.UpdateAsync(moduleProgrammableTasks);
                        break;
                    default:
                        throw new Exception("Не удалось определить тип компонентов модуля");
                }
                // Update(ProfileName) is called on the module and the module is saved, even though
                // only its components were changed.
                dbModule.Update(user.ProfileName);
                await _repositoryManager.ModuleRepository.UpdateAsync(dbModule);
            }
            catch (Exception ex)
            {
                // throw; rethrows the original exception with its stack trace; if the log write
                // itself throws, that exception replaces the original.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Center, OperationType.Update, DebugLevel.DEBUG, $"Разгруппировка компонентов модуля {moduleid}", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Same flow and checks as the ungroup method, but each component the repository returns
        /// for ids and grps gets SetGrp with grpName and the caller's profile name.
        /// </summary>
        public async Task GroupModuleUnitsAsync(Guid[] ids, string[] grps, Guid moduleid, string grpName, string userName)
        {
            try
            {
                if (ids.Length == 0 && grps.Length == 0)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }
                // The group name is checked before any database access; null and empty are
                // refused, but a whitespace-only name passes.
                if (string.IsNullOrEmpty(grpName))
                {
                    throw new ArgumentException("Некорректно задано наименование группы");
                }
                var dbModule = await _repositoryManager.ModuleRepository.GetAsync(moduleid);
                if (dbModule == null)
                {
                    throw new Exception("Запись не найдена");
                }
                if (dbModule.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование объёма контроля для компонентов учебного модуля корневой области данных запрещено");
                }
                if (dbModule.FilialId == null || dbModule.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность учебного модуля к области данных");
                }
                QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbModule.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
                switch (dbModule.ComponentType)
                {
                    case ComponentType.Theory:
                        IReadOnlyList<ModuleDocument> moduleDocuments = await _repositoryManager.ModuleDocumentRepository.GetModuleDocumentsAsync(moduleid, ids, grps);
                        foreach (var doc in moduleDocuments)
                        {
                            doc.SetGrp(grpName, user.ProfileName);
                        }
                        await _repositoryManager.ModuleDocumentRepository.UpdateAsync(moduleDocuments);
                        break;
                    case ComponentType.Training:
                        IReadOnlyList<ModuleTraining> moduleTrainings = await _repositoryManager.ModuleTrainingRepository.GetModuleTrainingsAsync(moduleid, ids, grps);
                        foreach (var doc in moduleTrainings)
                        {
                            doc.SetGrp(grpName, user.ProfileName);
                        }
                        await _repositoryManager.ModuleTrainingRepository.UpdateAsync(moduleTrainings);
                        break;
                    case ComponentType.SequenceTask:
                        IReadOnlyList<ModuleSequenceTask> moduleExercises = await _repositoryManager.ModuleSequenceTaskRepository.GetModuleSequenceTasksAsync(moduleid, ids, grps);
                        foreach (var doc in moduleExercises)
                        {
                            doc.SetGrp(grpName, user.ProfileName);
                        }
                        await _repositoryManager.ModuleSequenceTaskRepository.UpdateAsync(moduleExercises);
                        break;
                    case ComponentType.CalculationTask:
                        IReadOnlyList<ModuleProgrammableTask> moduleProgrammableTasks = await _repositoryManager.ModuleProgrammableTaskRepository.GetModuleProgrammableTasksAsync(moduleid, ids, grps);
                        foreach (var doc in moduleProgrammableTasks)
                        {
                            doc.SetGrp(grpName, user.ProfileName);
                        }
                        await _repositoryManager.ModuleProgrammableTaskRepository.UpdateAsync(moduleProgrammableTasks);
                        break;
                    default:
                        throw new Exception("Не удалось определить тип компонентов модуля");
                }
                dbModule.Update(user.ProfileName);
                await _repositoryManager.ModuleRepository.UpdateAsync(dbModule);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Center, OperationType.Update, DebugLevel.DEBUG, $"Группировка компонентов модуля {moduleid}", ex, userName);
                throw;
            }
        }
        /// <summary>
        /// Looks up only the module's ComponentType and delegates to the overload below. Both
        /// overloads log and rethrow, so one failure inside that overload is logged twice, once
        /// there and once here.
        /// </summary>
        private async Task<int[]> GetTotalItemsInTestByModuleCountAsync(Guid moduleid)
        {
            try
            {
                ComponentType componentType = await _repositoryManager.ModuleRepository.GetComponentTypeAsync(moduleid);
                return await GetTotalItemsInTestByModuleCountAsync(moduleid, componentType);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Center, OperationType.Read, DebugLevel.DEBUG, "Получение общего количества и количества элементов, выбранных в тест, по модулю", ex, null);
                throw;
            }
        }

        /// <summary>
        /// Returns a two-element array: index 0 is the summed TotalItemCount and index 1 the summed
        /// ItemsInTest, taken after grouped components were collapsed into one row per group.
        /// </summary>
        private async Task<int[]> GetTotalItemsInTestByModuleCountAsync(Guid moduleid, ComponentType componentType)
        {
            try
            {
                // Starts empty, but every branch of the switch either replaces it or throws.
                var moduleUnitDetails = new List<QmModuleComponent>();
                switch (componentType)
                {
                    case ComponentType.Theory:
                        // Theory rows are converted with the mapper. The other three branches cast
                        // the repository result directly, so at run time it must already be a
                        // List<QmModuleComponent> for the cast to succeed.
                        moduleUnitDetails = ServiceMapper.Mapper.Map<List<QmModuleComponent>>(await _repositoryManager.ModuleDocumentRepository.GetModuleDocumentsAsync(moduleid));
                        break;
                    case ComponentType.Training:
                        moduleUnitDetails = (List<QmModuleComponent>?)await _repositoryManager.ModuleTrainingRepository.GetModuleTrainingsAsync(moduleid);
                        break;
                    case ComponentType.SequenceTask:
                        moduleUnitDetails = (List<QmModuleComponent>?)await _repositoryManager.ModuleSequenceTaskRepository.GetModuleSequenceTasksAsync(moduleid);
                        break;
                    case ComponentType.CalculationTask:
                        moduleUnitDetails = (List<QmModuleComponent>?)await _repositoryManager.ModuleProgrammableTaskRepository.GetModuleProgrammableTasksAsync(moduleid);
                        break;
                    default:
                        throw new Exception("Не удалось определить тип компонентов модуля");
                }
                // Collapsing groups first changes ItemsInTest: a group contributes its first
                // member's ItemsInTest once, not the sum over its members. Example: two items in
                // one group with totals 5 and 3 and in-test 2 and 3, plus an ungrouped item with 4
                // and 1, give {12, 3} rather than {12, 6}.
                _groupedModuleUnitBaseInfo(moduleUnitDetails);
                int totalItemCount = 0;
                int itemsInTestCount = 0;
                foreach (var item in moduleUnitDetails)
                {
                    totalItemCount += item.TotalItemCount;
                    itemsInTestCount += item.ItemsInTest;
                }
                return new[] { totalItemCount, itemsInTestCount };
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Center, OperationType.Read, DebugLevel.DEBUG, "Получение общего количества и количества элементов, выбранных в тест, по модулю", ex, null);
                throw;
            }
        }

        /// <summary>
        /// Rewrites the list in place so that each non-empty Grp is represented by one summary row.
        /// That row's TotalItemCount is the group's sum, its ItemsInTest comes from the group's
        /// first member in list order, and its Grp is the group name. Rows with a null or empty Grp
        /// pass through untouched.
        /// </summary>
        private void _groupedModuleUnitBaseInfo(List<QmModuleComponent> moduleUnitDetails)
        {
            // GroupBy reads the whole filtered list before yielding its first group, so appending
            // summaries to the same list during AddRange does not disturb the enumeration.
            // FirstOrDefault never returns null here because every group has at least one member.
            moduleUnitDetails.AddRange(
            moduleUnitDetails
                .Where(m => !string.IsNullOrEmpty(m.Grp))
                .GroupBy(m => m.Grp)
                .Select(m => new { First = m.FirstOrDefault(), TotalItemCount = m.Sum(i => i.TotalItemCount) })
                .Select(m => new QmModuleComponent(Guid.NewGuid(), m.First.Grp, m.First.ItemsInTest, m.TotalItemCount)));

            // The appended summaries take Guid.NewGuid() as their Id and keep an empty ComponentId,
            // so this pass removes the grouped items and keeps the summaries that stand for them.
            moduleUnitDetails.RemoveAll(m => !string.IsNullOrEmpty(m.Grp) && m.ComponentId != Guid.Empty);
        }

        #region Компоненты модуля
        /// <summary>
        /// Reads one component by module and unit id from the repository chosen by the
        /// caller-supplied componentType, not the module's stored type. No rights check is made,
        /// and the error log entry carries no user name.
        /// </summary>
        public async Task<EntityResponseDto<ModuleComponentDto>> GetModuleUnitAsync(Guid moduleid, Guid unitid, ComponentType componentType)
        {
            try
            {
                QmModuleComponent? result = null;
                switch (componentType)
                {
                    case ComponentType.Theory:
                        result = await _repositoryManager.ModuleDocumentRepository.GetModuleDocumentAsync(moduleid, unitid);
                        break;
                    case ComponentType.Training:
                        result = await _repositoryManager.ModuleTrainingRepository.GetModuleTrainingAsync(moduleid, unitid);
                        break;
                    case ComponentType.SequenceTask:
                        result = await _repositoryManager.ModuleSequenceTaskRepository.GetModuleSequenceTaskAsync(moduleid, unitid);
                        break;
                    case ComponentType.CalculationTask:
                        result = await _repositoryManager.ModuleProgrammableTaskRepository.GetModuleProgrammableTaskAsync(moduleid, unitid);
                        break;
                    default:
                        throw new Exception("Не удалось определить тип компонентов модуля");
                }
                // A missing row throws rather than returning an empty response, so callers see a
                // logged error for unknown ids.
                if (result == null)
                {
                    throw new Exception("Запись не найдена");
                }

                return new EntityResponseDto<ModuleComponentDto>(ServiceMapper.Mapper.Map<ModuleComponentDto>(result));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Center, OperationType.Read, DebugLevel.DEBUG, "Получение учебной единицы модуля", ex, null);
                throw;
            }
        }

        /// <summary>
        /// Requires edit rights on the course's data area and, through EnsureModuleEditRightsAsync,
        /// on the module's area too. The unit is always read from ModuleDocumentRepository whatever
        /// the module's component type, and the course, not the module, gets Update and is saved
        /// afterwards.
        /// </summary>
        public async Task UpdateAllowTrialQuestionPropertyAsync(Guid programid, Guid moduleid, Guid unitid, bool ischecked, string userName)
        {
            try
            {
                var dbProg = await _repositoryManager.CourseRepository.GetAsync(programid);
                if (dbProg == null)
                {
                    throw new Exception("Запись не найдена");
                }
                if (dbProg.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование учебного курса корневой области данных запрещено");
                }
                if (dbProg.FilialId == null || dbProg.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность учебного курса к области данных");
                }
                QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbProg.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Runs after the course checks because it reuses the course's FilialId to skip a
                // second rights lookup when the course and module share an area.
                await EnsureModuleEditRightsAsync(moduleid, dbProg.FilialId, userName);

                var dbModuleDoc = await _repositoryManager.ModuleDocumentRepository.GetAsync(moduleid, unitid);
                if (dbModuleDoc == null)
                {
                    throw new Exception("Запись не найдена");
                }
                dbModuleDoc.SetAllowTrialQuestion(ischecked, user.ProfileName);
                await _repositoryManager.ModuleDocumentRepository.UpdateAsync(dbModuleDoc);
                dbProg.Update(user.ProfileName);
                await _repositoryManager.CourseRepository.UpdateAsync(dbProg);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Center, OperationType.Update, DebugLevel.DEBUG, "Обновление свойства «Разрешать пробные задания» учебной единицы модуля", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Same checks and save order as the trial-question method above; only the property set on
        /// the document differs.
        /// </summary>
        public async Task UpdateStudyDocPartsPropertyAsync(Guid programid, Guid moduleid, Guid unitid, bool ischecked, string userName)
        {
            try
            {
                var dbProg = await _repositoryManager.CourseRepository.GetAsync(programid);
                if (dbProg == null)
                {
                    throw new Exception("Запись не найдена");
                }
                if (dbProg.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование учебного курса корневой области данных запрещено");
                }
                if (dbProg.FilialId == null || dbProg.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность учебного курса к области данных");
                }
                QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbProg.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                await EnsureModuleEditRightsAsync(moduleid, dbProg.FilialId, userName);

                var dbModuleDoc = await _repositoryManager.ModuleDocumentRepository.GetAsync(moduleid, unitid);
                if (dbModuleDoc == null)
                {
                    throw new Exception("Запись не найдена");
                }
                dbModuleDoc.SetStudyDocParts(ischecked, user.ProfileName);
                await _repositoryManager.ModuleDocumentRepository.UpdateAsync(dbModuleDoc);
                dbProg.Update(user.ProfileName);
                await _repositoryManager.CourseRepository.UpdateAsync(dbProg);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Center, OperationType.Update, DebugLevel.DEBUG, "Обновление свойства «Изучать документ частями» учебной единицы модуля", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// When the module lives in the same data area as the already-checked course, it returns at
        /// once and relies on the course's rights result. Otherwise it demands rights on the
        /// module's own area. It does not refuse the root area itself, so a root-area module in a
        /// different area from the course is judged only by the rights lookup.
        /// </summary>
        private async Task EnsureModuleEditRightsAsync(Guid moduleid, Guid? checkedFilialId, string userName)
        {
            var dbModule = await _repositoryManager.ModuleRepository.GetAsync(moduleid);
            if (dbModule == null)
            {
                throw new Exception("Запись не найдена");
            }
            // With Guid? equality two nulls would match, but both callers throw on a null course
            // area before reaching this point.
            if (dbModule.FilialId == checkedFilialId)
            {
                return;
            }
            if (dbModule.FilialId == null || dbModule.FilialId == Guid.Empty)
            {
                throw new Exception("Не удалось определить принадлежность учебного модуля к области данных");
            }
            QmUserRights moduleRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbModule.FilialId);
            if (moduleRights == null || !moduleRights.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }
        }

        /// <summary>
        /// Checks the unset data area before the root one, the reverse of the grouping methods,
        /// then removes the unit through the repository that matches the module's ComponentType and
        /// saves the module.
        /// </summary>
        public async Task DeleteUnitFromProgramModuleAsync(Guid unitid, Guid moduleid, string userName)
        {
            try
            {
                var dbModule = await _repositoryManager.ModuleRepository.GetAsync(moduleid);
                if (dbModule == null)
                {
                    throw new Exception("Запись не найдена");
                }
                if (dbModule.FilialId == null || dbModule.FilialId == Guid.Empty)
                {
                    throw new Exception("Не удалось определить принадлежность учебного модуля к области данных");
                }
                if (dbModule.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Удаление компонента из учебного модуля корневой области данных запрещено");
                }
                QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbModule.FilialId);
                if (user == null || !user.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
                switch (dbModule.ComponentType)
                {
                    case ComponentType.Theory:
                        // For theory units, entries in ModuleQuestionRepository keyed by the same
                        // module and unit ids are deleted before the document row; the other types
                        // need a single delete.
                        await _repositoryManager.ModuleQuestionRepository.DeleteAsync(moduleid, unitid);
                        await _repositoryManager.ModuleDocumentRepository.DeleteAsync(moduleid, unitid);
                        break;
                    case ComponentType.Training:
                        await _repositoryManager.ModuleTrainingRepository.DeleteAsync(moduleid, unitid);
                        break;
                    case ComponentType.SequenceTask:
                        await _repositoryManager.ModuleSequenceTaskRepository.DeleteAsync(moduleid, unitid);
                        break;
                    case ComponentType.CalculationTask:
                        await _repositoryManager.ModuleProgrammableTaskRepository.DeleteAsync(moduleid, unitid);
                        break;
                    default:
                        throw new Exception("Не удалось определить тип компонентов модуля");
                }
                dbModule.Update(user.ProfileName);
                await _repositoryManager.ModuleRepository.UpdateAsync(dbModule);
            }
            catch (Exception ex)
            {
                // Logged as a Delete operation, unlike the Update-typed entries of the other write
                // methods.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Center, OperationType.Delete, DebugLevel.DEBUG, "Исключение учебной единицы из модуля", ex, userName);
                throw;
            }
        }
        #endregion
    }
}
