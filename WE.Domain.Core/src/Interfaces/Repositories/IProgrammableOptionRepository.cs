/*
 * Declares ProgrammableOption access. Asynchronous reads sit next to synchronous ones for file
 * data, test data and full entity sets. Options are looked up by their own ids, and one member
 * goes from an option id to its ProgrammableTask.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ProgrammableOption records.
/// </summary>
public interface IProgrammableOptionRepository : IBaseRepository<ProgrammableOption>
{
    /// <summary>
    /// Keyed by the programmable task id, not an option id.
    /// </summary>
    Task<int> GetNextNumberAsync(Guid programmableTaskId);
    /// <summary>
    /// Synchronous, and returns QmFile for one option id.
    /// </summary>
    QmFile GetProgrammableOptionFileData(Guid id);
    Task<IReadOnlyList<QmProgrammableOptionTable>> GetProgrammableOptionsAsync(Expression<Func<ProgrammableOption, bool>> predicate, Func<IQueryable<ProgrammableOption>, IOrderedQueryable<ProgrammableOption>> orderBy, int skip, int take);
    Task<QmProgrammableOption> GetProgrammableOptionAsync(Guid id);
    Task<IReadOnlyList<QmProgrammableOption>> GetProgrammableOptionsAsync(IEnumerable<Guid> Ids);
    QmProgrammableOptionTestData GetProgrammableOptionTestData(Guid id);
    /// <summary>
    /// Returns the ProgrammableTask entity for the given option id.
    /// </summary>
    Task<ProgrammableTask> GetProgrammableTaskByOptionIdAsync(Guid optionId);
    /// <summary>
    /// Synchronous, and returns entities for a whole id sequence.
    /// </summary>
    IReadOnlyList<ProgrammableOption> GetProgrammableOptionsFullDataSet(IEnumerable<Guid> ids);
}
