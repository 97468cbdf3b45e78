/*
 * Declares CRUD and reporting for AssemblyGlobalConfigDto records: grid and selector reads, one
 * record by id, creation, update, deletion by ids and a report file.
 */
using WE.Services.Contracts;
using WE.Services.Contracts.Settings;

namespace WE.Services.Interfaces.Business.Settings
{
    public interface IApiSettingService
    {
        Task<DataTableResponseDto<AssemblyGlobalConfigDto>> GetRecordsAsync(SearchTableDto search);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetRecordsBySelectorAsync(SearchTableDto search);
        Task<EntityResponseDto<AssemblyGlobalConfigDto>> GetRecordAsync(Guid id);
        /// <summary>
        /// Delete, create and update each take the acting login.
        /// </summary>
        Task DeleteAsync(IEnumerable<Guid> ids, string login);
        Task<FileDto> GetReportAsync(SearchTableDto search, string format, string template);
        Task CreateAsync(AssemblyGlobalConfigDto model, string login);
        Task UpdateAsync(AssemblyGlobalConfigDto model, string login);
    }
}
