/*
 * Handles the «Расчёт» programmable tasks of the designer service: creating, editing and deleting
 * tasks, replacing their algorithm text, issuing the next task number, exporting reports, and
 * paging or autocompleting a task's options. The editing methods first validate the input and load
 * the stored entity through the repository manager. They then refuse the root data area and check
 * the user's edit rights for the task's data area before changing the entity and saving it through
 * the repository. Every public method's catch block writes the failure to the system log under
 * DesignerService and rethrows it. Option listing builds a LINQ filter expression and an ordering
 * function from a SearchTableDto through two private helpers, and the same pair drives both the
 * record count and the page query.
 */
#region << Using >>

using System.Linq.Expressions;
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Core.QueryModels.Base;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;

#endregion

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
    #region << Public Methods >>

    /// <summary>
    /// Deletes a batch of tasks that belong to one data area and returns DTOs mapped from the
    /// entities loaded before deletion, so callers still get the removed records' data.
    /// </summary>
    public async Task<IReadOnlyList<ProgrammableTaskDto>> DeleteProgrammableTasksAsync(Guid[] ids, string userName)
    {
        try
        {
            #region Подготовка

            // An empty key array is rejected before any repository call is made.
            if (ids.Length == 0)
            {
                throw new ArgumentException("Полученный список ключей пуст");
            }

            var programmables = await _repositoryManager.ProgrammableTaskRepository.GetProgrammableTasksAsync(ids);

            if (programmables.Count == 0)
            {
                throw new Exception("Записи не найдены");
            }

            // Grouping by FilialId must give exactly one group, so a batch that mixes data areas
            // is refused as a whole instead of being partly deleted.
            if (programmables
                .GroupBy(m => m.FilialId)
                .Count() != 1)
            {
                throw new Exception(
                    "Операция множественного удаления доступна для записей, относящихся к одной области данных");
            }

            // Because every loaded record shares one FilialId at this point, the first element
            // stands for the whole batch in the root check and the rights check.
            var filialId = programmables[0].FilialId;

            if (filialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Удаление заданий типа «Расчёт» корневой области данных запрещено");
            }

            #endregion

            #region Проверка доступа

            // Rights are looked up for the batch's data area. A null result is treated the same as
            // a denial.
            var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);

            if (rights == null || !rights.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            #endregion

            #region Удаление

            await _repositoryManager.ProgrammableTaskRepository.DeleteAsync(ids);

            #endregion

            #region Возвращаем удалённые записи

            // The mapping uses the list loaded before DeleteAsync, not a fresh read, since the
            // rows no longer exist.
            return ServiceMapper.Mapper.Map<IReadOnlyList<ProgrammableTaskDto>>(programmables);

            #endregion
        }
        #region << Исключения >>
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                OperationType.Delete, DebugLevel.ERROR,
                "Удаление заданий типа «Расчёт»", ex, userName);
            // Rethrowing with a bare throw keeps the original stack trace after the error has been
            // logged together with the user name.
            throw;
        }
        #endregion
    }

    #region << Management Methods >>

    /// <summary>
    /// Creates a task in the caller's permitted data area. The owner recorded on the new entity is
    /// the profile name from the rights lookup, not the raw userName.
    /// </summary>
    public async Task AddProgrammableTaskAsync(ProgrammableTaskDto data, string userName)
    {
        try
        {
            #region Проверка полученной модели

            // Name is the only field required here. Num and Internal are passed to the entity as
            // given.
            if (data == null || string.IsNullOrEmpty(data.Name))
            {
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            }

            #endregion

            #region Проверка доступа

            // This first root check only catches an explicit root FilialId. A null FilialId passes
            // here and is resolved after the rights lookup.
            if (data.FilialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Создание нового задания типа «Расчёт» корневой области данных запрещено");
            }

            var rights =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, data.FilialId);

            if (rights == null || !rights.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // When no data area is given, the task goes into the user's own area from the rights
            // result. The root check is repeated because that resolved area may itself be root.
            if (data.FilialId == null)
            {
                data.FilialId = rights.FilialId;

                if (data.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание нового задания типа «Расчёт» корневой области данных запрещено");
                }
            }

            #endregion

            #region Проверка прав на признак «Доступен только внутри области данных»

            // Only a user whose own area equals the task's area may set Internal. For example,
            // rights.FilialId A with data.FilialId B and Internal true is refused. A FilialId
            // filled in above always equals rights.FilialId, so it passes.
            if (rights.FilialId != data.FilialId && data.Internal)
            {
                throw new Exception("У вас недостаточно прав для установки признака «Доступен только внутри области данных»");
            }

            #endregion

            #region Создание новой записи

            var programmable = new ProgrammableTask(data.Num, data.Name, data.Internal,
                data.FilialId, rights.ProfileName);

            #endregion

            #region Сохранение новой записи

            await _repositoryManager.ProgrammableTaskRepository.AddAsync(programmable);

            #endregion
        }
        #region << Исключения >>
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                OperationType.Create, DebugLevel.ERROR,
                "Создание нового задания типа «Расчёт»", ex, userName);
            throw;
        }
        #endregion
    }

    /// <summary>
    /// Updates the number, name and Internal flag of an existing task. Access is decided by the
    /// stored record, not by the incoming DTO.
    /// </summary>
    public async Task UpdateProgrammableTaskAsync(ProgrammableTaskDto data, string userName)
    {
        try
        {
            #region Проверка полученной модели

            if (data == null || string.IsNullOrEmpty(data.Name))
            {
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            }

            #endregion

            #region Поиск записи БД

            var dbProgrammableTask = await _repositoryManager.ProgrammableTaskRepository.GetAsync(data.Id);

            if (dbProgrammableTask == null)
            {
                throw new Exception("Запись не найдена");
            }

            #endregion

            #region Проверка доступа

            // The root and rights checks use dbProgrammableTask.FilialId, so a DTO carrying a
            // different FilialId cannot widen access.
            if (dbProgrammableTask.FilialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Редактирование задания типа «Расчёт» корневой области данных запрещено");
            }

            var rights =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                    dbProgrammableTask.FilialId);

            if (rights == null || !rights.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            #endregion

            #region Проверка прав на признак «Доступен только внутри области данных»

            // This is the same own-area rule as in creation, applied against the stored area.
            // Clearing Internal is allowed to any user with edit rights, but setting it is not.
            if (rights.FilialId != dbProgrammableTask.FilialId && data.Internal)
            {
                throw new Exception("У вас недостаточно прав для редактирования признака «Доступен только внутри области данных»");
            }

            #endregion

            #region Обновление записи

            // The stored FilialId is passed back unchanged, so an update never moves a task to
            // another data area.
            dbProgrammableTask.Update(data.Num, data.Name, data.Internal, dbProgrammableTask.FilialId,
                rights.ProfileName);

            #endregion

            #region Сохранение обновлённой записи

            await _repositoryManager.ProgrammableTaskRepository.UpdateAsync(dbProgrammableTask);

            #endregion
        }
        #region << Исключения >>
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                OperationType.Update, DebugLevel.ERROR,
                $"Обновление задания типа «Расчёт» {data?.Id}", ex, userName);
            throw;
        }
        #endregion
    }

    /// <summary>
    /// Replaces only the algorithm text of a task after the same root and rights checks as
    /// UpdateProgrammableTaskAsync. It returns the saved entity mapped to a DTO, so the caller sees
    /// the values set by Update.
    /// </summary>
    public async Task<ProgrammableTaskDto> UpdateProgrammableTaskAlgorithmAsync(Guid id, string algorithm,
        string userName)
    {
        try
        {
            #region Поиск записи БД

            var dbProgrammableTask = await _repositoryManager.ProgrammableTaskRepository.GetAsync(id);

            if (dbProgrammableTask == null)
            {
                throw new Exception("Запись не найдена");
            }

            #endregion

            #region Проверка доступа

            if (dbProgrammableTask.FilialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Редактирование задания типа «Расчёт» корневой области данных запрещено");
            }

            var rights =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                    dbProgrammableTask.FilialId);

            if (rights == null || !rights.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            #endregion

            #region Обновление записи

            // This overload of Update takes only the algorithm and the editing profile name. The
            // number, name, flag and area stay as stored.
            dbProgrammableTask.Update(algorithm, rights.ProfileName);

            #endregion

            #region Сохранение обновлённой записи

            await _repositoryManager.ProgrammableTaskRepository.UpdateAsync(dbProgrammableTask);

            #endregion

            #region Возвращаем обновлённую запись

            return ServiceMapper.Mapper.Map<ProgrammableTaskDto>(dbProgrammableTask);

            #endregion
        }
        #region << Исключения >>
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                OperationType.Update, DebugLevel.ERROR,
                $"Обновление алгоритма задания типа «Расчёт» {id}", ex, userName);
            throw;
        }
        #endregion
    }

    /// <summary>
    /// Wraps the repository's next number for the given data area in a SimpleResponseDto. A null
    /// filialId is passed through unchanged, and no rights check is made.
    /// </summary>
    public async Task<SimpleResponseDto<int>> GetNextProgrammableTaskNumberAsync(Guid? filialId)
    {
        try
        {
            return new SimpleResponseDto<int>(await _repositoryManager.ProgrammableTaskRepository.GetNextNumberAsync(filialId));
        }
        #region << Исключения >>
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                OperationType.Read, DebugLevel.ERROR,
                "Получение следующего номера задания типа «Расчёт»", ex);
            throw;
        }
        #endregion
    }

    #endregion

    #region << Report >>

    /// <summary>
    /// Exports one page of the task list, not the whole list, in the requested format and template.
    /// The rows are limited by the data area found for userName.
    /// </summary>
    public async Task<FileDto> GetProgrammableTaskReportAsync(SearchTableDto search, string userName,
        string format, string template)
    {
        try
        {
            #region Расчет переменных для отчета

            // The user's FilialId is looked up and handed to the search predicate builder together
            // with the search settings.
            var filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

            var predicate = GetProgrammableTaskSearchPredicate(search, filialId);

            var orderBy = GetProgrammableTaskOrderPredicate(search);

            #endregion

            #region Получение данных для отчета

            // Page numbers start at 1. For example, page 3 with 20 rows skips 40 records and takes
            // the next 20.
            var programmableTaskList = await _repositoryManager.ProgrammableTaskRepository
                .GetProgrammableTasksAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

            #endregion

            #region Создаем отчет

            var memoryStream = _reportGenerator.BuildProgrammableTaskReport(
                ServiceMapper.Mapper.Map<IReadOnlyList<ProgrammableTaskTableDto>>(programmableTaskList),
                format, template);

            #endregion

            // The returned file carries a fixed display title, with the format and stream produced
            // by the report generator.
            return new FileDto("Задания типа «Расчёт»", format, memoryStream);
        }
        #region << Исключения >>
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                OperationType.Read, DebugLevel.ERROR,
                "Экспорт справочника заданий типа «Расчёт»", ex);
            throw;
        }
        #endregion
    }

    /// <summary>
    /// Exports a task's algorithm as a report with one row per text line, titled with the task
    /// name. Unlike the other exports it performs no rights check.
    /// </summary>
    public async Task<FileDto> GetProgrammableTaskAlgorithmReportAsync(Guid id, string format,
        string template)
    {
        try
        {
            #region Поиск записи БД

            var dbProgrammableTask = await _repositoryManager.ProgrammableTaskRepository.GetAsync(id);

            if (dbProgrammableTask == null)
            {
                throw new Exception("Запись не найдена");
            }

            #endregion

            #region Расчет переменных для отчета

            var algorithm = new List<NameDto>();

            // A null, empty or whitespace-only algorithm leaves the list empty, so the report is
            // built with no rows rather than failing.
            if (!string.IsNullOrWhiteSpace(dbProgrammableTask.Algorithm))
            {
                // The text is split on "\n" only, so a trailing newline gives a last empty row.
                // For example, "a\nb\n" becomes three rows: "a", "b" and "". Any "\r" stays at the
                // end of its row.
                algorithm = dbProgrammableTask.Algorithm.Split("\n")
                    .Select(x => new NameDto()
                    {
                        Name = x
                    })
                    .ToList();
            }

            #endregion

            #region Создаем отчет

            var memoryStream = _reportGenerator.BuildProgrammableTaskAlgorithmReport(algorithm,
                dbProgrammableTask.Name, format, template);

            #endregion

            return new FileDto("Алгоритм задания типа «Расчёт»", format, memoryStream);
        }
        #region << Исключения >>
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                OperationType.Read, DebugLevel.ERROR,
                "Экспорт алгоритма задания типа «Расчёт»", ex);
            throw;
        }
        #endregion
    }
    #endregion

    #endregion

    #region << Private Methods >>
    #region Page Operations
    /// <summary>
    /// Builds the filter expression for one task's option list. It starts from an always-true
    /// predicate and appends AND conditions, so each branch below only narrows the result.
    /// </summary>
    private Expression<Func<ProgrammableOption, bool>> GetProgrammableOptionSearchPredicate(
        SearchTableDto search, Guid programmableId)
    {
        try
        {
            var predicate = PredicateBuilder.True<ProgrammableOption>();

            #region ProgrammableTaskId

            // Options of other tasks are always excluded, whatever the search text.
            predicate = predicate.And(m => m.ProgrammableTaskId == programmableId);

            #endregion

            #region Поиск

            if (!string.IsNullOrEmpty(search.search_data))
            {
                // The search text is lowercased and trimmed in place on the caller's
                // SearchTableDto, so later reads of search_data see the normalized value.
                search.search_data = search.search_data.ToLower().Trim();

                switch (search.search_param)
                {
                    // По номеру
                    case 0:
                        // Text that does not parse as an integer adds no condition, so a
                        // non-numeric search by number returns every option of the task.
                        if (int.TryParse(search.search_data, out int num))
                        {
                            predicate =
                                predicate.And(m => m.Num.HasValue && m.Num == num);
                        }

                        break;
                    // По последнему пользователю, который изменял запись
                    case 1:
                        // The stored user name is lowercased inside the expression, which makes
                        // this a case-insensitive substring match against the already lowercased
                        // search text.
                        predicate =
                            predicate.And(m =>
                                !string.IsNullOrEmpty(m.UserHasChanged) &&
                                m.UserHasChanged.ToLower().Contains(search.search_data));

                        break;
                }
            }

            #endregion

            #region DateOfChange

            // The date condition on DateOfChange is appended after the text filter using dt_start
            // and dt_end, and it applies whichever search_param was chosen.
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            #endregion

            return predicate;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Chooses the ordering function for the option table from sidx and sord. It always returns an
    /// ordering, because an unknown sidx falls back to DateOfChange.
    /// </summary>
    private Func<IQueryable<ProgrammableOption>, IOrderedQueryable<ProgrammableOption>>
        GetProgrammableOptionOrderPredicate(SearchTableDto search)
    {
        try
        {
            Func<IQueryable<ProgrammableOption>, IOrderedQueryable<ProgrammableOption>>? orderBy = null;

            #region Сортировка

            // Only the exact string "asc" sorts ascending. Any other sord value, including null or
            // "ASC", sorts descending.
            switch (search.sord == "asc")
            {
                // asc
                case true:

                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = m => m.OrderBy(x => x.Num);
                            break;
                        case "allowablePenalty":
                            orderBy = m => m.OrderBy(x => x.AllowablePenalty);
                            break;
                        case "isHaveFile":
                            // Sorting by a bool puts options without a file extension (false)
                            // first when ascending and last when descending.
                            orderBy = m => m.OrderBy(x => !string.IsNullOrEmpty(x.FileExtension));
                            break;
                        case "variableCount":
                            // Orders by the number of related Variables, which the query provider
                            // has to translate into a count over the navigation collection.
                            orderBy = m => m.OrderBy(x => x.Variables.Count);
                            break;
                        case "userHasChanged":
                            orderBy = m => m.OrderBy(x => x.UserHasChanged);
                            break;
                        default:
                            orderBy = m => m.OrderBy(x => x.DateOfChange);
                            break;
                    }

                    break;

                // desc
                default:

                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = m => m.OrderByDescending(x => x.Num);
                            break;
                        case "allowablePenalty":
                            orderBy = m => m.OrderByDescending(x => x.AllowablePenalty);
                            break;
                        case "isHaveFile":
                            orderBy = m => m.OrderByDescending(x => !string.IsNullOrEmpty(x.FileExtension));
                            break;
                        case "variableCount":
                            orderBy = m => m.OrderByDescending(x => x.Variables.Count);
                            break;
                        case "userHasChanged":
                            orderBy = m => m.OrderByDescending(x => x.UserHasChanged);
                            break;
                        default:
                            orderBy = m => m.OrderByDescending(x => x.DateOfChange);
                            break;
                    }

                    break;
            }

            #endregion

            return orderBy;
        }
        catch
        {
            throw;
        }
    }
    #endregion
    #region Programmable Task

    /// <summary>
    /// Returns one page of a task's options together with totals for the table. The same predicate
    /// is used for CountAsync and for the page query, so the totals match the rows.
    /// </summary>
    public async Task<DataTableResponseDto<ProgrammableOptionTableDto>> GetProgrammableOptionsAsync(
        SearchTableDto search,
        Guid programmableId)
    {
        try
        {
            var predicate = GetProgrammableOptionSearchPredicate(search, programmableId);

            var orderBy = GetProgrammableOptionOrderPredicate(search);

            var totalRecords = await _repositoryManager.ProgrammableOptionRepository.CountAsync(predicate);

            // For example, 45 records with 20 rows per page gives ceil(2.25) = 3 pages. Zero
            // records gives 0 pages instead of running the division.
            var totalPages = totalRecords != 0 ? (int)Math.Ceiling(totalRecords / (double)search.rows) : 0;

            var programmableOptions = await _repositoryManager.ProgrammableOptionRepository
                .GetProgrammableOptionsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

            // The requested page number is echoed back as given, even when it is beyond
            // totalPages.
            return new DataTableResponseDto<ProgrammableOptionTableDto>(totalPages, search.page, totalRecords,
                ServiceMapper.Mapper.Map<IReadOnlyList<ProgrammableOptionTableDto>>(programmableOptions));
        }
        #region << Исключения >>
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                OperationType.Read, DebugLevel.ERROR,
                "Получение списка вариантов задания типа «Расчёт»", ex);
            throw;
        }
        #endregion
    }

    /// <summary>
    /// Returns up to 15 distinct strings that match a task's options for the search box.
    /// search_param 0 returns option numbers and 1 returns the names of the last editors.
    /// </summary>
    public async Task<EntityResponseDto<IReadOnlyList<string>>>
        GetProgrammableOptionAutocompleteRecordsAsync(SearchTableDto search, Guid programmableId)
    {
        try
        {
            // A blank search text leaves term empty, and Contains("") matches every value, so the
            // list then holds the first 15 unique values of the task.
            var term = "";

            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                term = search.search_data.ToLower().Trim();
            }

            // Numbers are the default projection and ordering. Only case 1 swaps both to
            // UserHasChanged, so any other search_param returns numbers with no text filter.
            Expression<Func<ProgrammableOption, string?>> select = x => x.Num.ToString();

            var predicate = PredicateBuilder.True<ProgrammableOption>();

            #region ProgrammableTaskId

            predicate = predicate.And(m => m.ProgrammableTaskId == programmableId);

            #endregion

            Func<IQueryable<ProgrammableOption>, IOrderedQueryable<ProgrammableOption>> orderBy =
                x => x.OrderBy(m => m.Num);

            #region Поиск

            switch (search.search_param)
            {
                // По номеру
                case 0:
                    // Matching is on the number's text form, so term "1" matches 1, 10 and 21.
                    predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));

                    break;
                // По последнему пользователю, который изменял запись
                case 1:
                    select = x => x.UserHasChanged;
                    orderBy = x => x.OrderBy(m => m.UserHasChanged);

                    predicate = predicate.And(m =>
                        !string.IsNullOrEmpty(m.UserHasChanged) &&
                        m.UserHasChanged.ToLower().Contains(term));
                    break;
            }

            #endregion

            #region DateOfChange

            // As in the table filter, the DateOfChange range is applied after the search condition
            // in every case.
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            #endregion

            // The repository receives the filter, the ordering, the projection chosen above and a
            // limit of 15 unique elements.
            return new EntityResponseDto<IReadOnlyList<string>>(
                await _repositoryManager.ProgrammableOptionRepository.GetUniqueElementsAsync(predicate, orderBy,
                    select, 15));
        }
        #region << Исключения >>
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                OperationType.Read, DebugLevel.ERROR,
                "Получение записей автозавершения при поиске вариантов задания типа «Расчёт»", ex);
            throw;
        }
        #endregion
    }
    #endregion
    #endregion
}
