/*
 * Adds to the log store updates of an interaction's result by id; one overload also takes the
 * external system name. It can record an exception against an id. A string-based search trio gives
 * a count, a page sorted by sord and sidx, and selector values.
 */
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories.Logging;

/// <summary>
/// Store of InteractionLog records.
/// </summary>
public interface IInteractionLogRepository : ILogRepository<InteractionLog>
{
    Task UpdateStateAsync(Guid Id, InteractionResultType InteractionResult);
    Task UpdateStateAsync(Guid id, InteractionResultType interactionResult, string externalSystem);
    Task ExceptionStateAsync(Guid Id, Exception Error);
    Task<int> CountAsync(string searchData, int searchParam, string dtStart, string dtEnd);
    Task<IReadOnlyList<InteractionLog>> GetRecordsAsync(string searchData, int searchParam, string dtStart, string dtEnd, string sord, string sidx, int skip, int take);
    Task<IReadOnlyList<string>> GetRecordsBySelectorAsync(string searchData, int searchParam, string dtStart, string dtEnd);
}
