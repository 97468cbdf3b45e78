/*
 * Builds on IReferenceFilialRepository with Training reads: a page of table rows chosen by
 * predicate, ordering, skip and take, one training or its extended schema by id, and several
 * trainings by an id set.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Training records.
/// </summary>
public interface ITrainingRepository : IReferenceFilialRepository<Training>
{
    Task<IReadOnlyList<QmTrainingTable>> GetTrainingsAsync(Expression<Func<Training, bool>> predicate, Func<IQueryable<Training>, IOrderedQueryable<Training>> orderBy, int skip, int take);
    Task<QmTraining> GetTrainingAsync(Guid id);
    Task<QmTrainingSchemaExtended> GetTrainingSchemaAsync(Guid id);
    Task<IReadOnlyList<QmTraining>> GetTrainingsAsync(IEnumerable<Guid> ids);
}
