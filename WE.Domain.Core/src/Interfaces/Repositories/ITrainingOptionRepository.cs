/*
 * Adds to the base store reads that turn TrainingOption data into query models. It reads one
 * option by id, several by an id set, or a page chosen by predicate, ordering, skip and take. It
 * also gives an option's training, filial id, file data and test data, and the next number for a
 * training id. Three of these reads are synchronous.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of TrainingOption records.
/// </summary>
public interface ITrainingOptionRepository : IBaseRepository<TrainingOption>
{
    Task<QmTrainingOption> GetTrainingOptionAsync(Guid id);
    Task<IReadOnlyList<QmTrainingOption>> GetTrainingOptionsAsync(IEnumerable<Guid> Ids);
    Task<IReadOnlyList<QmTrainingOptionTable>> GetTrainingOptionsAsync(Expression<Func<TrainingOption, bool>> predicate, Func<IQueryable<TrainingOption>, IOrderedQueryable<TrainingOption>> orderBy, int skip, int take);
    QmFile GetTrainingOptionFileData(Guid id);
    Task<Training> GetTrainingAsync(Guid optionId);
    Task<Guid?> GetFilialIdAsync(Guid optionId);
    Task<int> GetNextNumberAsync(Guid trainingId);
    IReadOnlyList<TrainingOption> GetTrainingOptionsFullDataSet(IEnumerable<Guid> ids);
    QmTrainingOptionTestData GetTrainingOptionTestData(Guid id);
}
