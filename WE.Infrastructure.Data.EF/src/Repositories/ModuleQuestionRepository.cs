/*
 * Manages ModuleQuestion rows, each linking a module, a document and a question. Deletes use the
 * Z.EntityFramework.Plus batch DeleteAsync, which sends one DELETE statement to the database
 * without loading rows or calling SaveChanges, so entities already tracked by the context are not
 * marked removed. The deleted-row count it returns is discarded here. Reads project from the link
 * to its question and on to the question's document, section and filial, and in table rows the Id
 * is the link's, not the question's. The random pick orders matches by EF.Functions.Random() and
 * takes the first, so repeated calls may return different questions.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <summary>
/// Links between a module, a document of its theory unit and the questions chosen from it.
/// </summary>
internal sealed class ModuleQuestionRepository : BaseRepository<ModuleQuestion>, IModuleQuestionRepository
{
    public ModuleQuestionRepository(WeContext dbContext) : base(dbContext) { }

    /// <summary>
    /// The filial comes from the link's module, and the cast to Guid? lets a missing link come back
    /// as null.
    /// </summary>
    public async Task<Guid?> GetFilialIdAsync(Guid id)
        => await BuildQuery(m => m.Id == id).Select(m => (Guid?)m.Module.FilialId).FirstOrDefaultAsync();

    public async Task DeleteByModuleIdAsync(Guid moduleId)
        => await BuildQuery(m => m.ModuleId == moduleId).DeleteAsync();

    /// <summary>
    /// Deletes narrow step by step: all links of a module, then one document's links, then a set of
    /// documents, then chosen questions of one document.
    /// </summary>
    public async Task DeleteAsync(Guid moduleId, Guid documentId)
        => await BuildQuery(m => m.ModuleId == moduleId && m.DocumentId == documentId).DeleteAsync();

    /// <summary>
    /// An empty documentIds set matches nothing, so no row is deleted.
    /// </summary>
    public async Task DeleteAsync(Guid moduleId, IEnumerable<Guid> documentIds)
        => await BuildQuery(m => m.ModuleId == moduleId && documentIds.Contains(m.DocumentId)).DeleteAsync();

    public async Task DeleteAsync(Guid moduleId, Guid documentId, IEnumerable<Guid> questionIds)
        => await BuildQuery(m => m.ModuleId == moduleId && m.DocumentId == documentId && questionIds.Contains(m.QuestionId)).DeleteAsync();

    /// <summary>
    /// One page of the module's question links, each as the row of its question.
    /// </summary>
    public async Task<IReadOnlyList<QmQuestionTable>> GetModuleQuestionsAsync(Expression<Func<ModuleQuestion, bool>> predicate,
        Func<IQueryable<ModuleQuestion>, IOrderedQueryable<ModuleQuestion>> orderBy, int skip, int take)
        => await BuildQuery(predicate, orderBy, skip: skip, take: take)
            .Select(m => new QmQuestionTable(m.Id, m.Question.Num, m.Question.Name, m.Question.QuestType, m.Question.BookMark,
                m.Question.ShowHint, m.Question.Weight, m.Question.DocumentId, m.Question.Document.Name, m.Question.Document.SectionId,
                m.Question.Document.Section.Name, m.Question.Document.Section.FilialId, m.Question.Document.Section.Filial.Name,
                m.Question.FilialId, m.Question.Filial.Name, m.Question.FileExtension, m.UserHasChanged, m.DateOfChange,
                m.Question.Answers.Count, m.Question.Tickets.Count, m.Question.Modules.Count))
            .ToListAsync();

    /// <summary>
    /// A question chosen at random among those the module takes from the document under this
    /// bookmark, with its answers; null when there is none.
    /// </summary>
    public async Task<QmQuestionExtended> GetRandomQuestionAsync(Guid moduleId, Guid documentId, string bookMark)
        => await BuildQuery(m => m.ModuleId == moduleId && m.DocumentId == documentId && m.Question.BookMark == bookMark,
                q => q.OrderBy(m => Microsoft.EntityFrameworkCore.EF.Functions.Random()))
            .Select(m => m.Question)
            .Select(m => new QmQuestionExtended(m.Id, m.Num, m.Name, m.QuestType, m.BookMark, m.ShowHint, m.Weight,
                m.DocumentId, m.Document.Name, m.Document.SectionId, m.Document.Section.Name, m.Document.Section.FilialId,
                m.Document.Section.Filial.Name, m.FilialId, m.Filial.Name, m.FileExtension, m.FileData, m.UserHasChanged, m.DateOfChange,
                m.Answers.OrderBy(a => a.Num).Select(a => new QmAnswer(a.Id, a.Num, a.Name, a.Conformity, a.Numeric, a.Prec, a.Correct)).ToList()))
            .FirstOrDefaultAsync();
}
