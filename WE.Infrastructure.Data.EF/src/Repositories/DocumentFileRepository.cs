/*
 * Reads and deletes the file records attached to documents through the DocumentFiles set of
 * WeContext. Most queries are built with the inherited BuildQuery filter helper. Files of one
 * document are ranked by Num. The file with the lowest Num is treated as the primary one, and
 * GetNextNumberAsync hands out the number after the current maximum. Reads mostly project into
 * QmDocumentFile, which pulls the document name and its section's filial id through navigation
 * properties. Deletes run as batch deletes through Z.EntityFramework.Plus.
 */
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Domain.Core.Entities;
using Z.EntityFramework.Plus;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;

namespace WE.Infrastructure.Data.EF.Repositories
{
    /// <summary>
    /// The shared WeContext is handed to BaseRepository and used here as _dbContext, so every query
    /// and delete in this class runs against that one context.
    /// </summary>
    internal sealed class DocumentFileRepository : BaseRepository<DocumentFile>, IDocumentFileRepository
    {
        public DocumentFileRepository(WeContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>Delete all file records related to a document.</summary>
        /// <param name="documentId">document id.</param>
        public async Task DeleteAllDocumentFilesAsync(Guid documentId)
        {
            try
            {
                // The Z.EntityFramework.Plus DeleteAsync issues a delete statement in the database
                // for every matching row without loading the entities, so the change tracker is
                // not updated. A document without files deletes nothing.
                await _dbContext.DocumentFiles.Where(x => x.DocumentId == documentId).DeleteAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>Delete the primary file record related to a document.</summary>
        /// <param name="documentId">document id.</param>
        public async Task DeletePrimaryDocumentFileAsync(Guid documentId)
        {
            try
            {
                // Only the id of the lowest-Num file is read. For files numbered 2, 3 and 7, the
                // one with Num 2 is chosen. When the document has no files, FirstOrDefault yields
                // Guid.Empty.
                Guid id = BuildQuery(x=>x.DocumentId == documentId, orderBy: x=>x.OrderBy(o=>o.Num))
                    .Select(x=>x.Id).FirstOrDefault();
                // Stops before the delete when no file was found, so no delete statement is sent.
                if(id == Guid.Empty) return;
                await _dbContext.DocumentFiles.Where(x => x.Id == id).DeleteAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>Get documentFile data.</summary>
        /// <param name="Id">document file id.</param>
        /// <returns>data.</returns>
        public async Task<QmDocumentFile?> GetDocumentFileAsync(Guid Id)
        {
            try
            {
                // The projection reads only the listed columns, so the stored file bytes are not
                // loaded. Document.Name and Section.FilialId come through joins in the same query.
                // The result is null when no file has this id.
                var result = await BuildQuery(m => m.Id == Id,
                asNoTracking: true)
                .Select(m => new QmDocumentFile(
                        m.Id,
                        m.Num,
                        m.Name,
                        m.DocumentId,
                        m.Document.Name,
                        m.Document.Section.FilialId,
                        m.FileExtension,
                        m.UserHasChanged,
                        m.DateOfChange))
                .FirstOrDefaultAsync();

                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>Get a primary document file data.</summary>
        /// <param name="documentid">documents identifier.</param>
        /// <returns>data.</returns>
        public async Task<QmDocumentFile?> GetPrimaryDocumentFileAsync(Guid documentid)
        {
            try
            {
                // Uses the same ranking as DeletePrimaryDocumentFileAsync: the lowest Num wins,
                // and null is returned for a document with no files.
                var result =await BuildQuery(m => m.DocumentId == documentid)
                    .OrderBy(x => x.Num)
                    .Select(m => new QmDocumentFile(
                        m.Id,
                        m.Num,
                        m.Name,
                        m.DocumentId,
                        m.Document.Name, 
                        m.Document.Section.FilialId, 
                        m.FileExtension,
                        m.UserHasChanged,
                        m.DateOfChange))
                        .FirstOrDefaultAsync();

                return result;
            }
            catch
            {
                throw;
            }
            
        }

        public async Task<int> CountAsync(Guid documentId)
        {
            try
            {
                return await BuildQuery(x => x.DocumentId == documentId).CountAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one page of a document's files. With the defaults it takes the first 500 rows.
        /// orderBy, skip and take are passed to BuildQuery unchanged.
        /// </summary>
        public async Task<IReadOnlyList<QmDocumentFile>> GetDocumentFilesAsync(
            Guid documentId,
            Func<IQueryable<DocumentFile>, IOrderedQueryable<DocumentFile>>? orderBy = null,
            int skip = 0,
            int take = 500)
        {
            try
            {
                 return await BuildQuery(
                    x => x.DocumentId == documentId,
                    orderBy,
                    skip: skip,
                    take: take)
                .Select(m => new QmDocumentFile(
                        m.Id,
                        m.Num,
                        m.Name,
                        m.DocumentId,
                        m.Document.Name,
                        m.Document.Section.FilialId,
                        m.FileExtension,
                        m.UserHasChanged,
                        m.DateOfChange))
                .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Synchronous counterpart of GetDocumentFileAsync that uses the QmDocumentFile overload
        /// carrying FileData, so the file contents are loaded as well.
        /// </summary>
        public QmDocumentFile? GetDocumentFileData(Guid Id)
        {
            try
            {
                var result = BuildQuery(m => m.Id == Id,
                asNoTracking: true)
                .Select(m => new QmDocumentFile(
                        m.Id,
                        m.Num,
                        m.Name,
                        m.DocumentId,
                        m.Document.Name,
                        m.Document.Section.FilialId,
                        m.FileData,
                        m.FileExtension,
                        m.UserHasChanged,
                        m.DateOfChange))
                .FirstOrDefault();


                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads only the FileData column and returns null when no file has this id.
        /// </summary>
        public byte[]? GetDocumentFileBytes(Guid Id)
        {
            try
            {
                var result = BuildQuery(m => m.Id == Id,
                asNoTracking: true)
                .Select(m => m.FileData)
                .FirstOrDefault();

                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Follows the path from file to document to section in a single query to get the filial
        /// id.
        /// </summary>
        public async Task<Guid?> GetFilialIdAsync(Guid Id)
        {
            try
            {
                var result = await BuildQuery(m => m.Id == Id,
                asNoTracking: true)
                .Select(m => m.Document.Section.FilialId)
                .FirstOrDefaultAsync();

                return result;
            }
            catch
            {
                throw;
            }
        }

        public async Task<int> GetNextNumberAsync(Guid documentId)
        {
            try
            {
                // Max over no rows yields null, so the ?? turns a document without files into 0
                // and its first file gets number 1. With existing numbers 1, 2 and 5, the result
                // is 6.
                int num = await BuildQuery(x => x.DocumentId == documentId).MaxAsync(x => x.Num) ?? 0;
                return ++num;
            }
            catch
            {
                throw;
            }
        }

        public IReadOnlyList<DocumentFile> GetFilesByDocumentIds(IEnumerable<Guid> documentIds)
        {
            try
            {
                // Contains is translated into an IN list over documentIds. Full DocumentFile
                // entities are returned, so FileData is loaded for every file, and an empty id
                // list returns no rows.
                var result = BuildQuery(m => documentIds.Contains(m.DocumentId)).ToList();

                return result;
            }
            catch
            {
                throw;
            }
        }

        public IReadOnlyList<DocumentFile> GetFilesByDocumentId(Guid documentId, int? skip)
        {
            try
            {
                // Ordered by Num so that skip is applied to a defined sequence. A null skip is
                // passed on to BuildQuery as is.
                var result = BuildQuery(m => m.DocumentId == documentId, x=>x.OrderBy(o=>o.Num), skip: skip).ToList();

                return result;
            }
            catch
            {
                throw;
            }
        }
    }
}
