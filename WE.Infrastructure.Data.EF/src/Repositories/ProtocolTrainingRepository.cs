/*
 * Reads a theme's training records through the base repository's BuildQuery helper and returns one
 * action type with its current fine.
 */
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class ProtocolTrainingRepository : ReferenceRepository<ProtocolTraining>, IProtocolTrainingRepository
    {
        public ProtocolTrainingRepository(WeContext dbContext) : base(dbContext) { }

        /// <summary>
        /// Takes the record with the highest ActionType, not the newest one. With no records, the
        /// default pair (0, 0) comes back, the same as a real action type 0 with no fine.
        /// </summary>
        public async Task<KeyValuePair<int, double>> GetLastActionInTaskAsync(Guid themeId)
        {
            try
            {
                return await BuildQuery(x => x.ProtocolThemeId == themeId,
                                        x => x.OrderByDescending(o => o.ActionType))
                            .Select(x => new KeyValuePair<int,double>(x.ActionType,x.CurrentFine))
                            .FirstOrDefaultAsync();
            }
            catch 
            {
                throw;
            }
        }
    }
}
