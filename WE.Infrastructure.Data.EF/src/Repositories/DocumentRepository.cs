/*
 * Reads Document data through Entity Framework Core and turns it into existence flags, filial
 * identifiers, next document numbers, query-model projections and report rows. Each method passes
 * its filter, ordering and optional includes to the inherited BuildQuery, or BuildQuery2 in one
 * case, and then shapes the result. Most methods use Select to read related data straight from the
 * query: section, filial, departments, latest file and module links. Only GetDocumentFullDataSet
 * and GetDocumentsIncludeSectionAsync return Document entities, and they load related collections
 * through Include. No method writes, and every named BuildQuery call passes asNoTracking: true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    /// <summary>
    /// Read-side repository for Document that adds query and report methods on top of the generic
    /// reference repository it inherits from.
    /// </summary>
    internal sealed class DocumentRepository : ReferenceRepository<Document>, IDocumentRepository
    {
        public DocumentRepository(WeContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>
        /// The query selects the Id of the first document whose DebId equals debId. When nothing
        /// matches, FirstOrDefaultAsync yields default(Guid), which is Guid.Empty, and the
        /// comparison gives false.
        /// </summary>
        public async Task<bool> ExistsDebLinkAsync(Guid debId)
        {
            try
            {
                return (await BuildQuery(
                    predicate: m => m.DebId != null && m.DebId == debId,
                    orderBy: null,
                    includes: null,
                    asNoTracking: true)
                .Select(m => m.Id)
                .FirstOrDefaultAsync()) != Guid.Empty;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the distinct FilialId values of the sections of the given documents. Documents
        /// whose section has no filial add a single null entry after Distinct, and ids that match
        /// no document add nothing.
        /// </summary>
        public async Task<IEnumerable<Guid?>> GetFilialIdsByDocumentIdsAsync(IEnumerable<Guid> ids)
        {
            try
            {
                // An empty input returns an empty list without running a query. Count() enumerates
                // ids, and the query enumerates it again, so the sequence must be safe to read
                // twice.
                if (ids.Count() == 0)
                {
                    return new List<Guid?>();
                }

                return await BuildQuery(
                        predicate: m => ids.Contains(m.Id),
                        orderBy: null,
                        includes: null,
                        asNoTracking: true)
                    .Select(m => m.Section.FilialId)
                    .Distinct()
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Computes one more than the highest Num in the chosen scope. Example: a section holding
        /// documents numbered 3 and 7 returns 8, and an empty scope returns 1.
        /// </summary>
        public async Task<int> GetNextNumberAsync(Guid? filialId, Guid? sectionId)
        {
            try
            {
                var predicate = PredicateBuilder.True<Document>();

                // sectionId takes precedence over filialId. When both are null, no condition is
                // added and the maximum is taken over every document BuildQuery returns.
                if (sectionId != null)
                {
                    predicate = predicate.And(m => m.SectionId == sectionId.Value);
                }
                else if (filialId != null)
                {
                    predicate = predicate.And(m => m.Section.FilialId == filialId.Value);
                }

                return (await BuildQuery(
                    predicate: predicate,
                    orderBy: null,
                    includes: null,
                    asNoTracking: true)
                    .MaxAsync(x => (int?)x.Num) ?? 0) + 1;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null both when no document has this id and when the document's section has no
        /// FilialId. Callers cannot tell these two cases apart.
        /// </summary>
        public async Task<Guid?> GetFilialIdAsync(Guid documentId)
        {
            try
            {
                return await BuildQuery(
                        predicate: m => m.Id == documentId,
                        orderBy: null,
                        includes: null,
                        asNoTracking: true)
                    .Select(m => m.Section.FilialId)
                    .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Table projection with optional paging. skip and take go to BuildQuery together with the
        /// caller's ordering, so a stable orderBy is needed for consistent pages.
        /// </summary>
        public async Task<IReadOnlyList<QmDocumentTable>> GetDocumentsAsync(Expression<Func<Document, bool>> predicate, Func<IQueryable<Document>, IOrderedQueryable<Document>> orderBy, int? skip = null, int? take = null)
        {
            try
            {
                return await BuildQuery(
                        predicate: predicate,
                        orderBy: orderBy,
                        includes: null,
                        asNoTracking: true,
                        skip: skip,
                        take: take)
                    .Select(m => new QmDocumentTable(
                        m.Id,
                        m.Num,
                        m.Name,
                        m.Internal,
                        m.SectionId,
                        m.Section.Name,
                        m.Section.FilialId,
                        m.Section.Filial.Name,
                        m.DateOfPublication,
                        m.ValidByDate,
                        m.ApprovedBy,
                        m.Note,
                        m.QuestionsPlan,
                        m.QuestionsOnUpdating,
                        m.DebId,
                        m.DebName,
                        m.DebVersion,
                        m.DebDateOfChange,
                        m.Departments.Select(x => new QmName(
                            x.DepartmentId,
                            x.Department.Name)).ToList(),
                        m.Files
                            .OrderByDescending(x => x.DateOfChange)
                            .Select(x => new QmDocumentFile(
                                x.Id,
                                x.Num,
                                x.Name,
                                x.FileExtension,
                                x.UserHasChanged,
                                x.DateOfChange))
                            .FirstOrDefault(),
                        m.Questions.Count(),
                        m.Modules.Count(),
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
        /// Single-document projection built like the table row, but without DebDateOfChange and the
        /// two counts. It returns null when the id does not exist.
        /// </summary>
        public async Task<QmDocument> GetDocumentAsync(Guid id)
        {
            try
            {
                return await BuildQuery(
                        predicate: m => m.Id == id,
                        orderBy: null,
                        includes: null,
                        asNoTracking: true)
                    .Select(m => new QmDocument(
                        m.Id,
                        m.Num,
                        m.Name,
                        m.Internal,
                        m.SectionId,
                        m.Section.Name,
                        m.Section.FilialId,
                        m.Section.Filial.Name,
                        m.DateOfPublication,
                        m.ValidByDate,
                        m.ApprovedBy,
                        m.Note,
                        m.QuestionsPlan,
                        m.QuestionsOnUpdating,
                        m.DebId,
                        m.DebName,
                        m.DebVersion,
                        m.Departments.Select(x => new QmName(
                            x.DepartmentId,
                            x.Department.Name)).ToList(),
                        m.Files
                            .OrderByDescending(x => x.DateOfChange)
                            .Select(x => new QmDocumentFile(
                                x.Id,
                                x.Num,
                                x.Name,
                                x.FileExtension,
                                x.UserHasChanged,
                                x.DateOfChange))
                            .FirstOrDefault(),
                        m.UserHasChanged,
                        m.DateOfChange))
                    .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same projection as GetDocumentAsync for a set of ids. The order is not defined because
        /// orderBy is null, and ids with no matching document are simply absent.
        /// </summary>
        public async Task<IReadOnlyList<QmDocument>> GetDocumentsAsync(IEnumerable<Guid> ids)
        {
            try
            {
                return await BuildQuery(
                        predicate: m => ids.Contains(m.Id),
                        orderBy: null,
                        includes: null,
                        asNoTracking: true)
                    .Select(m => new QmDocument(
                        m.Id,
                        m.Num,
                        m.Name,
                        m.Internal,
                        m.SectionId,
                        m.Section.Name,
                        m.Section.FilialId,
                        m.Section.Filial.Name,
                        m.DateOfPublication,
                        m.ValidByDate,
                        m.ApprovedBy,
                        m.Note,
                        m.QuestionsPlan,
                        m.QuestionsOnUpdating,
                        m.DebId,
                        m.DebName,
                        m.DebVersion,
                        m.Departments.Select(x => new QmName(
                            x.DepartmentId,
                            x.Department.Name)).ToList(),
                        m.Files
                            .OrderByDescending(x => x.DateOfChange)
                            .Select(x => new QmDocumentFile(
                                x.Id,
                                x.Num,
                                x.Name,
                                x.FileExtension,
                                x.UserHasChanged,
                                x.DateOfChange))
                            .FirstOrDefault(),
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
        /// Synchronous load of one Document entity with its Departments, Questions and each
        /// question's Answers. Arguments go to BuildQuery2 by position: filter, no ordering, the
        /// include chain and true. Returns null when the id is not found.
        /// </summary>
        public Document GetDocumentFullDataSet(Guid id)
        {
            try
            {
                return BuildQuery2(
                    m => m.Id == id,
                    null,
                    source => source
                        .Include(q => q.Departments)
                        .Include(q => q.Questions)
                        .ThenInclude(q => q.Answers),
                    true)
                    .FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns full Document entities with only the Section navigation loaded through the
        /// include list. Other navigations are left as loaded by BuildQuery.
        /// </summary>
        public async Task<IReadOnlyList<Document>> GetDocumentsIncludeSectionAsync(IEnumerable<Guid> ids)
        {
            try
            {
                return await BuildQuery(
                    predicate: m => ids.Contains(m.Id),
                    orderBy: null,
                    includes: new List<Expression<Func<Document, object>>>
                    {
                        m => m.Section
                    },
                    asNoTracking: true)
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds one report row per document with its total question count and the modules that
        /// use it. Modules are sorted by their Num. For each module, the program names are sorted
        /// by Owner.
        /// </summary>
        public async Task<IReadOnlyList<QmDocumentUsedInModulesReport>> DocumentsUsedInModulesReportData(Expression<Func<Document, bool>> predicate, Func<IQueryable<Document>, IOrderedQueryable<Document>> orderBy)
        {
            try
            {
                return await BuildQuery(
                        predicate: predicate,
                        orderBy: orderBy,
                        includes: null,
                        asNoTracking: true)
                    .Select(m => new QmDocumentUsedInModulesReport(
                        m.Id,
                        m.Num,
                        m.Name,
                        m.Questions.Count(),
                        m.Modules
                            .OrderBy(t => t.Module.Num)
                            .Select(t => new QmDocumentUsedInModulesReport.QmDocumentModule(
                                t.Module.Num,
                                t.Module.Name,
                                t.Module.Questions.Where(x => x.DocumentId == m.Id).Count(),
                                t.Module.Programs
                                    .OrderBy(x => x.Owner)
                                    .Select(x => x.Program.Name)
                                    .ToList()))
                            .ToList()))
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Ordering is fixed here and not taken from the caller: QuestionsOnUpdating first, then
        /// Num, then Name.
        /// </summary>
        public async Task<IReadOnlyList<QmDocumentWithQuestionOnUpdateReport>> GetDocumentWithQuestionOnUpdateReportDataAsync(Expression<Func<Document, bool>> predicate)
        {
            try
            {
                return await BuildQuery(
                        predicate: predicate,
                        orderBy: src => src.OrderBy(x => x.QuestionsOnUpdating).ThenBy(x => x.Num).ThenBy(x => x.Name),
                        includes: null,
                        asNoTracking: true)
                    .Select(m => new QmDocumentWithQuestionOnUpdateReport(
                        m.Id,
                        m.Num,
                        m.Name,
                        m.Section.Name,
                        m.QuestionsOnUpdating,
                        m.Departments.Select(d => new KeyValuePair<string, IReadOnlyList<string>>(d.Department.Name, d.Department.Users.Where(u => !string.IsNullOrEmpty(u.Email) && u.DepartmentCurator).Select(u => u.Email).ToList())).ToList()))
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
