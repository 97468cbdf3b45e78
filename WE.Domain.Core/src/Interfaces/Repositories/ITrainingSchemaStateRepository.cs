/*
 * Handles TrainingSchemaState rows per training option: deletion for one option id or a set of
 * ids, and reads as query models for one option or as entities for a whole training.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of TrainingSchemaState records.
/// </summary>
public interface ITrainingSchemaStateRepository : IBaseRepository<TrainingSchemaState>
{
    Task DeleteStatesByOptionIdAsync(Guid trainingOptionId);
    Task DeleteByOptionIdsAsync(IEnumerable<Guid> ids);
    Task<IReadOnlyList<QmTrainingSchemaState>> GetStatesByOptionIdAsync(Guid trainingOptionId);
    Task<IReadOnlyList<TrainingSchemaState>> GetStatesByTrainingIdAsync(Guid trainingId);
}
