/*
 * Serves the user session log: a paged table with totals, autocomplete values, a report file from
 * one page of records, deletion of selected records, full clearing and clearing by age. All reads
 * and writes go through the SessionLogRepository of the shared repository manager, and the report
 * method also hands mapped DTOs to the report generator. Deletion and full clearing by login are
 * allowed only after the user repository confirms the right to edit system data. Any exception is
 * recorded as an ERROR entry in the system log and then rethrown with throw; so the caller
 * receives the original error.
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

//Сервис работы c журнала сессий пользователей
public class SessionLogService : ISessionLogService
{
    /// <summary>
    /// Provides the session, user and system log repositories; it is assigned only in the
    /// constructor.
    /// </summary>
    private readonly IRepositoryManager _repositoryManager;
    /// <summary>
    /// Needed only for building the session log report.
    /// </summary>
    private readonly IReportGenerator _reportGenerator;

    /// <summary>
    /// A null dependency is rejected at construction with ArgumentNullException.
    /// </summary>
    public SessionLogService(IRepositoryManager repositoryManager, IReportGenerator reportGenerator)
    {
        _repositoryManager = repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));
        _reportGenerator = reportGenerator ?? throw new ArgumentNullException(nameof(reportGenerator));
    }

    //Получение записей журнала сессий пользователей (в формате таблицы)
    public async Task<DataTableResponseDto<SessionLogDto>> GetRecordsAsync(SearchTableDto search)
    {
        // CountAsync and GetRecordsAsync take the same filter values, keeping the page count
        // consistent with the rows returned.
        try
        {
            //Получаем общее количество записей в журнале 
            var totalRecords =
                await _repositoryManager.SessionLogRepository.CountAsync(search.search_data, search.search_param, search.dt_start, search.dt_end);
            // An empty log gives 0 pages instead of dividing; e.g. 101 records with rows = 25 give
            // 4.04, rounded up to 5 pages.
            var totalPages = totalRecords.Equals(0) ? 0 : (int)Math.Ceiling((double)totalRecords / search.rows);
            // With 1-based pages, page 2 and rows = 25 skip 25 rows and return records 26 to 50.
            var offset = (search.page - 1) * search.rows;
            //Получаем записи журнала сессий
            var records = await _repositoryManager.SessionLogRepository.GetRecordsAsync(search.search_data, search.search_param,
                search.dt_start, search.dt_end, search.sord, search.sidx, offset, search.rows);
            //Формируем ответ
            return new DataTableResponseDto<SessionLogDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<SessionLogDto>>(records));
        }
        catch (Exception ex)
        {
            //Системное журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
        SubSystemType.InformationCenter,
        OperationType.Read,
        DebugLevel.ERROR,
                "Получение списка записей журнала сессий пользователей",
                ex);
            //Выбрасываем исключение дальше
            throw;
        }
    }

    //Получение записей журнала сессий пользователей (для автозавершения)
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetRecordsBySelectorAsync(SearchTableDto search)
    {
        try
        {
            // Filter and date range only; the repository's list of strings is returned as is
            // inside an EntityResponseDto.
            return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.SessionLogRepository.GetRecordsBySelectorAsync(search.search_data, search.search_param, search.dt_start, search.dt_end));
        }
        catch (Exception ex)
        {
            //Системное журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
         SubSystemType.InformationCenter,
         OperationType.Read,
         DebugLevel.ERROR,
                "Получение записей автозавершения при поиске записей журнала сессий пользователей",
                ex);
            //Выбрасываем исключение дальше
            throw;
        }
    }

    //Удаление системных записей журнала сессий пользователей
    public async Task DeleteAsync(IEnumerable<Guid> ids, string login)
    {
        // The order is empty check, rights check, deletion; each failure throws, is logged under
        // OperationType.Delete with the login, and is rethrown.
        try
        {
            // An empty key list fails before any database call; a null ids makes Count() throw
            // ArgumentNullException, which is logged the same way.
            if (ids.Count().Equals(0)) throw new Exception("Полученный список ключей пуст");
            //Получаем права пользователя на редактирование системных записей
            var rights = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(login);
            // Denies access when the rights result is null as well as when Allowed is not true.
            if (rights is not { Allowed: true })
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            //Удаление системных записей журнала сессий пользователей
            await _repositoryManager.SessionLogRepository.DeleteAsync(ids);
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
        SubSystemType.InformationCenter,
        OperationType.Delete,
        DebugLevel.ERROR,
                "Удаление записей журнала сессий пользователей",
                ex,
                login);
            //Выбрасываем исключение
            throw;
        }
    }

    //Получение отчета по журналу сессий пользователей
    public async Task<FileDto> GetReportAsync(SearchTableDto search, string format, string template)
    {
        // The report covers only the page selected by page and rows, e.g. page 1 with rows = 100
        // exports the first 100 matching sessions; errors are logged under SubSystemType.Reports.
        try
        {
            //Получаем записи журнала сессий пользователей
            var records = await _repositoryManager.SessionLogRepository.GetRecordsAsync(search.search_data, search.search_param,
                search.dt_start, search.dt_end, search.sord, search.sidx, (search.page - 1) * search.rows, search.rows);
            //Формируем отчет
            var stream = _reportGenerator.BuildSessionLogConfigReport(ServiceMapper.Mapper.Map<IReadOnlyList<SessionLogDto>>(records),
                                                                                        format,
                                                                                        template);
            //Возвращаем отчет
            return new FileDto("Журнал сессий пользователей", format, stream);
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.Reports,
                OperationType.Read,
                DebugLevel.ERROR,
                "Экспорт журнала сессий пользователей",
                ex);
            //Выбрасываем исключение
            throw;
        }
    }

    //Очистка журнала сессий пользователей
    public async Task ClearAsync(string login)
    {
        // The same edit right as for deletion is checked first, then the repository's ClearAsync
        // is called with no arguments.
        try
        {
            //Получаем права пользователя на редактирование системных записей
            var rights = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(login);
            if (rights is not { Allowed: true })
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            //Очистка системной информации из журнала сессий пользователей
            await _repositoryManager.SessionLogRepository.ClearAsync();
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.InformationCenter,
                OperationType.Delete,
                DebugLevel.ERROR,
                "Очистка журнала сессий пользователей",
                ex,
                login);
            //Выбрасываем исключение
            throw;
        }
    }

    //Системная очистка журнала сессий пользователей
    public async Task ClearAsync(int days)
    {
        // No login and no rights check here, unlike the string overload; days is passed to the
        // repository unchanged and failures are logged without a login.
        try
        {
            await _repositoryManager.SessionLogRepository.ClearAsync(days);
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.InformationCenter,
                OperationType.Delete,
                DebugLevel.ERROR,
                "Очистка журнала сессий пользователей",
                ex);
            //Выбрасываем исключение
            throw;
        }
    }
}
