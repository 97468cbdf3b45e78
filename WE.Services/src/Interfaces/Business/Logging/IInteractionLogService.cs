/*
 * Declares interaction log access: grid records, selector lookups and a report file, deletion of
 * given ids by a login, and two ClearAsync overloads, one by login and one by a day count.
 */
using WE.Services.Contracts;
using WE.Services.Contracts.Logging;

namespace WE.Services.Interfaces.Business.Logging
{
    public interface IInteractionLogService
    {
        Task ClearAsync(string login);
        Task ClearAsync(int days);
        Task<DataTableResponseDto<InteractionLogDto>> GetRecordsAsync(SearchTableDto search);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetRecordsBySelectorAsync(SearchTableDto search);
        Task DeleteAsync(IEnumerable<Guid> ids, string login);
        Task<FileDto> GetReportAsync(SearchTableDto search, string format, string template);
    }
}
