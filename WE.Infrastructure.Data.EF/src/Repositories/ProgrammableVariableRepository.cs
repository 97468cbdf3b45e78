/*
 * Reads programmable variables through the inherited BuildQuery helper. One method finds the
 * filial a variable belongs to by following the variable's option to that option's task. Another
 * returns a filtered, ordered and paged list of variables, and a third synchronously fetches the
 * option that owns a variable. The two single-item lookups filter by Id and take the first match,
 * so an unknown id gives a default result rather than an exception.
 */
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class ProgrammableVariableRepository : BaseRepository<ProgrammableVariable>, IProgrammableVariableRepository
    {
        public ProgrammableVariableRepository(WeContext dbContext) : base(dbContext) { }

        public async Task<Guid?> GetFilialIdAsync(Guid variableId)
        {
            try
            {
                var query = BuildQuery(m => m.Id == variableId);
                // The navigation chain is projected inside the query, so only the filial id comes
                // back from the database and no option or task entity is loaded.
                var result = await query.Select(m => m.ProgrammableOption.ProgrammableTask.FilialId)
                    .FirstOrDefaultAsync();
                return result;
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<ProgrammableVariable>> GetProgrammableVariablesAsync(
            System.Linq.Expressions.Expression<Func<ProgrammableVariable, bool>> predicate,
            Func<IQueryable<ProgrammableVariable>, IOrderedQueryable<ProgrammableVariable>>? orderBy,
            int skip, int take)
        {
            try
            {
                // Predicate, ordering and paging are all handed to BuildQuery; for example, skip
                // 20 and take 10 ask for the third page of ten.
                var query = BuildQuery(predicate, orderBy, skip: skip, take: take);
                var result = await query.ToListAsync();
                return result;
            }
            catch
            {
                throw;
            }
        }

        public ProgrammableOption GetProgrammableOption(Guid variableId)
        {
            try
            {
                var query = BuildQuery(m => m.Id == variableId);
                // This is a blocking call. The result is null when no variable has that id.
                var result = query.Select(m => m.ProgrammableOption).FirstOrDefault();
                return result;
            }
            catch
            {
                throw;
            }
        }
    }
}
