/*
 * Declares Filial access on top of IReferenceRepository<Filial>. It returns query model rows for
 * one filial, for lists and for key name searches. Further members named for access system data
 * read one or many filials and delete that attribute.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Filial records.
/// </summary>
public interface IFilialRepository : IReferenceRepository<Filial>
{
    Task<QmName?> GetFilialHavingAccessSystemDataAsync();
    Task<IReadOnlyList<QmName>> GetFilialsHavingAccessSystemDataAsync();
    Task DeleteAccessSystemDataAttributeAsync();
    /// <summary>
    /// The result type is nullable.
    /// </summary>
    Task<QmFilial?> GetFilialAsync(Guid id);
    Task<IReadOnlyList<QmFilial>> GetFilialsAsync(Func<IQueryable<Filial>, IOrderedQueryable<Filial>>? orderBy);
    /// <summary>
    /// term defaults to an empty string, so callers may omit it.
    /// </summary>
    Task<IReadOnlyList<QmName>> GetFilialKeyNamesAsync(string term = "");
    Task<string?> GetIPAccessToTestingAsync(Guid id);
}
