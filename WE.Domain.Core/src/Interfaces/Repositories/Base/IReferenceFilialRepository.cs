/*
 * Adds filial scoping to the numbered, named contract: lookups, numbering, name lists and bulk
 * deletion keyed by a filial id.
 */
using System.Linq.Expressions;
using WE.Domain.Core.QueryModels;

namespace WE.Domain.Interfaces.Repositories.Base;

/// <summary>
/// Numbered named records of a data area (filial).
/// </summary>
public interface IReferenceFilialRepository<TEntity> : IReferenceRepository<TEntity>
{
    Task<IEnumerable<Guid?>> GetFilialIdsByEntityIdsAsync(IEnumerable<Guid> ids);
    Task<IEnumerable<TEntity>> GetByFilialIdAsync(Guid filialId, List<Expression<Func<TEntity, object>>> includes = null);
    /// <summary>
    /// Overload taking a nullable filial id, beside the parameterless GetNextNumberAsync inherited
    /// from IReferenceRepository.
    /// </summary>
    Task<int> GetNextNumberAsync(Guid? filialId);
    /// <summary>
    /// Filial-keyed counterpart of the inherited predicate-based GetKeyNamesAsync.
    /// </summary>
    Task<IReadOnlyList<QmName>> GetKeyNamesAsync(Guid? filialId, string term = "");
    Task<Guid?> GetFilialIdAsync(Guid id);
    Task<string> GetFilialNameAsync(Guid id);
    Task<IReadOnlyList<string>> GetNamesAsync(Guid? filialId);
    Task DeleteByFilialIdAsync(Guid filialId);
}
