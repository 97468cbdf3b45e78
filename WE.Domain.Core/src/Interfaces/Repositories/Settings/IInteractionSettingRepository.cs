/*
 * Stores settings per external system type. It checks whether one exists for a type and filial id,
 * deletes by type, and reads query models by type, by id, or as a page chosen by predicate,
 * ordering, skip and take. The lookup by type takes no filial id.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories.Settings;

/// <summary>
/// Store of InteractionSetting records.
/// </summary>
public interface IInteractionSettingRepository : IBaseRepository<InteractionSetting>
{
    Task<bool> ConfigExist(ExternalSystemType externalSystemType, Guid? filiaiId);
    Task DeleteAsync(ExternalSystemType externalSystemType);
    Task<IReadOnlyList<QmInteractionSetting>> GetAllAsync(Expression<Func<InteractionSetting, bool>> predicate, Func<IQueryable<InteractionSetting>, IOrderedQueryable<InteractionSetting>> orderBy, int skip, int take);
    Task<QmInteractionSetting> GetBySystemTypeAsync(ExternalSystemType externalSystemType);
    Task<QmInteractionSetting> GetByIdAsync(Guid id);
}
