/*
 * Declares ProtocolTheme access. Reads are keyed by protocol id, by theme id, or by a predicate
 * with an ordering function and paging.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ProtocolTheme records.
/// </summary>
public interface IProtocolThemeRepository : IReferenceRepository<ProtocolTheme>
{
    /// <summary>
    /// The result type is nullable.
    /// </summary>
    Task<QmProtocolThemeComponentType?> GetNextThemeContentTypeAsync(Guid protocolId);
    Task<Guid?> GetOptionOriginIdAsync(Guid Id);
    Task<IReadOnlyList<QmProtocolThemeTable>> GetProtocolThemesAsync(Expression<Func<ProtocolTheme, bool>> predicate, Func<IQueryable<ProtocolTheme>, IOrderedQueryable<ProtocolTheme>> orderBy, int skip, int take);
    /// <summary>
    /// themeId is optional and defaults to null, so a call may pass only the protocol id.
    /// </summary>
    Task<IReadOnlyList<ProtocolTheme>> GetThemesNotStartedAsync(Guid protocolId, Guid? themeId = null);
    /// <summary>
    /// Marks come back as nullable doubles, so entries in the list may be null.
    /// </summary>
    Task<IReadOnlyList<double?>> GetProtocolThemeMarksAsync(Guid protocolId);
}
