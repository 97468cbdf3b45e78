/*
 * Finds the protocol task with the highest ActionType under a theme and returns that action type
 * paired with its CurrentFine.
 */
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class ProtocolProgrammableTaskRepository : ReferenceRepository<ProtocolProgrammableTask>, IProtocolProgrammableTaskRepository
    {
        public ProtocolProgrammableTaskRepository(WeContext dbContext) : base(dbContext) { }

        public async Task<KeyValuePair<int, double>> GetLastActionInTaskAsync(Guid themeId)
        {
            try
            {
                // Sorting by ActionType in descending order puts the highest action type first.
                // For example, tasks with types 1, 3 and 2 return the type 3 task together with
                // its fine.
                var query = BuildQuery(x => x.ProtocolThemeId == themeId, x => x.OrderByDescending(o => o.ActionType));
                // KeyValuePair is a struct, so a theme with no tasks yields (0, 0.0) rather than
                // null.
                var result = await query
                    .Select(x => new KeyValuePair<int, double>(x.ActionType, x.CurrentFine))
                    .FirstOrDefaultAsync();
                return result;
            }
            catch
            {
                throw;
            }
        }
    }
}
