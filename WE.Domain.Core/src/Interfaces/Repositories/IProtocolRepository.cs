/*
 * Declares Protocol access on top of IReferenceFilialRepository<Protocol>. Some reads find marks
 * by program id and login. Others work per protocol id or per protocol and theme pair, and a paged
 * list query and a clear by day count complete the set.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Protocol records.
/// </summary>
public interface IProtocolRepository : IReferenceFilialRepository<Protocol>
{
    /// <summary>
    /// A ControlType enum value narrows the lookup along with the program id and login, and the
    /// result type is nullable.
    /// </summary>
    Task<QmProtocolMark?> GetLastTestMarkByProgramAsync(Guid programId, ControlType controlType, string login);
    Task<QmProtocolMark?> GetProgramShowMarkAsync(Guid programId, string login);
    Task<QmProtocolTestingRegulation> GetProtocolTestingRegulationAsync(Guid protocolId);
    Task<QmProtocolThemeTestingData> GetProtocolThemeTestingDataAsync(Guid protocolId, Guid themeId);
    Task<QmProtocolHeader?> GetProtocolHeaderAsync(Guid protocolId);
    /// <summary>
    /// skip and take are nullable and default to null, so callers may leave out paging.
    /// </summary>
    Task<IReadOnlyList<QmProtocolTable>> GetProtocolsAsync(Expression<Func<Protocol, bool>> predicate, Func<IQueryable<Protocol>, IOrderedQueryable<Protocol>> orderBy, int? skip = null, int? take = null);
    Task<QmProtocolExtended> GetProtocolExtendedAsync(Guid id);
    /// <summary>
    /// Synchronous, with a nullable QmFile result.
    /// </summary>
    QmFile? GetLegacyProtocolData(Guid id);
    /// <summary>
    /// days is a plain int with no declared range.
    /// </summary>
    Task ClearAsync(int days);
}
