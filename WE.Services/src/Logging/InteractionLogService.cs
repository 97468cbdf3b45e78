/*
 * Serves the log of interactions with external systems: a paged table with totals, autocomplete
 * values, a report file built from one page of records, deletion of chosen records, full clearing
 * and clearing by age. Each method works through the InteractionLogRepository of the shared
 * repository manager, and the report path also passes mapped DTOs to the report generator.
 * Deleting and clearing on behalf of a login first check that user's right to edit system data.
 * Every method catches any exception, writes an ERROR entry to the system log repository and
 * rethrows the original exception with its stack trace intact.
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

//Сервис работы c журнала взаимодействий с внешними системами
public class InteractionLogService : IInteractionLogService
{
    /// <summary>
    /// Supplies the interaction, user and system log repositories; it is set once in the
    /// constructor and never reassigned.
    /// </summary>
    private readonly IRepositoryManager _repositoryManager;
    /// <summary>
    /// Used only by GetReportAsync.
    /// </summary>
    private readonly IReportGenerator _reportGenerator;

    /// <summary>
    /// Both dependencies are required; a null one fails here with ArgumentNullException rather than
    /// later on the first call.
    /// </summary>
    public InteractionLogService(IRepositoryManager repositoryManager, IReportGenerator reportGenerator)
    {
        _repositoryManager = repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));
        _reportGenerator = reportGenerator ?? throw new ArgumentNullException(nameof(reportGenerator));
    }

    //Получение записей журнала взаимодействий с внешними системами (в формате таблицы)
    public async Task<DataTableResponseDto<InteractionLogDto>> GetRecordsAsync(SearchTableDto search)
    {
        // The count and the page query get the same filter and date range, so the totals describe
        // the same rows the page is cut from.
        try
        {
            //Получаем общее количество записей в журнале 
            var totalRecords =
                await _repositoryManager.InteractionLogRepository.CountAsync(search.search_data, search.search_param, search.dt_start, search.dt_end);
            // The zero check keeps an empty log at 0 pages; otherwise pages round up, e.g. 45
            // records with rows = 20 give 45 / 20 = 2.25, rounded up to 3 pages.
            var totalPages = totalRecords.Equals(0) ? 0 : (int)Math.Ceiling((double)totalRecords / search.rows);
            // page is 1-based: page 1 skips 0 rows, and page 3 with rows = 20 skips 40 rows and
            // returns records 41 to 60.
            var offset = (search.page - 1) * search.rows;
            //Получаем записи журнала взаимодействий
            var records = await _repositoryManager.InteractionLogRepository.GetRecordsAsync(search.search_data, search.search_param,
                search.dt_start, search.dt_end, search.sord, search.sidx, offset, search.rows);
            //Формируем ответ
            return new DataTableResponseDto<InteractionLogDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<InteractionLogDto>>(records));
        }
        catch (Exception ex)
        {
            //Системное журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
         SubSystemType.InformationCenter,
         OperationType.Read,
         DebugLevel.ERROR,
                "Получение списка записей журнала взаимодействий с внешними системами",
                ex);
            //Выбрасываем исключение дальше
            throw;
        }
    }

    //Получение записей журнала взаимодействий с внешними системами (для автозавершения)
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetRecordsBySelectorAsync(SearchTableDto search)
    {
        // The repository's string list is wrapped unchanged; only the filter and date range are
        // passed, with no paging or sorting.
        try
        {
            return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.InteractionLogRepository.GetRecordsBySelectorAsync(search.search_data, search.search_param, search.dt_start, search.dt_end));
        }
        catch (Exception ex)
        {
            //Системное журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
         SubSystemType.InformationCenter,
         OperationType.Read,
         DebugLevel.ERROR,
                "Получение записей автозавершения при поиске записей журнала взаимодействий с внешними системами",
                ex);
            //Выбрасываем исключение дальше
            throw;
        }
    }

    //Удаление системных записей журнала взаимодействий с внешними системами
    public async Task DeleteAsync(IEnumerable<Guid> ids, string login)
    {
        // Checks run in order: empty key list, then rights, then deletion; a failing check throws
        // a plain Exception that the catch below logs with the login and rethrows.
        try
        {
            // An empty key list is rejected before the rights query, so the repository is never
            // asked to delete nothing; a null ids makes Count() throw ArgumentNullException, which
            // takes the same logging path.
            if (ids.Count().Equals(0)) throw new Exception("Полученный список ключей пуст");
            //Получаем права пользователя на редактирование системных записей
            var rights = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(login);
            // The property pattern rejects both a null rights result and one whose Allowed is not
            // true.
            if (rights is not { Allowed: true })
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            //Удаление системных записей журнала взаимодействий с внешними системами
            await _repositoryManager.InteractionLogRepository.DeleteAsync(ids);
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
        SubSystemType.InformationCenter,
        OperationType.Delete,
        DebugLevel.ERROR,
                "Удаление записей журнала взаимодействий с внешними системами",
                ex,
                login);
            //Выбрасываем исключение
            throw;
        }
    }

    //Получение отчета по журналу взаимодействий с внешними системами
    public async Task<FileDto> GetReportAsync(SearchTableDto search, string format, string template)
    {
        // The report reuses the table's paging window, so it holds only the requested page, e.g.
        // page 2 with rows = 50 gives records 51 to 100, not the whole filtered log; failures here
        // are logged under SubSystemType.Reports.
        try
        {
            //Получаем записи журнала взаимодействий с внешними системами
            var records = await _repositoryManager.InteractionLogRepository.GetRecordsAsync(search.search_data, search.search_param,
                search.dt_start, search.dt_end, search.sord, search.sidx, (search.page - 1) * search.rows, search.rows);
            //Формируем отчет
            var stream = _reportGenerator.BuildSystemInteractionLogConfigReport(ServiceMapper.Mapper.Map<IReadOnlyList<InteractionLogDto>>(records),
                                                                                format,
                                                                                template);
            //Возвращаем отчет
            return new FileDto("Журнал системных взаимодействий с внешними системами", format, stream);
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.Reports,
                OperationType.Read,
                DebugLevel.ERROR,
                "Экспорт журнала взаимодействий с внешними системами",
                ex);
            //Выбрасываем исключение
            throw;
        }
    }

    //Очистка журнала взаимодействий с внешними системами
    public async Task ClearAsync(string login)
    {
        // This method requires the same edit right as DeleteAsync, and passes no keys, dates or
        // filter to the repository's ClearAsync.
        try
        {
            //Получаем права пользователя на редактирование системных записей
            var rights = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(login);
            if (rights is not { Allowed: true })
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            //Очистка системной информации из журнала взаимодействия с внешними системами
            await _repositoryManager.InteractionLogRepository.ClearAsync();
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.InformationCenter,
                OperationType.Delete,
                DebugLevel.ERROR,
                "Очистка журнала взаимодействий с внешними системами",
                ex,
                login);
            //Выбрасываем исключение
            throw;
        }
    }

    //Системная очистка журнала взаимодействий с внешними системами
    public async Task ClearAsync(int days)
    {
        // This overload takes no login and makes no rights check; days goes to the repository as
        // given, and its failures are logged without a login.
        try
        {
            await _repositoryManager.InteractionLogRepository.ClearAsync(days);
        }
        catch (Exception ex)
        {
            //Журналирование
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.InformationCenter,
                OperationType.Delete,
                DebugLevel.ERROR,
                "Очистка журнала взаимодействий с внешними системами",
                ex);
            //Выбрасываем исключение
            throw;
        }
    }
}
