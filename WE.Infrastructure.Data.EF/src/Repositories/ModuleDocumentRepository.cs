/*
 * Reads and deletes the link rows that attach documents to modules, through the Entity Framework
 * context and the BuildQuery helper inherited from BaseRepository. Every read starts from
 * BuildQuery with a filter on module, document, link id or group, and most then project in the
 * database into QmModuleTheoryComponent or QmModuleComponentExtended, so only the selected
 * columns, counts and question lists come back. Question figures are taken two ways: questions
 * attached to the given module through ModuleQuestions, and all questions of the document.
 * Deletion is either a set-based delete of a whole module's links or a load-then-remove of one
 * link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using WE.Common.Extensions;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using Microsoft.EntityFrameworkCore;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories
{
    /// <summary>
    /// Sealed and internal, so callers reach it only through IModuleDocumentRepository; shared
    /// query building and single-entity delete come from BaseRepository.
    /// </summary>
    internal sealed class ModuleDocumentRepository :
        BaseRepository<ModuleDocument>, IModuleDocumentRepository
    {
        public ModuleDocumentRepository(WeContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>
        /// Resolves the filial of a link by navigating Module inside the query, so only that one
        /// value is selected and no entity is materialised.
        /// </summary>
        public async Task<Guid?> GetFilialIdAsync(Guid moduleDocumentId)
        {
            try
            {
                return await BuildQuery(m => m.Id == moduleDocumentId).Select(m => m.Module.FilialId).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Z.EntityFramework.Plus DeleteAsync issues one delete statement in the database for all
        /// matching rows without loading them, so tracked entities in this context are not updated
        /// to reflect it; a module with no links deletes nothing.
        /// </summary>
        public async Task DeleteByModuleIdAsync(Guid moduleId)
        {
            try
            {
                await _dbContext.ModuleDocuments.Where(x => x.ModuleId == moduleId).DeleteAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the whole link entity for a module/document pair, or null when the document is
        /// not attached to that module.
        /// </summary>
        public async Task<ModuleDocument> GetAsync(Guid moduleId, Guid documentId)
        {
            try
            {
                return await BuildQuery(x => x.ModuleId == moduleId && x.DocumentId == documentId).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike the list methods, this projection passes the full list of questions attached in
        /// this module (id plus bookmark) instead of just their number.
        /// </summary>
        public async Task<QmModuleTheoryComponent> GetModuleDocumentAsync(Guid moduleId, Guid documentId)
        {
            try
            {
                return await BuildQuery(x => x.ModuleId == moduleId && x.DocumentId == documentId)
                                .Select(x => new QmModuleTheoryComponent(
                                        x.Id,
                                        x.DocumentId,
                                        x.Document.Num,
                                        x.Document.Name,
                                        x.Document.Internal,
                                        x.Document.Section.Name,
                                        x.Document.QuestionsOnUpdating,
                                        x.Document.Section.FilialId,
                                        x.Document.Section.Filial.Name,
                                        x.Grp,
                                        x.ItemInTest,
                                        x.Document.ModuleQuestions.Where(q => q.ModuleId == moduleId).Select(q => new QmName(q.QuestionId, q.Question.BookMark)).ToList(),
                                        x.AllowTrialQuestion,
                                        x.StudyDocParts,
                                        x.Document.Questions.Count(),
                                        x.UserHasChanged,
                                        x.DateOfChange
                                )).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Generic paged listing: the caller supplies the filter and ordering, and paging plus
        /// no-tracking are handed to BuildQuery; moduleid is used only to scope the question count,
        /// not to filter rows.
        /// </summary>
        public async Task<IReadOnlyList<QmModuleTheoryComponent>> GetModuleDocumentsAsync(Guid moduleid,
                                                                                                                                Expression<Func<ModuleDocument, bool>> predicate,
                                                                                                                                Func<IQueryable<ModuleDocument>, IOrderedQueryable<ModuleDocument>> orderBy,
                                                                                                                                int skip,
                                                                                                                                int take)
        {
            try
            {
                return await BuildQuery(predicate: predicate, orderBy: orderBy, includes: null, asNoTracking: true, skip: skip, take: take)
                                .Select(m => new QmModuleTheoryComponent(
                                        m.Id,
                                        m.DocumentId,
                                        m.Document.Num,
                                        m.Document.Name,
                                        m.Document.Internal,
                                        m.Document.Section.Name,
                                        m.Document.QuestionsOnUpdating,
                                        m.Document.Section.FilialId,
                                        m.Document.Section.Filial.Name,
                                        m.Grp,
                                        m.ItemInTest,
                                        m.Document.ModuleQuestions.Count(x => x.ModuleId == moduleid),
                                        m.AllowTrialQuestion,
                                        m.StudyDocParts,
                                        m.Document.Questions.Count(),
                                        m.UserHasChanged,
                                        m.DateOfChange
                                )).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Lists every document of one module with the same projection as the paged overload, but
        /// without caller-supplied order or paging.
        /// </summary>
        public async Task<IList<QmModuleTheoryComponent>> GetModuleDocumentsAsync(Guid moduleid)
        {
            try
            {
                return await BuildQuery(m => m.ModuleId == moduleid).Select(m => new QmModuleTheoryComponent(
                                        m.Id,
                                        m.DocumentId,
                                        m.Document.Num,
                                        m.Document.Name,
                                        m.Document.Internal,
                                        m.Document.Section.Name,
                                        m.Document.QuestionsOnUpdating,
                                        m.Document.Section.FilialId,
                                        m.Document.Section.Filial.Name,
                                        m.Grp,
                                        m.ItemInTest,
                                        m.Document.ModuleQuestions.Count(x => x.ModuleId == moduleid),
                                        m.AllowTrialQuestion,
                                        m.StudyDocParts,
                                        m.Document.Questions.Count(),
                                        m.UserHasChanged,
                                        m.DateOfChange
                                )).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Возвращает наименования документов по теме вхождения в группу.
        /// </summary>
        public async Task<IReadOnlyList<QmModuleTheoryComponent>> GetModuleDocumentsInGroupAsync(Guid moduleid, string grpName)
        {
            try
            {
                // Matches Grp exactly, so a null or different-case group name finds only rows
                // stored with that exact value.
                return await BuildQuery(m => m.ModuleId == moduleid && m.Grp == grpName).Select(m => new QmModuleTheoryComponent(
                                        m.Id,
                                        m.DocumentId,
                                        m.Document.Num,
                                        m.Document.Name,
                                        m.Document.Internal,
                                        m.Document.Section.Name,
                                        m.Document.QuestionsOnUpdating,
                                        m.Document.Section.FilialId,
                                        m.Document.Section.Filial.Name,
                                        m.Grp,
                                        m.ItemInTest,
                                        m.Document.ModuleQuestions.Count(x => x.ModuleId == moduleid),
                                        m.AllowTrialQuestion,
                                        m.StudyDocParts,
                                        m.Document.Questions.Count(),
                                        m.UserHasChanged,
                                        m.DateOfChange
                                )).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a dynamic predicate: the link with this id, and, when grp has non-whitespace
        /// text, also every link of the module in that group, so a null, empty or blank grp yields
        /// at most the single link.
        /// </summary>
        public async Task<IReadOnlyList<ModuleDocument>> GetModuleDocumentsAsync(Guid id, Guid moduleid, string grp)
        {
            try
            {
                var predicate = PredicateBuilder.True<ModuleDocument>().And(m => m.Id == id);

                if (!String.IsNullOrWhiteSpace(grp))
                    predicate = predicate.Or(m => m.ModuleId == moduleid && m.Grp == grp);

                return await BuildQuery(predicate).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same idea for many links at once: ids and grps are turned into IN lists by the query
        /// provider; links with a null or empty Grp can only match through ids.
        /// </summary>
        public async Task<IReadOnlyList<ModuleDocument>> GetModuleDocumentsAsync(Guid moduleid, IEnumerable<Guid> ids, IEnumerable<string> grps)
        {
            try
            {
                return await BuildQuery(m => ids.Contains(m.Id) ||
                                                                  (!String.IsNullOrEmpty(m.Grp) && m.ModuleId == moduleid && grps.Contains(m.Grp))
                            ).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Collects test-building data for the module links of one program, optionally narrowed to
        /// a single module by name.
        /// </summary>
        public async Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleDocumentTestDataAsync(Guid programId, string moduleName)
        {
            try
            {
                // Keeps links whose module belongs to the program and whose ComponentType enum has
                // the underlying value zero.
                var predicate = PredicateBuilder.True<ModuleDocument>().And(x => x.Module.Programs.Count(p => p.ProgramId == programId) > 0 && (int)x.Module.ComponentType == 0);

                if (!String.IsNullOrEmpty(moduleName))
                {
                    // The input is normalised once here and the stored name is trimmed and
                    // lowercased in the query, so " Intro " matches a module named "intro"; a
                    // blank name such as "  " is not null or empty, becomes "" and then matches
                    // only modules whose trimmed name is empty.
                    moduleName = moduleName.Trim().ToLower();
                    predicate = predicate.And(x => x.Module.Name.Trim().ToLower() == moduleName);
                }

                return await BuildQuery(predicate).Select(m => new QmModuleComponentExtended(
                                                                                                m.DocumentId,
                                                                                                m.Grp,
                                                                                                m.ItemInTest,
                                                                                                m.Document.ModuleQuestions.Where(q => q.ModuleId == m.ModuleId).Select(x => x.QuestionId).ToList(),
                                                                                                m.Document.QuestionsOnUpdating
                                                                                            )).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same projection as the program-based overload, restricted to a single module by id.
        /// </summary>
        public async Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleDocumentTestDataAsync(Guid moduleId)
        {
            try
            {
                return await BuildQuery(x => x.ModuleId == moduleId).Select(m => new QmModuleComponentExtended(
                                                                                                m.DocumentId,
                                                                                                m.Grp,
                                                                                                m.ItemInTest,
                                                                                                m.Document.ModuleQuestions.Where(mq => mq.ModuleId == m.ModuleId).Select(x => x.QuestionId).ToList(),
                                                                                                m.Document.QuestionsOnUpdating
                                                                                            )).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Smaller projection for training: only the fields needed to study a document and the
        /// bookmarks of its questions in this module.
        /// </summary>
        public async Task<QmModuleTheoryComponent> GetModuleDocumentTrainingDataAsync(Guid moduleId, Guid documentId)
        {
            try
            {
                return await BuildQuery(x => x.ModuleId == moduleId && x.DocumentId == documentId).Select(x => new QmModuleTheoryComponent(
                                        x.Id,
                                        x.DocumentId,
                                        x.AllowTrialQuestion,
                                        x.StudyDocParts,
                                        x.Document.QuestionsOnUpdating,
                                        x.Document.ModuleQuestions.Where(m => m.ModuleId == moduleId).Select(q => q.Question.BookMark).ToList()
                                )).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the link first and removes it through the base class, so a missing pair is a
        /// silent no-op rather than an error, and unlike the module-wide delete this goes through
        /// the context's change tracking.
        /// </summary>
        public async Task DeleteAsync(Guid moduleId, Guid documentId)
        {
            try
            {
                var md = await BuildQuery(x => x.ModuleId == moduleId && x.DocumentId == documentId).FirstOrDefaultAsync();

                if (md != null)
                    await DeleteAsync(md);
            }
            catch
            {
                throw;
            }
        }
    }
}
