/*
 * Declares ModuleDocument access, where a record is addressed by a module id paired with a
 * document id. Depending on the overload, reads return QmModuleTheoryComponent rows or
 * ModuleDocument entities. Deletion works on one pair or on every record of a module.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ModuleDocument records.
/// </summary>
public interface IModuleDocumentRepository : IBaseRepository<ModuleDocument>
{
    Task DeleteByModuleIdAsync(Guid moduleId);
    Task<ModuleDocument> GetAsync(Guid moduleId, Guid documentId);
    Task<QmModuleTheoryComponent> GetModuleDocumentAsync(Guid moduleId, Guid documentId);
    /// <summary>
    /// Besides moduleid, takes a predicate, an ordering function, skip and take, none of them
    /// optional.
    /// </summary>
    Task<IReadOnlyList<QmModuleTheoryComponent>> GetModuleDocumentsAsync(Guid moduleid, Expression<Func<ModuleDocument, bool>> predicate, Func<IQueryable<ModuleDocument>, IOrderedQueryable<ModuleDocument>> orderBy, int skip, int take);
    /// <summary>
    /// Returns IList rather than IReadOnlyList, so the caller gets a mutable list type.
    /// </summary>
    Task<IList<QmModuleTheoryComponent>> GetModuleDocumentsAsync(Guid moduleid);
    Task<IReadOnlyList<QmModuleTheoryComponent>> GetModuleDocumentsInGroupAsync(Guid moduleid, string grpName);
    Task<IReadOnlyList<ModuleDocument>> GetModuleDocumentsAsync(Guid id, Guid moduleid, string grp);
    /// <summary>
    /// Takes sequences of ids and group names along with the module id, and returns entities
    /// instead of query model rows.
    /// </summary>
    Task<IReadOnlyList<ModuleDocument>> GetModuleDocumentsAsync(Guid moduleid, IEnumerable<Guid> ids, IEnumerable<string> grps);
    Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleDocumentTestDataAsync(Guid programId, string moduleName);
    /// <summary>
    /// Overload of the previous member that is keyed by a module id alone instead of a program id
    /// plus module name.
    /// </summary>
    Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleDocumentTestDataAsync(Guid moduleId);
    Task<QmModuleTheoryComponent> GetModuleDocumentTrainingDataAsync(Guid moduleId, Guid documentId);
    /// <summary>
    /// Removes by module and document pair, whereas DeleteByModuleIdAsync takes only the module id.
    /// </summary>
    Task DeleteAsync(Guid moduleId, Guid documentId);
}
