/*
 * Service operations for the options of a calculation-type programmable task: reading one option,
 * its file and the next free number, adding, updating, copying and deleting options or their
 * attached files, exporting a filtered page as a report, and building a filter for an option's
 * variables. The write operations share one order of steps: validate the input, load the owning
 * ProgrammableTask, refuse a task with no data area or one in the root data area, ask
 * UserRepository for edit rights on that area, write the option, then call Update on the task with
 * the caller's profile name, save it and map it to a ProgrammableTaskDto. Every public method logs
 * a failure through SystemLogRepository with a subsystem, an operation type and a message, and
 * then rethrows the same exception. All repositories are reached through the shared
 * _repositoryManager field.
 */
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;
using System.Linq.Expressions;

namespace WE.Services 
{
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Loads one option through the repository's own query and maps it to
        /// ProgrammableOptionDto. A missing record becomes an exception, which the catch logs with
        /// the key and rethrows.
        /// </summary>
        public async Task<EntityResponseDto<ProgrammableOptionDto>> GetProgrammableOptionAsync(Guid id)
        {
            try
            {
                var option = await _repositoryManager.ProgrammableOptionRepository.GetProgrammableOptionAsync(id);

                if (option is null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<ProgrammableOptionDto>(ServiceMapper.Mapper.Map<ProgrammableOptionDto>(option));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer /* Конструктор */, OperationType.Read, DebugLevel.ERROR /* Ошибка */, $"Получение варианта задания типа «Расчёт» {id}", ex);
                throw;
            }
        }
        /// <summary>
        /// Deletes several options at once and stamps the owning task as changed by the caller. An
        /// empty key array throws ArgumentException; a null array throws on ids.Length inside the
        /// try and is logged like any other failure.
        /// </summary>
        public async Task<ProgrammableTaskDto> DeleteProgrammableOptionsAsync(Guid[] ids, string userName)
        {
            try
            {
                // Only the first key is used to find the owning task; every other key must belong
                // to the same data area, so the rights checked on that area cover them all.
                if (ids.Length == 0)
                    throw new ArgumentException("Полученный список ключей пуст");

                // The owning task is found through an option key, not a task key, so an unknown
                // first key yields null and fails the data-area check below.
                ProgrammableTask? dbProgrammableTask = await _repositoryManager.ProgrammableOptionRepository.GetProgrammableTaskByOptionIdAsync(ids[0]);

                // A null task, a null FilialId and Guid.Empty all end here; past this line
                // dbProgrammableTask is known to be non-null, so the later dereferences are sound.
                if (dbProgrammableTask?.FilialId is null || dbProgrammableTask.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта последовательности к области данных");

                // Tasks in the root data area are refused before the rights query, so even a user
                // with edit rights there cannot change their options.
                if (dbProgrammableTask.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Удаление вариантов задания типа «Расчёт» корневой области данных запрещено");

                // Rights are asked for the task's data area, not per option; the ProfileName from
                // this result is what gets stamped on the changed rows.
                QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbProgrammableTask.FilialId);
                if (user is null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Each further key costs one more repository query. A key whose task lies in a
                // different data area throws the rights error; a key for which no task is found
                // passes this loop.
                foreach (var id in ids.Skip(1))
                {
                    ProgrammableTask? otherTask = await _repositoryManager.ProgrammableOptionRepository.GetProgrammableTaskByOptionIdAsync(id);
                    if (otherTask is not null && otherTask.FilialId != dbProgrammableTask.FilialId)
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // All keys, the first included, go to one DeleteAsync call only after every check
                // has passed, so a failed check deletes nothing here.
                await _repositoryManager.ProgrammableOptionRepository.DeleteAsync(ids);

                // The returned DTO is mapped from this in-memory task after its stamp is
                // refreshed, not from a fresh read.
                dbProgrammableTask.Update(user.ProfileName);
                await _repositoryManager.ProgrammableTaskRepository.UpdateAsync(dbProgrammableTask);

                return ServiceMapper.Mapper.Map<ProgrammableTaskDto>(dbProgrammableTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer /* Конструктор */, OperationType.Delete, DebugLevel.ERROR /* Ошибка */, "Удаление вариантов задания типа «Расчёт»", ex, userName);
                throw;
            }
        }
        /// <summary>
        /// Creates a new option under the task named in option.ProgrammableTaskId. The model and
        /// file checks run before any database read, so malformed input is rejected without
        /// touching the repositories.
        /// </summary>
        public async Task<ProgrammableTaskDto> AddProgrammableOptionAsync(ProgrammableOptionDto option, string userName)
        {
            try
            {
                // Num must be present and a zero task key counts as missing. option.Id is not
                // checked, because the new ProgrammableOption is built from individual fields.
                if (option is null || option.ProgrammableTaskId == Guid.Empty || option.Num is null)
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

                // Zero and negative penalties are both rejected, e.g. 0 and -1 fail.
                if (option.AllowablePenalty <= 0)
                    throw new ArgumentException("Допустимый штраф должен быть больше 0");

                // The file is optional: a null or zero-length FileData skips every file check and
                // Extension is then not looked at. The size limit is a length of 5,000,000, so
                // 5,000,000 passes and 5,000,001 fails; the extension must equal one of four
                // lowercase values exactly, dot included, so ".PDF" or "pdf" fail.
                if (option.FileData is not null && option.FileData.Length > 0)
                {
                    if (option.FileData.Length > 5000000) //5Мб
                        throw new Exception("Превышен максимальный размер файла 5Мб");

                    if (String.IsNullOrEmpty(option.Extension))
                        throw new Exception("Не удалось определить расширение файла");

                    if (option.Extension != ".pdf" &&
                       option.Extension != ".jpeg" &&
                       option.Extension != ".jpg" &&
                       option.Extension != ".png")
                        throw new Exception($"Неверное расширение файла {option.Extension}");
                }

                // The task's data area, read from the database, drives the rights check, not any
                // area value sent in the model.
                ProgrammableTask? dbProgrammableTask = await _repositoryManager.ProgrammableTaskRepository.GetAsync(option.ProgrammableTaskId);

                if (dbProgrammableTask?.FilialId is null || dbProgrammableTask.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта задания типа «Расчёт» к области данных");

                if (dbProgrammableTask.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Создание нового варианта задания типа «Расчёт» корневой области данных запрещено");

                QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbProgrammableTask.FilialId);
                if (user is null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The new option is stamped with the profile name from the rights result, not the
                // raw login passed in.
                await _repositoryManager.ProgrammableOptionRepository.AddAsync(new ProgrammableOption(option.Num, option.AllowablePenalty, option.ProgrammableTaskId, option.FileData, option.Extension, user.ProfileName));

                dbProgrammableTask.Update(user.ProfileName);
                await _repositoryManager.ProgrammableTaskRepository.UpdateAsync(dbProgrammableTask);

                return ServiceMapper.Mapper.Map<ProgrammableTaskDto>(dbProgrammableTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer /* Конструктор */, OperationType.Create, DebugLevel.ERROR /* Ошибка */, "Создание нового варианта задания типа «Расчёт»", ex, userName);
                throw;
            }
        }
        /// <summary>
        /// Updates an existing option. The option is found by option.Id, and the task it is stored
        /// under is the one used for the data-area and rights checks.
        /// </summary>
        public async Task<ProgrammableTaskDto> UpdateProgrammableOptionAsync(ProgrammableOptionDto option, string userName)
        {
            try
            {
                // Unlike creation, the task key is not checked here; it is compared with the
                // stored one further down instead.
                if (option is null || option.Num is null)
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

                if (option.AllowablePenalty <= 0)
                    throw new ArgumentException("Допустимый штраф должен быть больше 0");

                if (option.FileData is not null && option.FileData.Length > 0)
                {
                    if (option.FileData.Length > 5000000) //5Мб
                        throw new Exception("Превышен максимальный размер файла 5Мб");

                    if (String.IsNullOrEmpty(option.Extension))
                        throw new Exception("Не удалось определить расширение файла");

                    if (option.Extension != ".pdf" &&
                       option.Extension != ".jpeg" &&
                       option.Extension != ".jpg" &&
                       option.Extension != ".png")
                        throw new Exception($"Неверное расширение файла {option.Extension}");
                }

                // An option.Id that the repository cannot find ends in the not-found error.
                ProgrammableOption? dbProgrammableOption = await _repositoryManager.ProgrammableOptionRepository.GetAsync(option.Id);
                if (dbProgrammableOption is null)
                    throw new Exception("Запись не найдена");

                // An option cannot be moved to another task: with a stored task A and a model
                // naming task B the model is rejected as malformed.
                if (option.ProgrammableTaskId != dbProgrammableOption.ProgrammableTaskId)
                    throw new Exception("Полученная модель имеет некорректный формат");

                ProgrammableTask? dbProgrammableTask = await _repositoryManager.ProgrammableTaskRepository.GetAsync(dbProgrammableOption.ProgrammableTaskId);

                if (dbProgrammableTask?.FilialId is null || dbProgrammableTask.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта задания типа «Расчёт» к области данных");

                if (dbProgrammableTask.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Редактирование варианта задания типа «Расчёт» корневой области данных запрещено");

                QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbProgrammableTask.FilialId);
                if (user is null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // An empty FileData passes the file checks above and is handed to Update
                // unchanged, together with whatever Extension was sent.
                dbProgrammableOption.Update(option.Num, option.AllowablePenalty, option.FileData, option.Extension, user.ProfileName);
                await _repositoryManager.ProgrammableOptionRepository.UpdateAsync(dbProgrammableOption);

                dbProgrammableTask.Update(user.ProfileName);
                await _repositoryManager.ProgrammableTaskRepository.UpdateAsync(dbProgrammableTask);

                return ServiceMapper.Mapper.Map<ProgrammableTaskDto>(dbProgrammableTask);
            }
            catch (Exception ex) 
            {
                // option?.Id keeps the log call itself from throwing when the model was null.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer /* Конструктор */, OperationType.Update, DebugLevel.ERROR /* Ошибка */, $"Обновление варианта задания типа «Расчёт» {option?.Id}", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Returns the number the repository computes for the next option of the task, wrapped in
        /// SimpleResponseDto; no rights or task-existence check is done here.
        /// </summary>
        public async Task<SimpleResponseDto<int>> GetNextProgrammableOptionNumberAsync(Guid programmableTaskId)
        {
            try
            {
                var result = await _repositoryManager.ProgrammableOptionRepository.GetNextNumberAsync(programmableTaskId);
                return new SimpleResponseDto<int>(result);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer /* Конструктор */, OperationType.Read, DebugLevel.ERROR /* Ошибка */, "Получение следующего номера варианта задания типа «Расчёт»", ex);
                throw;
            }
        }
        /// <summary>
        /// Builds a report file from one page of the task's options. The same search object drives
        /// filter, sort and paging, with a 1-based page: page 3 with 20 rows skips 40 and takes 20.
        /// </summary>
        public async Task<FileDto> GetProgrammableOptionReportAsync(SearchTableDto search, Guid programmableId, string format, string template)
        {
            try
            {
                // The task name is read first and passed to the report generator alongside the
                // rows.
                string name = await _repositoryManager.ProgrammableTaskRepository.GetNameAsync(programmableId);

                var filterPredicate = GetProgrammableOptionSearchPredicate(search, programmableId);
                var sortOrder = GetProgrammableOptionOrderPredicate(search);

                var options = await _repositoryManager.ProgrammableOptionRepository.GetProgrammableOptionsAsync(filterPredicate, sortOrder, (search.page - 1) * search.rows, search.rows);

                // Entities are mapped to table DTOs before the generator sees them; format and
                // template pass straight through, and the same format is also set on the returned
                // FileDto.
                byte[] file = _reportGenerator.BuildProgrammableOptionReport(ServiceMapper.Mapper.Map<IReadOnlyList<ProgrammableOptionTableDto>>(options), name, format, template);
                return new FileDto("Варианты задания типа «Расчёт»", format, file);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer /* Конструктор */, OperationType.Read, DebugLevel.ERROR /* Ошибка */, "Экспорт справочника вариантов задания типа «Расчёт»", ex);
                throw;
            }
        }
        /// <summary>
        /// Creates a new option from an existing one: the source is named by option.Id, while Num,
        /// penalty and optionally the file come from the model, and the source's variables are
        /// copied onto the new option.
        /// </summary>
        public async Task<ProgrammableTaskDto> CopyProgrammableOptionAsync(ProgrammableOptionDto option, string currentUserLogin)
        {
            try
            {
                // Here option.Id is required as well, since it names the source option rather than
                // the new one.
                if (option is null || option.Id == Guid.Empty || option.ProgrammableTaskId == Guid.Empty || option.Num is null)
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

                if (option.AllowablePenalty <= 0)
                    throw new ArgumentException("Допустимый штраф должен быть больше 0");

                ProgrammableTask? dbProgrammableTask = await _repositoryManager.ProgrammableTaskRepository.GetAsync(option.ProgrammableTaskId);

                if (dbProgrammableTask?.FilialId is null || dbProgrammableTask.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта задания типа «Расчёт» к области данных");

                if (dbProgrammableTask.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Создание копии варианта задания типа «Расчёт» корневой области данных запрещено");

                QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, dbProgrammableTask.FilialId);
                if (user is null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The full data set of the source option is read synchronously, unlike the other
                // reads in this method; its Variables are enumerated below.
                var options = _repositoryManager.ProgrammableOptionRepository.GetProgrammableOptionsFullDataSet(new[] { option.Id });
                if (options.Count == 0)
                    throw new Exception("Запись не найдена");

                // The source must belong to the task named in the model, which is the task whose
                // data area and rights were checked above.
                if (options[0].ProgrammableTaskId != option.ProgrammableTaskId)
                    throw new Exception("Полученная модель имеет некорректный формат");

                // A file sent with the copy replaces the source's file and is checked as on
                // creation; with no file sent, the source's data and extension are reused as
                // stored, without the size and extension checks.
                if (option.FileData is not null && option.FileData.Length > 0)
                {
                    if (option.FileData.Length > 5000000) //5Мб
                        throw new Exception("Превышен максимальный размер файла 5Мб");

                    if (String.IsNullOrEmpty(option.Extension))
                        throw new Exception("Не удалось определить расширение файла");

                    if (option.Extension != ".pdf" &&
                       option.Extension != ".jpeg" &&
                       option.Extension != ".jpg" &&
                       option.Extension != ".png")
                        throw new Exception($"Неверное расширение файла {option.Extension}");
                }
                else
                {
                    option.FileData = options[0].FileData;
                    option.Extension = options[0].FileExtension;
                }

                // The task key comes from the stored source, which the check above already tied to
                // the model's task.
                var newOption = new ProgrammableOption(option.Num, option.AllowablePenalty, options[0].ProgrammableTaskId, option.FileData, option.Extension, user.ProfileName);
                // Each copied variable gets newOption.Id as its owner key, read after construction
                // and before AddAsync, so the variables attach to the copy and not to the source.
                foreach (var variable in options[0].Variables)
                {
                    // Name, Value, Description and ShowInTable are copied; the change stamp comes
                    // from the copying user's profile name.
                    newOption.Variables.Add(new ProgrammableVariable(variable.Name, variable.Value, variable.Description, variable.ShowInTable, newOption.Id, user.ProfileName));
                }
                await _repositoryManager.ProgrammableOptionRepository.AddAsync(newOption);

                dbProgrammableTask.Update(user.ProfileName);
                await _repositoryManager.ProgrammableTaskRepository.UpdateAsync(dbProgrammableTask);

                return ServiceMapper.Mapper.Map<ProgrammableTaskDto>(dbProgrammableTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer /* Конструктор */, OperationType.Copy, DebugLevel.ERROR /* Ошибка */, "Создание копии варианта задания типа «Расчёт»", ex, currentUserLogin);
                throw;
            }
        }
        /// <summary>
        /// Removes the attached files from several options while keeping the options themselves,
        /// then stamps the owning task.
        /// </summary>
        public async Task<ProgrammableTaskDto> DeleteProgrammableOptionFilesAsync(Guid[] ids, string currentUserLogin)
        {
            try
            {
                if (ids.Length == 0)
                    throw new ArgumentException("Полученный список ключей пуст");

                // Only the first key decides the owning task and the rights check; the other keys
                // must belong to the same data area.
                ProgrammableTask? dbProgrammableTask = await _repositoryManager.ProgrammableOptionRepository.GetProgrammableTaskByOptionIdAsync(ids[0]);

                if (dbProgrammableTask?.FilialId is null || dbProgrammableTask.FilialId == Guid.Empty)
                    throw new Exception("Не удалось определить принадлежность варианта последовательности к области данных");

                if (dbProgrammableTask.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Редактирование варианта задания типа «Расчёт» корневой области данных запрещено");

                QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(currentUserLogin, dbProgrammableTask.FilialId);
                if (user is null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Same area check as in deletion: each further key must lead to a task in the same
                // data area.
                foreach (var id in ids.Skip(1))
                {
                    ProgrammableTask? otherTask = await _repositoryManager.ProgrammableOptionRepository.GetProgrammableTaskByOptionIdAsync(id);
                    if (otherTask is not null && otherTask.FilialId != dbProgrammableTask.FilialId)
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Keys with no stored option drop out of the result; if none remain nothing is
                // written, yet the task is still stamped below.
                var options = _repositoryManager.ProgrammableOptionRepository.Get(ids);
                if (options.Count > 0)
                {
                    foreach (var option in options)
                    {
                        // DeleteFile is given the caller's profile name, as are the other entity
                        // changes in this file.
                        option.DeleteFile(user.ProfileName);
                    }

                    // All changed options are saved in one UpdateAsync call.
                    await _repositoryManager.ProgrammableOptionRepository.UpdateAsync(options);
                }

                dbProgrammableTask.Update(user.ProfileName);
                await _repositoryManager.ProgrammableTaskRepository.UpdateAsync(dbProgrammableTask);

                return ServiceMapper.Mapper.Map<ProgrammableTaskDto>(dbProgrammableTask);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer /* Конструктор */, OperationType.Delete, DebugLevel.ERROR /* Ошибка */, "Удаление файлов вариантов задания типа «Расчёт»", ex, currentUserLogin);
                throw;
            }
        }

        /// <summary>
        /// Synchronous read of one option's file; the FileDto carries the file record's own key, a
        /// fixed display name, the stored extension and the data.
        /// </summary>
        public FileDto GetProgrammableOptionFile(Guid id)
        {
            try
            {
                var file = _repositoryManager.ProgrammableOptionRepository.GetProgrammableOptionFileData(id);
                if (file is null)
                    throw new Exception("Запись не найдена");

                return new FileDto(file.Id, "Файл варианта задания типа Расчёт", file.Extension, file.Data);
            }
            catch (Exception ex)
            {
                _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer /* Конструктор */, OperationType.Read, DebugLevel.ERROR /* Ошибка */, "Получение файла варианта задания типа «Расчёт»", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the filter for the variables of one option: it restricts by option key, adds at
        /// most one text condition chosen by search_param, and then applies the date range on
        /// DateOfChange.
        /// </summary>
        private Expression<Func<ProgrammableVariable, bool>> GetProgrammableVariableSearchPredicate(SearchTableDto search, Guid programmableOptionId)
        {
            try
            {
                var filterPredicate = PredicateBuilder.True<ProgrammableVariable>();

                filterPredicate = filterPredicate.And(m => m.ProgrammableOptionId == programmableOptionId);

                // search_data is lowercased and trimmed in place on the caller's SearchTableDto,
                // so the caller sees the changed value afterwards. The lambdas capture search
                // itself and read search_data when the expression is evaluated.
                if (!String.IsNullOrEmpty(search.search_data))
                {
                    search.search_data = search.search_data.ToLower().Trim();
                    // Values 0 to 3 pick Name, Value, Description or UserHasChanged; any other
                    // value adds no text condition, e.g. search_param 7 with text filters nothing.
                    // Each branch lowercases the field for a case-insensitive substring match and
                    // skips rows whose field is null or empty. A text of only spaces becomes empty
                    // after Trim, and then every row with a non-empty value in the chosen field
                    // matches.
                    switch (search.search_param)
                    {
                        case 0:
                            filterPredicate = filterPredicate.And(m => !String.IsNullOrEmpty(m.Name) && m.Name.ToLower().Contains(search.search_data));
                            break;
                        case 1:
                            filterPredicate = filterPredicate.And(m => !String.IsNullOrEmpty(m.Value) && m.Value.ToLower().Contains(search.search_data));
                            break;
                        case 2:
                            filterPredicate = filterPredicate.And(m => !String.IsNullOrEmpty(m.Description) && m.Description.ToLower().Contains(search.search_data));
                            break;
                        case 3:
                            filterPredicate = filterPredicate.And(m => !String.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                    }
                }

                // The date range is applied even when there is no search text.
                filterPredicate = filterPredicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return filterPredicate;
            }
            catch
            {
                throw;
            }
        }
    }
}
