/*
 * Declares ProgrammableTask access on top of IReferenceFilialRepository<ProgrammableTask>. It
 * returns plain, extended and table query models.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ProgrammableTask records.
/// </summary>
public interface IProgrammableTaskRepository : IReferenceFilialRepository<ProgrammableTask>
{
    /// <summary>
    /// orderBy may be null, but the predicate may not.
    /// </summary>
    Task<IReadOnlyList<QmProgrammableTaskTable>> GetProgrammableTasksAsync(Expression<Func<ProgrammableTask, bool>> predicate, Func<IQueryable<ProgrammableTask>, IOrderedQueryable<ProgrammableTask>>? orderBy, int skip, int take);
    Task<QmProgrammableTask?> GetProgrammableTaskAsync(Guid id);
    /// <summary>
    /// Returns the extended query model, with a nullable result type, like
    /// GetProgrammableTaskAsync.
    /// </summary>
    Task<QmProgrammableTaskExtended?> GetProgrammableTaskExtendedAsync(Guid id);
    Task<IReadOnlyList<QmProgrammableTask>> GetProgrammableTasksAsync(IEnumerable<Guid> ids);
}
