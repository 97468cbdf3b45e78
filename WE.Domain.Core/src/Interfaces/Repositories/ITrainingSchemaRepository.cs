/*
 * Handles a training's schema elements: deleting a schema by training id, listing a training's
 * elements, and finding the training an element belongs to. It also reads additional-menu entries,
 * either by id or as a page chosen by predicate, ordering, skip and take.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of TrainingSchema records.
/// </summary>
public interface ITrainingSchemaRepository : IBaseRepository<TrainingSchema>
{
    Task DeleteSchemaAsync(Guid trainingId);
    Task<IReadOnlyList<QmTrainingAdditionalMenu>> GetAdditionalMenuElementsAsync(Expression<Func<TrainingSchema, bool>> predicate, Func<IQueryable<TrainingSchema>, IOrderedQueryable<TrainingSchema>> orderBy, int skip, int take);
    Task<QmTrainingAdditionalMenu> GetAdditionalMenuElementAsync(Guid id);
    Task<IReadOnlyList<TrainingSchema>> GetSchemaElementsByTrainingIdAsync(Guid trainingId);
    Task<Training> GetTrainingByElementIdAsync(Guid elementId);
}
