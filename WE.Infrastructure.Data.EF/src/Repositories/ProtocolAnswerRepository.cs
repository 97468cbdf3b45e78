/*
 * Reads protocol answers through the inherited BuildQuery helper, either all answers of one
 * question as entities or a filtered, ordered and paged page projected into QmProtocolAnswer query
 * models. Both methods run their query once with ToListAsync, so an empty match gives an empty
 * list, not null.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class ProtocolAnswerRepository : ReferenceRepository<ProtocolAnswer>, IProtocolAnswerRepository
    {
        public ProtocolAnswerRepository(WeContext dbContext) : base(dbContext) { }

        public async Task<IList<ProtocolAnswer>> GetAnswersByQuestionIdAsync(Guid questionId)
        {
            try
            {
                // Matches on the foreign key ProtocolQuestionId, so the answers' question entity
                // does not need to be loaded.
                var query = BuildQuery(x => x.ProtocolQuestionId == questionId);
                var result = await query.ToListAsync();
                return result;
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmProtocolAnswer>> GetProtocolAnswersAsync(Expression<Func<ProtocolAnswer, bool>> predicate, Func<IQueryable<ProtocolAnswer>, IOrderedQueryable<ProtocolAnswer>>? orderBy, int skip, int take)
        {
            try
            {
                var query = BuildQuery(predicate, orderBy, skip: skip, take: take);
                // Projecting in Select makes EF Core read only these eight columns. The
                // constructor receives them in this order, so it must change along with
                // QmProtocolAnswer's parameter list. The results are not tracked entities.
                var result = await query.Select(a => new QmProtocolAnswer(a.Id, a.Num, a.Name, a.Conformity, a.Numeric, a.Prec, a.Correct, a.Answer)).ToListAsync();
                return result;
            }
            catch
            {
                throw;
            }
        }
    }
}
