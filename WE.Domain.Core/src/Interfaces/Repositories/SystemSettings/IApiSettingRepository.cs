/*
 * Builds on INameRepository with the string-based search trio also used by the log stores, giving
 * a count, a sorted page and selector values, plus a lookup of one ApiSetting by secret key.
 */
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories.SystemSettings;

/// <summary>
/// Store of ApiSetting records.
/// </summary>
public interface IApiSettingRepository : INameRepository<ApiSetting>
{
    Task<int> CountAsync(string searchData, int searchParam, string dtStart, string dtEnd);
    Task<IReadOnlyList<ApiSetting>> GetRecordsAsync(string searchData, int searchParam, string dtStart, string dtEnd, string sord, string sidx, int skip, int take);
    Task<IReadOnlyList<string>> GetRecordsBySelectorAsync(string searchData, int searchParam, string dtStart, string dtEnd);
    Task<ApiSetting> GetApiSettingBySecretKeyAsync(string secretKey);
}
