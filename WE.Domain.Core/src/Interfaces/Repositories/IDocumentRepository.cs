/*
 * Declares Document access on top of IReferenceRepository<Document>. Callers pass filtering as an
 * expression predicate and sorting as an ordering function over IQueryable<Document>. Results come
 * back as query model rows, apart from one member that returns the Document entity itself.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Document records.
/// </summary>
public interface IDocumentRepository : IReferenceRepository<Document>
{
    Task<bool> ExistsDebLinkAsync(Guid debId);
    Task<IEnumerable<Guid?>> GetFilialIdsByDocumentIdsAsync(IEnumerable<Guid> ids);
    /// <summary>
    /// Both filialId and sectionId are nullable, so either or both may be passed as null.
    /// </summary>
    Task<int> GetNextNumberAsync(Guid? filialId, Guid? sectionId);
    Task<Guid?> GetFilialIdAsync(Guid documentId);
    /// <summary>
    /// Unlike most paged queries in these interfaces, skip and take are nullable and default to
    /// null, so callers may leave them out.
    /// </summary>
    Task<IReadOnlyList<QmDocumentTable>> GetDocumentsAsync(Expression<Func<Document, bool>> predicate, Func<IQueryable<Document>, IOrderedQueryable<Document>> orderBy, int? skip = null, int? take = null);
    Task<QmDocument> GetDocumentAsync(Guid id);
    /// <summary>
    /// Overload of GetDocumentAsync that takes a sequence of ids and returns a read-only list
    /// instead of a single result.
    /// </summary>
    Task<IReadOnlyList<QmDocument>> GetDocumentsAsync(IEnumerable<Guid> ids);
    /// <summary>
    /// Synchronous, and returns the Document entity rather than a query model.
    /// </summary>
    Document GetDocumentFullDataSet(Guid id);
    Task<IReadOnlyList<QmDocumentUsedInModulesReport>> DocumentsUsedInModulesReportData(Expression<Func<Document, bool>> predicate, Func<IQueryable<Document>, IOrderedQueryable<Document>> orderBy);
    Task<IReadOnlyList<QmDocumentWithQuestionOnUpdateReport>> GetDocumentWithQuestionOnUpdateReportDataAsync(Expression<Func<Document, bool>> predicate);
}
