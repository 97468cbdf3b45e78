/*
 * Declares ModuleSequenceTask access, addressing a record by a module id paired with a sequence
 * task id. Its members have the same shapes as the other module component repositories: paged and
 * single reads, group-scoped lists, entity lists, test data reads by module or by program and
 * module name, and deletion per pair or per module.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ModuleSequenceTask records.
/// </summary>
public interface IModuleSequenceTaskRepository : IBaseRepository<ModuleSequenceTask>
{
    Task<IReadOnlyList<QmModuleComponent>> GetModuleSequenceTasksAsync(Expression<Func<ModuleSequenceTask, bool>> predicate, Func<IQueryable<ModuleSequenceTask>, IOrderedQueryable<ModuleSequenceTask>> orderBy, int skip, int take);
    /// <summary>
    /// Unlike the programmable task counterpart, the result type here is not nullable.
    /// </summary>
    Task<QmModuleComponent> GetModuleSequenceTaskAsync(Guid moduleId, Guid sequenceTaskId);
    /// <summary>
    /// Returns IList, a mutable list type.
    /// </summary>
    Task<IList<QmModuleComponent>> GetModuleSequenceTasksAsync(Guid moduleid);
    Task<IReadOnlyList<QmModuleComponent>> GetModuleSequenceTasksInGroupAsync(Guid moduleid, string grpName);
    Task<IReadOnlyList<ModuleSequenceTask>> GetModuleSequenceTasksAsync(Guid id, Guid moduleid, string grp);
    /// <summary>
    /// Takes id and group name sequences along with the module id, and returns entities.
    /// </summary>
    Task<IReadOnlyList<ModuleSequenceTask>> GetModuleSequenceTasksAsync(Guid moduleid, IEnumerable<Guid> ids, IEnumerable<string> grps);
    /// <summary>
    /// moduleName is not nullable here, unlike the programmable task counterpart.
    /// </summary>
    Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleSequenceTaskTestDataAsync(Guid programId, string moduleName);
    Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleSequenceTaskTestDataAsync(Guid moduleId);
    Task DeleteAsync(Guid moduleId, Guid sequenceTaskId);
    Task DeleteByModuleIdAsync(Guid moduleId);
}
