/*
 * Declares Module access on top of IReferenceFilialRepository<Module>. It offers predicate-driven
 * queries, reads by one id or many ids, and a lookup that returns a ComponentType enum value.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Module records.
/// </summary>
public interface IModuleRepository : IReferenceFilialRepository<Module>
{
    Task<ComponentType> GetComponentTypeAsync(Guid id);
    /// <summary>
    /// Takes only a predicate, with no ordering or paging, and returns strings.
    /// </summary>
    Task<IReadOnlyList<string>> GetAutocompleteValuesAsync(Expression<Func<Module, bool>> predicate);
    Task<QmModule> GetModuleAsync(Guid id);
    Task<IReadOnlyList<QmModuleTable>> GetModulesAsync(Expression<Func<Module, bool>> predicate, Func<IQueryable<Module>, IOrderedQueryable<Module>> orderBy, int skip, int take);
    Task<IReadOnlyList<QmModule>> GetModulesAsync(IEnumerable<Guid> ids);
    /// <summary>
    /// componentTypes is a concrete List&lt;ComponentType&gt;, so other sequences must be converted
    /// before the call.
    /// </summary>
    Task<IReadOnlyList<QmModuleExtended>> GetModulesTestingDataAsync(Guid programId, List<ComponentType> componentTypes);
    /// <summary>
    /// Takes a sequence of module ids and returns QmGuids rows.
    /// </summary>
    Task<IReadOnlyList<QmGuids>> GetModulesProgramIdsAsync(IEnumerable<Guid> ids);
}
