/*
 * Serves the system event log: a paged table with totals, autocomplete values, a report file from
 * one page of records, deletion of chosen records, full clearing and clearing by age. Each method
 * reads or deletes through SystemLogRepository, the same repository that every catch block writes
 * its ERROR entry into. Deleting and clearing on behalf of a login require the user's right to
 * edit system data, read from the user repository. Exceptions are rethrown after logging, but if
 * the logging write itself throws, that exception leaves the method in place of the original one.
 */
using WE.Services.Contracts.Logging;
using WE.Services.Interfaces.Business.Logging;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Mapper;
using WE.Services.Contracts;
using WE.Services.Interfaces.Reports;

namespace WE.Services.Logging;

//Сервис работы c журнала системных событий
public class SystemLogService : ISystemLogService
{
    /// <summary>
    /// Supplies the system log and user repositories; it is set once in the constructor.
    /// </summary>
    private readonly IRepositoryManager _repositoryManager;
    /// <summary>
    /// Used only to build the system log report.
    /// </summary>
    private readonly IReportGenerator _reportGenerator;

    /// <summary>
    /// Both arguments must be non-null; otherwise construction fails with ArgumentNullException.
    /// </summary>
    public SystemLogService(IRepositoryManager repositoryManager, IReportGenerator reportGenerator)
    {
        _repositoryManager = repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));
        _reportGenerator = reportGenerator ?? throw new ArgumentNullException(nameof(reportGenerator));
    }

    //Получение записей журнала системных событий (в формате таблицы)
    public async Task<DataTableResponseDto<SystemLogDto>> GetRecordsAsync(SearchTableDto search)
    {
        // The same filter and date range feed both the count and the page query, so the totals
        // match the paged set.
        try
        {
            //Получаем общее количество записей в журнале 
            var totalRecords =
                await _repositoryManager.SystemLogRepository.CountAsync(search.search_data, search.search_param, search.dt_start, search.dt_end);
            // With no records the result is 0 pages; otherwise rounding is up, e.g. 60 records and
            // rows = 30 give exactly 2 pages, while 61 give 3.
            var totalPages = totalRecords.Equals(0) ? 0 : (int)Math.Ceiling((double)totalRecords / search.rows);
            // Page numbers start at 1: page 4 with rows = 30 skips 90 rows and returns records 91
            // to 120.
            var offset = (search.page - 1) * search.rows;
            //Получаем записи журнала системных событий
            var records = await _repositoryManager.SystemLogRepository.GetRecordsAsync(search.search_data, search.search_param,
                search.dt_start, search.dt_end, search.sord, search.sidx, offset, search.rows);
            //Формируем ответ
            return new DataTableResponseDto<SystemLogDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<SystemLogDto>>(records));
        }
        catch (Exception ex)
        {
            //Системное журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
         SubSystemType.InformationCenter,
         OperationType.Read,
         DebugLevel.ERROR,
                "Получение списка записей журнала системных событий",
                ex);
            //Выбрасываем исключение дальше
            throw;
        }
    }

    //Получение записей журнала системных событий (для автозавершения)
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetRecordsBySelectorAsync(SearchTableDto search)
    {
        try
        {
            // Only the filter and date range reach the repository; the returned string list is
            // wrapped without change.
            return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.SystemLogRepository.GetRecordsBySelectorAsync(search.search_data, search.search_param, search.dt_start, search.dt_end));
        }
        catch (Exception ex)
        {
            //Системное журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
         SubSystemType.InformationCenter,
         OperationType.Read,
         DebugLevel.ERROR,
                "Получение записей автозавершения при поиске записей журнала событий",
                ex);
            //Выбрасываем исключение дальше
            throw;
        }
    }

    //Удаление системных записей журнала событий
    public async Task DeleteAsync(IEnumerable<Guid> ids, string login)
    {
        // The empty check runs first, then the rights check, then deletion; any thrown exception
        // is logged with the login and rethrown.
        try
        {
            // An empty key list stops the call before the rights query; a null ids throws
            // ArgumentNullException from Count() and is logged the same way.
            if (ids.Count().Equals(0)) throw new Exception("Полученный список ключей пуст");
            //Получаем права пользователя на редактирование системных записей
            var rights = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(login);
            // Refuses both a null rights result and one whose Allowed is not true.
            if (rights is not { Allowed: true })
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            //Удаление системных записей журнала событий
            await _repositoryManager.SystemLogRepository.DeleteAsync(ids);
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
        SubSystemType.InformationCenter,
        OperationType.Delete,
        DebugLevel.ERROR,
                "Удаление записей журнала системных событий",
                ex,
                login);
            //Выбрасываем исключение
            throw;
        }
    }

    //Получение отчета по журналу системных событий
    public async Task<FileDto> GetReportAsync(SearchTableDto search, string format, string template)
    {
        // The export is limited to the page chosen by page and rows, e.g. page 3 with rows = 10
        // exports records 21 to 30; failures are logged under SubSystemType.Reports.
        try
        {
            //Получаем записи журнала системных событий
            var records = await _repositoryManager.SystemLogRepository.GetRecordsAsync(search.search_data, search.search_param,
                search.dt_start, search.dt_end, search.sord, search.sidx, (search.page - 1) * search.rows, search.rows);
            //Формируем отчет
            var stream = _reportGenerator.BuildSystemLogConfigReport(ServiceMapper.Mapper.Map<IReadOnlyList<SystemLogDto>>(records),
                                                                                        format,
                                                                                        template);
            //Возвращаем отчет
            return new FileDto("Журнал системных событий", format, stream);
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.Reports,
                OperationType.Read,
                DebugLevel.ERROR,
                "Экспорт журнала системных событий",
                ex);
            //Выбрасываем исключение
            throw;
        }
    }

    //Очистка журнала системных событий
    public async Task ClearAsync(string login)
    {
        // Needs the edit right before calling the repository's ClearAsync with no arguments;
        // because the error entry goes to this same log, it is written after any clearing step
        // that ran.
        try
        {
            //Получаем права пользователя на редактирование системных записей
            var rights = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(login);
            if (rights is not { Allowed: true })
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            //Очистка системной информации из журнала системных событий
            await _repositoryManager.SystemLogRepository.ClearAsync();
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.InformationCenter,
                OperationType.Delete,
                DebugLevel.ERROR,
                "Очистка журнала системных событий",
                ex,
                login);
            //Выбрасываем исключение
            throw;
        }
    }

    //Системная очистка журнала системных событий
    public async Task ClearAsync(int days)
    {
        // No login and no rights check; days goes to the repository unchanged, and failures are
        // logged without a login.
        try
        {
            await _repositoryManager.SystemLogRepository.ClearAsync(days);
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.InformationCenter,
                OperationType.Delete,
                DebugLevel.ERROR,
                "Очистка журнала системных событий",
                ex);
            //Выбрасываем исключение
            throw;
        }
    }
}
