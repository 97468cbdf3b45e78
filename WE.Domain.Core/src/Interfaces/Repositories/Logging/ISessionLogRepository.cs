/*
 * Records sessions per login: UpdateAsync takes login, fio and ip and returns a nullable date,
 * while SessionLogoutAsync takes only the login. The search trio gives a count, a sorted page and
 * selector values, with dates passed as strings.
 */
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories.Logging;

/// <summary>
/// Store of SessionLog records.
/// </summary>
public interface ISessionLogRepository : ILogRepository<SessionLog>
{
    Task<DateTime?> UpdateAsync(string login, string fio, string ip);
    Task SessionLogoutAsync(string login);
    Task<int> CountAsync(string searchData, int searchParam, string dtStart, string dtEnd);
    Task<IReadOnlyList<SessionLog>> GetRecordsAsync(string searchData, int searchParam, string dtStart, string dtEnd, string sord, string sidx, int skip, int take);
    Task<IReadOnlyList<string>> GetRecordsBySelectorAsync(string searchData, int searchParam, string dtStart, string dtEnd);
}
