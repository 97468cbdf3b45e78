/*
 * Declares DocumentFile access on top of IBaseRepository<DocumentFile>. Most members take a
 * document id, so counting, numbering, deletion and listing work one document at a time. Two
 * members return synchronously instead of as tasks.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of DocumentFile records.
/// </summary>
public interface IDocumentFileRepository : IBaseRepository<DocumentFile>
{
    Task DeletePrimaryDocumentFileAsync(Guid documentId);
    Task<QmDocumentFile?> GetDocumentFileAsync(Guid Id);
    Task<QmDocumentFile?> GetPrimaryDocumentFileAsync(Guid documentid);
    Task<int> CountAsync(Guid documentId);
    /// <summary>
    /// Only documentId is required: orderBy defaults to null, skip to 0 and take to 500.
    /// </summary>
    Task<IReadOnlyList<QmDocumentFile>> GetDocumentFilesAsync(Guid documentId, Func<IQueryable<DocumentFile>, IOrderedQueryable<DocumentFile>>? orderBy = null, int skip = 0, int take = 500);
    QmDocumentFile? GetDocumentFileData(Guid Id);
    Task<int> GetNextNumberAsync(Guid documentId);
    IReadOnlyList<DocumentFile> GetFilesByDocumentId(Guid documentId, int? skip);
}
