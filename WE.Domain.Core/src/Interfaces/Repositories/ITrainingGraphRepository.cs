/*
 * Declares TrainingGraph access with a filial lookup, action numbering per training option, bulk
 * deletion by option ids, and graph reads by training id or by predicate.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of TrainingGraph records.
/// </summary>
public interface ITrainingGraphRepository : IBaseRepository<TrainingGraph>
{
    Task<Guid?> GetFilialIdAsync(Guid trainingGraphId);
    /// <summary>
    /// Keyed by the training option id.
    /// </summary>
    Task<int> GetNextActionNumberAsync(Guid trainingOptionId);
    /// <summary>
    /// Deletes by a sequence of option ids.
    /// </summary>
    Task DeleteByOptionIdsAsync(IEnumerable<Guid> ids);
    /// <summary>
    /// Returns entities for one training id.
    /// </summary>
    Task<IReadOnlyList<TrainingGraph>> GetGraphByTrainingIdWithoutAdditionalMenuAsync(Guid trainingId);
    Task<IReadOnlyList<QmTrainingGraphElement>> GetSchemaElementInGraphRecordsAsync(Expression<Func<TrainingGraph, bool>> predicate, Func<IQueryable<TrainingGraph>, IOrderedQueryable<TrainingGraph>> orderBy, int skip, int take);
}
