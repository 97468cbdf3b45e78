/*
 * Serves the designer's sequence tasks: paged listing, autocomplete suggestions, single lookup,
 * create, update, bulk delete, next-number lookup and report export. Listing and export follow one
 * path. The caller's filial id is fetched, GetSequenceTaskSearchPredicate combines the view-rights
 * filter with optional text and date filters, GetSequenceTaskOrderPredicate picks the sort, and
 * the repository applies both. Create, update and delete check the data area against the root area
 * and the caller's edit rights before touching the repository. Every public method writes any
 * exception to the system log with its operation type and rethrows it.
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
    /// Maps the grid's sort column (sidx) and direction (sord) to an ordering function that the
    /// repository applies later. Only the exact string "asc" sorts ascending; any other value,
    /// including null or "ASC", sorts descending. An unknown or missing column falls back to
    /// DateOfChange, so sidx "foo" with sord "asc" orders from the oldest change.
    /// </summary>
    private Func<IQueryable<SequenceTask>, IOrderedQueryable<SequenceTask>> GetSequenceTaskOrderPredicate(SearchTableDto 
        search) {
        try {
            Func<IQueryable<SequenceTask>, IOrderedQueryable<SequenceTask>> orderPredicate;

            if (search.sord == "asc") {
                switch (search.sidx) {
                    case "num":
                        orderPredicate = x => x.OrderBy(m => m.Num);
                        break;

                    case "name":
                        orderPredicate = x => x.OrderBy(m => m.Name);
                        break;

                    case "filialName":
                        orderPredicate = x => x.OrderBy(m => m.Filial.Name);
                        break;

                    case "internal":
                        orderPredicate = x => x.OrderBy(m => m.Internal);
                        break;

                    case "moduleCount":
                        // Orders by the size of the Modules navigation collection rather than by a
                        // stored column.
                        orderPredicate = x => x.OrderBy(m => m.Modules.Count);
                        break;
                    
                    // Both column keys sort by the same option count.
                    case "optionCount":
                    case "totalItemCount":
                        orderPredicate = x => x.OrderBy(m => m.Options.Count);
                        break;

                    case "questCount":
                        // The questCount column is ordered by the size of the TestItems
                        // collection.
                        orderPredicate = x => x.OrderBy(m => m.TestItems.Count);
                        break;

                    case "userHasChanged":
                        orderPredicate = x => x.OrderBy(m => m.UserHasChanged);
                        break;

                    default:
                        orderPredicate = x => x.OrderBy(m => m.DateOfChange);
                        break;
                }
            } else {
                // Mirrors the ascending switch key for key, so a column added or changed in one
                // switch needs the same change here.
                switch (search.sidx) {
                    case "num":
                        orderPredicate = x => x.OrderByDescending(m => m.Num);
                        break;

                    case "name":
                        orderPredicate = x => x.OrderByDescending(m => m.Name);
                        break;

                    case "filialName":
                        orderPredicate = x => x.OrderByDescending(m => m.Filial.Name);
                        break;

                    case "internal":
                        orderPredicate = x => x.OrderByDescending(m => m.Internal);
                        break;

                    case "moduleCount":
                        orderPredicate = x => x.OrderByDescending(m => m.Modules.Count);
                        break;
                    
                    case "optionCount":
                    case "totalItemCount":
                        orderPredicate = x => x.OrderByDescending(m => m.Options.Count);
                        break;

                    case "questCount":
                        orderPredicate = x => x.OrderByDescending(m => m.TestItems.Count);
                        break;

                    case "userHasChanged":
                        orderPredicate = x => x.OrderByDescending(m => m.UserHasChanged);
                        break;

                    default:
                        orderPredicate = x => x.OrderByDescending(m => m.DateOfChange);
                        break;
                }
            }

            return orderPredicate;
        } catch {
            throw;
        }
    }

    /// <summary>
    /// Builds the filter shared by the list and the report. It starts from the view-rights
    /// predicate for the requested and the caller's filial. It then ANDs one text condition chosen
    /// by search_param, and finally the DateOfChange range from dt_start and dt_end.
    /// </summary>
    private Expression<Func<SequenceTask, bool>> GetSequenceTaskSearchPredicate(SearchTableDto 
        search, Guid? userFilialId) {
        try {
            // Фильтрация по области данных
            Expression<Func<SequenceTask, bool>> predicate = GetSequenceTaskViewRightPredicate(search.filialid, userFilialId);

            // Полнотекстовый поиск записей справочника
            if (!string.IsNullOrEmpty(search.search_data)) {
                // The normalized text is written back into the DTO. The lambdas below read
                // search.search_data through the captured object, so they compare against this
                // lowered, trimmed value, and the caller's DTO keeps it as well.
                search.search_data = search.search_data.ToLower().Trim();
                
                switch (search.search_param) {
                    case (int)CommonSearchType.ByNameOrNumber:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data)
                                                  || m.Num.HasValue && m.Num.ToString().Contains(search.search_data));
                        break;
                    case (int)CommonSearchType.ByNumber:
                        // Text that is not an integer adds no condition, so "abc" returns every
                        // row allowed by rights and dates rather than none. Matching is exact:
                        // "12" finds Num 12 but not 112.
                        if (int.TryParse(search.search_data, out int num)) {
                            predicate = predicate.And(m => m.Num.HasValue && m.Num == num);
                        }

                        break;
                    case (int)CommonSearchType.ByName:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
                        break;
                    // Matches the name of the user who last changed the record, with null or empty
                    // values excluded first. A search_param outside these four cases adds no text
                    // condition.
                    case (int)SequenceTaskSearchType.ByChangedUserName:
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) 
                                                  && m.UserHasChanged.ToLower().Contains(search.search_data));
                        break;
                }
            }

            // Фильтрация по временному диапазону
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            return predicate;
        } catch {
            throw;
        }
    }

    /// <summary>
    /// Returns one page of the list plus totals. The count and the page query use the same
    /// predicate, so the totals describe the filtered set.
    /// </summary>
    public async Task<DataTableResponseDto<SequenceTaskTableDto>> GetSequenceTasksAsync(SearchTableDto search,
        string userName)
    {
        // page is 1-based: page 3 with rows = 20 skips 40 records and takes the next 20.
        try
        {
            // получение идентификатора филиала обратившегося пользователя
            var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            
            // формирование предиката выборки записей
            var predicate = GetSequenceTaskSearchPredicate(search, userFilialId);

            // формирование предиката сортировки записей
            var orderPredicate = GetSequenceTaskOrderPredicate(search);

            // определение общего количества записей
            var totalRecords = await _repositoryManager.SequenceTaskRepository.CountAsync(predicate);
            // Pages are rounded up: 45 matching records with rows = 20 give 45 / 20 = 2.25, so 3
            // pages. Zero records give 0 pages without dividing.
            var totalPages = totalRecords != 0
                ? (int)Math.Ceiling((double)totalRecords / search.rows)
                : 0;

            // выборка записей текущей страницы справочника
            var dbSequenceTasks = await _repositoryManager.SequenceTaskRepository.GetSequenceTasksAsync(predicate,
                orderPredicate, (search.page - 1) * search.rows, search.rows);

            // маппинг в транспортную модель
            var sequenceTaskTables = ServiceMapper.Mapper.Map<IReadOnlyList<SequenceTaskTableDto>>(dbSequenceTasks);

            // формирование ответа
            return new DataTableResponseDto<SequenceTaskTableDto>(totalPages, search.page, totalRecords, 
                sequenceTaskTables);
        }
        catch (Exception ex)
        {
            // логирование исключения в БД
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Services, OperationType.Read, 
                DebugLevel.ERROR, "Получение списка последовательностей заданий", ex);
            // throw; rethrows the original exception with its stack trace once it has been logged.
            throw;
        }
    }

    /// <summary>
    /// Returns up to 15 suggestion strings for the search box. The suggested column follows
    /// search_param, and the filial rights and date range filter the rows as in the list.
    /// </summary>
    public async Task<EntityResponseDto<IReadOnlyList<string>>> 
        GetSequenceTaskAutocompleteRecordsAsync(SearchTableDto search, string userName)
    {
        try
        {
            // проверка наличия поискового критерия
            string term = "";
            // The DTO is left unchanged here, unlike in the list search. A blank term stays empty,
            // and Contains with an empty string is true, so the text conditions below accept every
            // row they test.
            if (!string.IsNullOrWhiteSpace(search.search_data)) {
                term = search.search_data.ToLower().Trim();
            }

            // формирование предиката выборки записей
            Expression<Func<SequenceTask, bool>> predicate = 
                GetSequenceTaskViewRightPredicate(search.filialid, await 
                    _repositoryManager.UserRepository.GetFilialIdAsync(userName));
            
            // определяем колонку для запроса автозавершения
            Expression<Func<SequenceTask, string>> selector = x => x.Name;
            // By default names are suggested and sorted by name. The switch replaces selector and
            // order for the number and changed-user modes, so suggestions come from the column
            // being searched.
            Func<IQueryable<SequenceTask>, IOrderedQueryable<SequenceTask>> orderPredicate = x => 
                x.OrderBy(m => m.Name);
            switch (search.search_param) {
                // A search_param outside these cases keeps name suggestions with no text
                // condition.
                case (int)CommonSearchType.ByNameOrNumber:
                    predicate = predicate.And(m => m.Name.ToLower().Contains(term)
                                              || m.Num.HasValue && m.Num.ToString().Contains(term));
                    break;
                case (int)CommonSearchType.ByNumber:
                    // Numbers are returned as text but sorted by the numeric Num, so 9 comes
                    // before 10.
                    selector = x => x.Num.ToString();
                    orderPredicate = x => x.OrderBy(m => m.Num);
                    // Unlike ByNumber in the list search, this is a substring match: term "1"
                    // suggests 1, 10, 21 and so on.
                    predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));

                    break;
                case (int)CommonSearchType.ByName:
                    predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                    break;
                case (int)SequenceTaskSearchType.ByChangedUserName:
                    selector = x => x.UserHasChanged;
                    orderPredicate = x => x.OrderBy(m => m.UserHasChanged);
                    predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) 
                                              && m.UserHasChanged.ToLower().Contains(term));
                    break;
            }

            // фильтрация по временному диапазону
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            // выборка записей автозавершения
            var result = await _repositoryManager.SequenceTaskRepository.GetUniqueElementsAsync(predicate, 
                orderPredicate, selector, 15);
            // The repository call above is given a cap of 15 values for the suggestion list.
            return new EntityResponseDto<IReadOnlyList<string>>(result);
        }
        catch (Exception ex) {
            // логирование исключения в БД
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Services, OperationType.Read, 
                DebugLevel.ERROR, "Получение записей автозавершения при поиске заданий типа «Последовательность»", ex);
            throw;
        }
    }

    /// <summary>
    /// Reads one task by id. A missing id raises an exception, which is logged and rethrown, rather
    /// than returning an empty response.
    /// </summary>
    public async Task<EntityResponseDto<SequenceTaskDto>> GetSequenceTaskAsync(Guid id)
    {
        try
        {
            // получение задания типа «Последовательность»
            var result = await _repositoryManager.SequenceTaskRepository.GetSequenceTaskAsync(id);
            if (result == null)
            {
                throw new Exception("Запись не найдена");
            }
            
            // маппинг в транспортную модель
            return new EntityResponseDto<SequenceTaskDto>(ServiceMapper.Mapper.Map<SequenceTaskDto>(result));
        }
        catch (Exception ex)
        {
            // логирование исключения в БД
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Services, OperationType.Read, 
                DebugLevel.ERROR, $"Получение задания типа «Последовательность» {id}", ex);
            throw;
        }
    }

    public async Task<IReadOnlyList<SequenceTaskDto>> DeleteSequenceTasksAsync(Guid[] ids, string userName)
    {
        try
        {
            // проверки
            if (ids.Length == 0) {
                // An empty key array is rejected before any query runs.
                throw new ArgumentException("Полученный список ключей пуст");
            }

            // The records are loaded before deletion so their filial can be checked and they can
            // be returned, mapped, after the delete.
            var sequences = await _repositoryManager.SequenceTaskRepository.GetSequenceTasksAsync(ids);
            if (sequences.Count == 0) {
                throw new Exception("Записи не найдены");
            }

            // The list is non-empty at this point, so a group count other than one means the
            // records span several filials. Rights are checked for a single filial, so mixed
            // batches are refused.
            if (sequences.GroupBy(m => m.FilialId).Count() != 1) {
                throw new Exception("Операция множественного удаления доступна для записей, относящихся к " 
                                    + "одной области данных");
            }
            // All loaded records share this filial, so the first one stands for the whole batch.
            var filialId = sequences[0].FilialId;

            if (filialId == ReferenceKeys.DataArea.Root) {
                throw new Exception("Удаление заданий типа «Последовательность» корневой области данных запрещено");
            }

            // получение и проверка прав доступа
            var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
            // A missing rights record and a denied one are treated alike.
            if (rights == null || !rights.Allowed) {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // The original key array is passed, not the ids of the loaded records.
            await _repositoryManager.SequenceTaskRepository.DeleteAsync(ids);

            // маппинг в транспортную модель
            return ServiceMapper.Mapper.Map<IReadOnlyList<SequenceTaskDto>>(sequences);
        }
        catch (Exception ex)
        {
            // логирование исключения в БД
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Services, OperationType.Delete, 
                DebugLevel.ERROR, "Удаление последовательностей заданий", ex, userName);
            throw;
        }
    }

    /// <summary>
    /// Creates a task after validating the name, the data area and the caller's rights. The
    /// caller's rights.ProfileName becomes the changing user on the new entity.
    /// </summary>
    public async Task AddSequenceTaskAsync(SequenceTaskDto sequence, string userName)
    {
        try
        {
            // логические проверки
            if (sequence == null || string.IsNullOrEmpty(sequence.Name))
            {
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            }
            
            // The root-area check runs before FilialId may be filled in and again after it is
            // taken from the rights, so both an explicit and an inherited root value are caught.
            if (sequence.FilialId == ReferenceKeys.DataArea.Root) {
                throw new Exception("Создание нового задания типа «Последовательность» в " +
                                    "корневой области данных запрещено");
            }

            // получение и проверка прав доступа
            var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, 
                sequence.FilialId);
            // Rights are requested with sequence.FilialId as received, which may still be null at
            // this point.
            if (rights == null || !rights.Allowed) {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // When the DTO names no filial, the filial from the caller's rights is used.
            if (!sequence.FilialId.HasValue) {
                sequence.FilialId = rights.FilialId;
                if (sequence.FilialId == ReferenceKeys.DataArea.Root) {
                    throw new Exception("Создание нового задания типа «Последовательность» в " +
                                        "корневой области данных запрещено");
                }
            }

            // Internal may only be set by a user whose own filial is the target one. A user of
            // filial A with edit rights in filial B can create a task in B, but not an internal
            // one. When Internal is false this check never blocks.
            if (rights.FilialId != sequence.FilialId && sequence.Internal) {
                throw new Exception("У вас недостаточно прав для установки признака «Доступен только внутри области данных»");
            }

            // создание объекта
            await _repositoryManager.SequenceTaskRepository.AddAsync(new SequenceTask(sequence.Num, sequence.Name, 
                sequence.Internal, sequence.FilialId, rights.ProfileName));
        }
        catch (Exception ex)
        {
            // логирование исключения в БД
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Services, OperationType.Create, 
                DebugLevel.ERROR, "Создание задания типа «Последовательность»", ex, userName);
            throw;
        }
    }

    /// <summary>
    /// Updates name, number and Internal of an existing task. The log message uses sequence?.Id
    /// because the DTO may be null when the first check fails.
    /// </summary>
    public async Task UpdateSequenceTaskAsync(SequenceTaskDto sequence, string userName)
    {
        try
        {
            // логические проверки
            if (sequence == null || string.IsNullOrEmpty(sequence.Name))
            {
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            }

            // получение записи
            var dbSequenceTask = await _repositoryManager.SequenceTaskRepository.GetAsync(sequence.Id);
            if (dbSequenceTask == null)
            {
                throw new Exception("Запись не найдена");
            }

            // The filial comes from the stored record, not from the DTO. It is used for the root
            // check, the rights check and the update below, so an update keeps the task in its
            // filial.
            if (dbSequenceTask.FilialId == ReferenceKeys.DataArea.Root) {
                throw new Exception("Редактирование задания типа «Последовательность» корневой области данных запрещено");
            }

            // получение и проверка прав доступа
            var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, 
                dbSequenceTask.FilialId);
            if (rights == null || !rights.Allowed) {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // Same Internal rule as in creation, applied against the stored filial. Clearing the
            // flag is not restricted.
            if (rights.FilialId != dbSequenceTask.FilialId && sequence.Internal) {
                throw new Exception("У вас недостаточно прав для редактирования признака «Доступен только внутри области данных»");
            }

            // rights.ProfileName is recorded as the user who made the change.
            dbSequenceTask.Update(sequence.Num, sequence.Name, sequence.Internal, dbSequenceTask.FilialId, 
                rights.ProfileName);

            await _repositoryManager.SequenceTaskRepository.UpdateAsync(dbSequenceTask);
        }
        catch (Exception ex)
        {
            // логирование исключения в БД
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Services, OperationType.Update, 
                DebugLevel.ERROR, $"Обновление задания типа «Последовательность» {sequence?.Id}", ex, userName);
            throw;
        }
    }

    /// <summary>
    /// Passes filialId, which may be null, to the repository unchanged and wraps the number it
    /// returns.
    /// </summary>
    public async Task<SimpleResponseDto<int>> GetNextSequenceTaskNumberAsync(Guid? filialId)
    {
        try
        {
            var result = await _repositoryManager.SequenceTaskRepository.GetNextNumberAsync(filialId);
            return new SimpleResponseDto<int>(result);
        }
        catch (Exception ex)
        {
            // логирование исключения в БД
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Services, OperationType.Read, 
                DebugLevel.ERROR, "Получение следующего номера задания типа «Последовательность»", ex);
            throw;
        }
    }

    /// <summary>
    /// Builds the same filter and sort as the list but skips the count. Only the requested page,
    /// given by page and rows, is exported. The report generator renders it in the given format and
    /// template.
    /// </summary>
    public async Task<FileDto> GetSequenceTaskReportAsync(SearchTableDto search, string userName, string format, string template)
    {
        try
        {
            // получение идентификатора филиала обратившегося пользователя
            var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            
            // формирование предиката выборки записей
            var predicate = GetSequenceTaskSearchPredicate(search, userFilialId);

            // формирование предиката сортировки записей
            var orderPredicate = GetSequenceTaskOrderPredicate(search);

            // выборка записей текущей страницы справочника
            var dbSequenceTasks = await _repositoryManager.SequenceTaskRepository.GetSequenceTasksAsync(predicate,
                orderPredicate, (search.page - 1) * search.rows, search.rows);

            // маппинг в транспортную модель
            var sequenceTaskTables = ServiceMapper.Mapper.Map<IReadOnlyList<SequenceTaskTableDto>>(dbSequenceTasks);

            // формирование ответа
            var content = _reportGenerator.BuildSequenceTaskReport(sequenceTaskTables, format, template);
            // The file gets a fixed title, and format is passed both to the generator and to the
            // FileDto.
            return new FileDto("Задания типа «Последовательность»", format, content);
        }
        catch (Exception ex)
        {
            // логирование исключения в БД
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Services, OperationType.Read, 
                DebugLevel.ERROR, "Экспорт справочника заданий типа «Последовательность»", ex);
            throw;
        }
    }
}
