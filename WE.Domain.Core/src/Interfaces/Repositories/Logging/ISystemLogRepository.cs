/*
 * Adds a typed write that takes subsystem, operation, debug level, message, exception and an
 * optional changing user. It also has the same search trio as the other logs, with the search
 * arguments nullable here.
 */
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories.Logging;

/// <summary>
/// Store of SystemLog records.
/// </summary>
public interface ISystemLogRepository : ILogRepository<SystemLog>
{
    Task AddAsync(SubSystemType subSystem, OperationType operation, DebugLevel debugLevel, string message, Exception exception, string? userHasChanged = default);
    Task<int> CountAsync(string? searchData, int searchParam, string? dtStart, string? dtEnd);
    Task<IReadOnlyList<SystemLog>> GetRecordsAsync(string? searchData, int searchParam, string? dtStart, string? dtEnd, string? sord, string? sidx, int skip, int take);
    Task<IReadOnlyList<string>> GetRecordsBySelectorAsync(string? searchData, int searchParam, string? dtStart, string? dtEnd);
}
