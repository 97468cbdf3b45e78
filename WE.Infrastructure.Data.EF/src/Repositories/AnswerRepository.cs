/*
 * Reads Answer rows through EF Core for the answer repository interface. Each method narrows the
 * base query to one answer id, one question id, one document id, or a caller's predicate, then
 * projects a single value, counts, takes a maximum or lists the matching answers.
 */
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed class AnswerRepository : BaseRepository<Answer>, IAnswerRepository
{
    public AnswerRepository(WeContext dbContext) : base(dbContext)
    {
    }

    public async Task<Guid?> GetFilialIdAsync(Guid id)
    {
        try
        {
            // Walks from the answer to its question, document and section and returns that
            // section's FilialId, unlike GetPublisherIdAsync, which reads the FilialId stored on
            // the question itself.
            return await BuildQuery(m => m.Id == id).Select(m => m.Question.Document.Section.FilialId).FirstOrDefaultAsync();
        }
        catch
        {
            throw;
        }
    }
    
    public async Task<Guid?> GetPublisherIdAsync(Guid id)
    {
        try
        {
            return await BuildQuery(m => m.Id == id).Select(m => m.Question.FilialId).FirstOrDefaultAsync();
        }
        catch
        {
            throw;
        }
    }
    
    public async Task<Guid> GetQuestionIdAsync(Guid id)
    {
        try
        {
            return await BuildQuery(m => m.Id == id).Select(m => m.QuestionId).FirstOrDefaultAsync();
        }
        catch
        {
            throw;
        }
    }

    public Question GetQuestionByAnswerId(Guid id)
    {
        try
        {
            // Runs synchronously and yields null when no answer has the id.
            return BuildQuery(m => m.Id == id).Select(m => m.Question).FirstOrDefault();
        }
        catch
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<Answer>> GetQuestionAnswersAsync(Guid questionId) =>
        await BuildQuery(m => m.QuestionId == questionId, asNoTracking: true).ToListAsync();

    public async Task<int> GetNextNumberAsync(Guid questionId)
    {
        try
        {
            // Casting Num to int? lets MaxAsync return null for a question with no answers, which
            // becomes 0 and gives 1; if the highest Num is 4, the result is 5.
            return (await BuildQuery(m => m.QuestionId == questionId).MaxAsync(x => (int?) x.Num) ?? 0) + 1;
        }
        catch
        {
            throw;
        }
    }

    public async Task<int> CountAsync(Guid questionId)
    {
        try
        {
            return await BuildQuery(m => m.QuestionId == questionId).CountAsync();
        }
        catch
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<Answer>> GetAnswersByDocumentIdAsync(Guid documentId)
    {
        try
        {
            return await BuildQuery(m => m.Question.DocumentId == documentId).ToListAsync();
        }
        catch
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<Answer>> GetAnswersAsync(System.Linq.Expressions.Expression<Func<Answer, bool>> predicate,
        Func<IQueryable<Answer>, IOrderedQueryable<Answer>> orderBy, int skip,
        int take)
    {
        try
        {
            // Passes null for the third BuildQuery parameter and forwards skip and take as named
            // arguments for paging.
            return await BuildQuery(predicate, orderBy, null, skip: skip, take: take).ToListAsync();
        }
        catch
        {
            throw;
        }
    }
}
