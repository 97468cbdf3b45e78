/*
 * Reads Ticket records through the base repository's BuildQuery, which takes a filter and
 * optionally an ordering, paging values and navigations to include. Each method shapes the result
 * for one use: a single value, a projected query model, a page of table rows, full entities, or
 * one random ticket with its questions and answers. The methods share only the context handed to
 * the base class and can be called in any order. All but GetRandomTicket run asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class TicketRepository : BaseRepository<Ticket>, ITicketRepository
    {
        public TicketRepository(WeContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>
        /// Projects the matching ticket's Program.FilialId and takes the first value, so when no
        /// ticket has this id the result is the default of that projection.
        /// </summary>
        public async Task<Guid?> GetFilialIdAsync(Guid ticketId)
        {
            try
            {
                var result = await BuildQuery(m => m.Id == ticketId).Select(m => m.Program.FilialId).FirstOrDefaultAsync();
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Takes the highest Num among the program's tickets and adds one; Num is nullable here, so
        /// a program with no tickets yields null from MaxAsync and the method returns 1. For
        /// example, numbers 1, 2 and 5 give 6.
        /// </summary>
        public async Task<int> GetNextNumberAsync(Guid programId)
        {
            try
            {
                var result = await BuildQuery(m => m.ProgramId == programId).MaxAsync(x => x.Num);
                return (result ?? 0) + 1;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Projects only the fields QmTicket needs rather than loading the entity, and
        /// FirstOrDefaultAsync gives the default when the id is not found.
        /// </summary>
        public async Task<QmTicket> GetTicketAsync(Guid id)
        {
            try
            {
                return await BuildQuery(m => m.Id == id).Select(m => new QmTicket
                (
                    m.Id, 
                    m.Num,
                    m.ProgramId,
                    m.UserHasChanged,
                    m.DateOfChange
                )).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The caller supplies the filter, ordering and paging, and BuildQuery applies them before
        /// the projection. The program name and question count are read inside the same query
        /// rather than loaded as separate entities.
        /// </summary>
        public async Task<IReadOnlyList<QmTicketTable>> GetTicketsAsync(
            Expression<Func<Ticket, bool>> predicate,
            Func<IQueryable<Ticket>, IOrderedQueryable<Ticket>> orderBy,
            int skip,
            int take
            )
        {
            try
            {
                var query = BuildQuery(predicate, orderBy, skip: skip, take: take);
                return await query.Select(m => new QmTicketTable
                (
                    m.Id,
                    m.Num,
                    m.ProgramId,
                    m.Program.Name,
                    m.UserHasChanged,
                    m.DateOfChange,
                    m.Questions.Count()
                )).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns whole Ticket entities with the Questions navigation included. Ids with no ticket
        /// are skipped, and a repeated id still matches its ticket only once.
        /// </summary>
        public async Task<IReadOnlyList<Ticket>> GetTicketsFullDataSetAsync(IEnumerable<Guid> ids)
        {
            try
            {
                var includingRelations = new List<Expression<Func<Ticket, object>>>
                {
                    m => m.Questions
                };

                return await BuildQuery(m => ids.Contains(m.Id), null, includingRelations).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Starts from an always-true predicate and adds the program and non-empty-questions
        /// condition. Ordering by Guid.NewGuid() shuffles the rows on each call, so FirstOrDefault
        /// picks one qualifying ticket at random, or the default when none qualifies.
        /// </summary>
        public QmTicketTestingData GetRandomTicket(Guid programId)
        {
            try
            {
                var predicate = PredicateBuilder.True<Ticket>();
                predicate = predicate.And(x => x.ProgramId == programId && x.Questions.Count() != 0);
                var query = BuildQuery(predicate, o => o.OrderBy(x => Guid.NewGuid()));

                // Here m is an entry of the ticket's Questions collection: question, document,
                // section and filial details come through m.Question, while UserHasChanged and
                // DateOfChange come from the entry itself. Each question's answers are projected
                // into a nested list.
                return query.Select(x => new QmTicketTestingData(
                    x.Id, x.Num, x.Questions.Select(
                        m => new QmQuestionExtended
                        (
                            m.Question.Id,
                            m.Question.Num,
                            m.Question.Name,
                            m.Question.QuestType,
                            m.Question.BookMark,
                            m.Question.ShowHint,
                            m.Question.Weight,
                            m.Question.DocumentId,
                            m.Question.Document.Name,
                            m.Question.Document.SectionId,
                            m.Question.Document.Section.Name,
                            m.Question.Document.Section.FilialId,
                            m.Question.Document.Section.Filial.Name,
                            m.Question.FilialId,
                            m.Question.Filial.Name,
                            m.Question.FileExtension,
                            m.Question.FileData,
                            m.UserHasChanged,
                            m.DateOfChange,
                            m.Question.Answers.Select(a => new QmAnswer
                            (
                                a.Id, 
                                a.Num, 
                                a.Name,
                                a.Conformity,
                                a.Numeric, 
                                a.Prec,
                                a.Correct
                            )
                            ).ToList() 
                        )
                    ).ToList()
               )).FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
    }
}
