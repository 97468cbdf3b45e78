/*
 * Declares ModuleTraining access, addressing a record by a module id paired with a training id.
 * Reads return QmModuleComponent rows or ModuleTraining entities, test data comes keyed by module
 * or by program and module name, and deletion works per pair or per module.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ModuleTraining records.
/// </summary>
public interface IModuleTrainingRepository : IBaseRepository<ModuleTraining>
{
    Task DeleteByModuleIdAsync(Guid moduleId);
    Task<IReadOnlyList<QmModuleComponent>> GetModuleTrainingsAsync(Expression<Func<ModuleTraining, bool>> predicate, Func<IQueryable<ModuleTraining>, IOrderedQueryable<ModuleTraining>> orderBy, int skip, int take);
    Task<QmModuleComponent> GetModuleTrainingAsync(Guid moduleId, Guid trainingId);
    /// <summary>
    /// Returns IList, a mutable list type.
    /// </summary>
    Task<IList<QmModuleComponent>> GetModuleTrainingsAsync(Guid moduleid);
    Task<IReadOnlyList<QmModuleComponent>> GetModuleTrainingsInGroupAsync(Guid moduleid, string grpName);
    /// <summary>
    /// Takes one id, a module id and a group name string, and returns ModuleTraining entities.
    /// </summary>
    Task<IReadOnlyList<ModuleTraining>> GetModuleTrainingsAsync(Guid id, Guid moduleid, string grp);
    /// <summary>
    /// Takes id and group name sequences along with the module id.
    /// </summary>
    Task<IReadOnlyList<ModuleTraining>> GetModuleTrainingsAsync(Guid moduleid, IEnumerable<Guid> ids, IEnumerable<string> grps);
    Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleTrainingTestDataAsync(Guid programId, string moduleName);
    Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleTrainingTestDataAsync(Guid moduleId);
    Task DeleteAsync(Guid moduleId, Guid trainingId);
}
