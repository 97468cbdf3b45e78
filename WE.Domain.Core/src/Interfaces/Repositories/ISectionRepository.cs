/*
 * Declares Section access on top of IReferenceFilialRepository<Section>. It offers unpaged list
 * queries, a report with documents, numbering by filial and parent, and checks per id.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Section records.
/// </summary>
public interface ISectionRepository : IReferenceFilialRepository<Section>
{
    /// <summary>
    /// Has no skip or take parameters.
    /// </summary>
    Task<IReadOnlyList<QmSectionTable>> GetSectionsAsync(Expression<Func<Section, bool>> predicate, Func<IQueryable<Section>, IOrderedQueryable<Section>> orderBy);
    Task<IReadOnlyList<QmSectionWithDocumentsReport>> GetSectionsWithDocumentsAsync(Expression<Func<Section, bool>> predicate);
    /// <summary>
    /// filialId and orderBy are both nullable.
    /// </summary>
    Task<IReadOnlyList<QmSectionTable>> GetPublicSectionsAsync(Guid? filialId, Func<IQueryable<Section>, IOrderedQueryable<Section>>? orderBy);
    /// <summary>
    /// Both filialId and parentId are nullable.
    /// </summary>
    Task<int> GetNextNumberAsync(Guid? filialId, Guid? parentId);
    Task<bool> IsInternalAsync(Guid id);
    Task<QmSection?> GetSectionAsync(Guid id);
}
