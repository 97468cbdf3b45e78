/*
 * Declares ModuleProgrammableTask access, addressing a record by a module id paired with a
 * programmable task id. Its members have the same shapes as the module document repository: paged
 * and single query model reads, group-scoped lists, entity lists and test data reads. Deletion
 * works per pair or per module.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ModuleProgrammableTask records.
/// </summary>
public interface IModuleProgrammableTaskRepository : IBaseRepository<ModuleProgrammableTask>
{
    Task DeleteByModuleIdAsync(Guid moduleId);
    Task<IReadOnlyList<QmModuleComponent>> GetModuleProgrammableTasksAsync(Expression<Func<ModuleProgrammableTask, bool>> predicate, Func<IQueryable<ModuleProgrammableTask>, IOrderedQueryable<ModuleProgrammableTask>> orderBy, int skip, int take);
    /// <summary>
    /// The result type is nullable.
    /// </summary>
    Task<QmModuleComponent?> GetModuleProgrammableTaskAsync(Guid moduleId, Guid programmableTaskId);
    /// <summary>
    /// Returns IList, a mutable list type, unlike the IReadOnlyList overloads.
    /// </summary>
    Task<IList<QmModuleComponent>> GetModuleProgrammableTasksAsync(Guid moduleid);
    Task<IReadOnlyList<QmModuleComponent>> GetModuleProgrammableTasksInGroupAsync(Guid moduleid, string grpName);
    Task<IReadOnlyList<ModuleProgrammableTask>> GetModuleProgrammableTasksAsync(Guid id, Guid moduleid, string grp);
    /// <summary>
    /// Takes id and group name sequences along with the module id, and returns entities.
    /// </summary>
    Task<IReadOnlyList<ModuleProgrammableTask>> GetModuleProgrammableTasksAsync(Guid moduleid, IEnumerable<Guid> ids, IEnumerable<string> grps);
    Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleProgrammableTaskTestDataAsync(Guid moduleId);
    /// <summary>
    /// moduleName is nullable in this overload.
    /// </summary>
    Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleProgrammableTaskTestDataAsync(Guid programId, string? moduleName);
    Task DeleteAsync(Guid moduleId, Guid programmableTaskId);
}
