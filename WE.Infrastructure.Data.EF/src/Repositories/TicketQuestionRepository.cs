/*
 * Reads ticket questions through the base BuildQuery, each method as one database query and none
 * relying on another: the branch of a row's course, the next number within a ticket, and a page of
 * rows joined with their question, document, section and branch names and answer count.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <summary>
/// Questions included in the tickets of a course, numbered within their ticket.
/// </summary>
internal sealed class TicketQuestionRepository : BaseRepository<TicketQuestion>, ITicketQuestionRepository
{
    public TicketQuestionRepository(WeContext dbContext) : base(dbContext) { }

    /// <summary>
    /// Follows the ticket to its course, and gives null when no row has this id or the course has
    /// no branch.
    /// </summary>
    public async Task<Guid?> GetFilialIdAsync(Guid id)
        => await BuildQuery(m => m.Id == id).Select(m => m.Ticket.Program.FilialId).FirstOrDefaultAsync();

    /// <summary>
    /// Gaps are not reused: numbers 1, 2 and 5 give 6, not 3. A ticket with no questions makes
    /// MaxAsync give null, so the result is 0 + 1 = 1.
    /// </summary>
    public async Task<int> GetNextNumberAsync(Guid ticketId)
        => (await BuildQuery(m => m.TicketId == ticketId).MaxAsync(m => m.Num) ?? 0) + 1;

    /// <summary>
    /// One page of ticket questions, each as the row of its question with its number in the ticket.
    /// </summary>
    public async Task<IReadOnlyList<QmTicketQuestionTable>> GetTicketQuestionsAsync(Expression<Func<TicketQuestion, bool>> predicate,
        Func<IQueryable<TicketQuestion>, IOrderedQueryable<TicketQuestion>> orderBy, int skip, int take)
        => await BuildQuery(predicate, orderBy, skip: skip, take: take)
            .Select(m => new QmTicketQuestionTable(m.Id, m.Num, m.Question.Num, m.Question.Name, m.Question.QuestType, m.Question.BookMark,
                m.Question.ShowHint, m.Question.Weight, m.Question.DocumentId, m.Question.Document.Name, m.Question.Document.SectionId,
                m.Question.Document.Section.Name, m.Question.Document.Section.FilialId, m.Question.Document.Section.Filial.Name,
                m.Question.FilialId, m.Question.Filial.Name, m.Question.FileExtension, m.UserHasChanged, m.DateOfChange,
                m.Question.Answers.Count))
            .ToListAsync();
}
