/*
 * Reads protocol questions from the EF context through the inherited BuildQuery, filtering by
 * question or theme id, or by a caller's predicate, and projecting rows into query models or
 * returning entities. The async methods finish with ToListAsync or FirstOrDefaultAsync, and the
 * others with ToList or FirstOrDefault. Each body rethrows whatever it catches, so exceptions
 * reach the caller unchanged.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.QueryModels;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class ProtocolQuestionRepository : ReferenceRepository<ProtocolQuestion>, IProtocolQuestionRepository
    {
        #region Constructor

        public ProtocolQuestionRepository(WeContext dbContext) : base(dbContext)
        {
        }

        #endregion

        /// <summary> Get all questions identifiers in theme</summary>
        public async Task<IList<Guid>> GetQuestionIdsInThemeAsync(Guid themeId)
        {
            try
            {
                // Orders by Num so the ids come back in question order; a theme with no questions
                // yields an empty list.
                return await BuildQuery(predicate: x => x.ProtocolThemeId == themeId,
                        orderBy: x => x.OrderBy(o => o.Num), asNoTracking: false)
                    .Select(x => x.Id).ToListAsync();
            }
            catch
            {
                throw;
            }
            
        }

        public QmFile GetQuestionFileData(Guid id)
        {
            try
            {
                // Projects only Id, FileData and FileExtension into the result; an id with no
                // matching row returns default.
                return BuildQuery(predicate: x => x.Id == id, asNoTracking: false).Select(
                    m => new QmFile(m.Id, m.FileData, m.FileExtension)).FirstOrDefault();
            }
            catch
            {
                throw;
            }
            
        }
        
        /// <summary>Get Protocol theme Questions</summary>
        public IReadOnlyList<ProtocolQuestion> GetQuestionsInTheme(Guid themeId)
        {
            try
            {
                // Includes Answers so each returned entity carries its answers; the entities are
                // returned as-is rather than projected.
                return BuildQuery(x => x.ProtocolThemeId == themeId,
                    includes: new List<Expression<Func<ProtocolQuestion, object>>> { m => m.Answers },
                    asNoTracking: false).ToList();
            }
            catch
            {
                throw;
            }
            
        }

        public async Task<QmProtocolQuestionExtended> GetQuestionAsync(Guid id)
        {
            try
            {
                // Answers are ordered by Num inside the projection before being mapped; an unknown
                // id returns default.
                return await BuildQuery(x => x.Id == id, asNoTracking: false).Select(x => new QmProtocolQuestionExtended(x.Id,
                    x.Num,
                    x.Name,
                    x.QuestType,
                    x.DocumentId,
                    x.DocumentName,
                    x.BookMark,
                    x.ShowHint,
                    x.FileExtension, x.Answers.OrderBy(x => x.Num).Select(x => new QmProtocolAnswer(x.Id,
                        x.Num,
                        x.Name,
                        x.Conformity,
                        x.Numeric,
                        x.Prec,
                        x.Correct,
                        x.Answer)).ToList())).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// predicate and orderBy may be null; skip and take page the rows, e.g. skip 20 with take
        /// 10 gives the third page of ten.
        /// </summary>
        public async Task<IReadOnlyList<QmProtocolQuestionTable>> GetProtocolQuestionsAsync(
            System.Linq.Expressions.Expression<Func<ProtocolQuestion, bool>>? predicate,
            Func<IQueryable<ProtocolQuestion>, IOrderedQueryable<ProtocolQuestion>>? orderBy, int skip, int take)
        {
            try
            {
                // Positional arguments pass no includes and asNoTracking true, unlike the other
                // methods. Each answer becomes a pair of its Correct flag and Answer value, with
                // no ordering applied to the answers.
                return await BuildQuery(predicate, orderBy, null, true, skip, take)
                    .Select(m => new QmProtocolQuestionTable(m.Id, m.Num,
                        m.Name,
                        m.QuestType,
                        m.DocumentId,
                        m.DocumentName,
                        m.BookMark,

                        m.Answers.Select(a => new KeyValuePair<bool, double?>(a.Correct,
                            a.Answer)).ToList())).ToListAsync();
            }
            catch
            {
                throw;
            }
        }
        // END CLASS
    }
}
