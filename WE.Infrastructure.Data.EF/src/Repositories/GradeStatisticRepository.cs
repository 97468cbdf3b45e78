/*
 * Reads and bulk-deletes grade statistics by user and module, passing a filter to the base
 * repository's BuildQuery over the injected WeContext.
 */
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Repositories;
using Z.EntityFramework.Plus;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    
    internal sealed class GradeStatisticRepository : BaseRepository<GradeStatistic>, IGradeStatisticRepository
    {
        public GradeStatisticRepository(WeContext dbContext) : base(dbContext)
        {
        }

        public async Task DeleteGradeStatisticAsync(IEnumerable<Guid> moduleIds)
        {
            try
            {
                // Z.EntityFramework.Plus runs this as one database-side delete without loading
                // entities; an empty moduleIds matches no rows.
                await BuildQuery(x => moduleIds.Contains(x.ModuleId)).DeleteAsync();
            }
            catch
            {
                throw;
            }

        }

        public async Task<GradeStatistic> GetAsync(Guid userid, Guid moduleid)
        {
            try
            {
                // Returns null when the user has no statistic for that module; with no ordering,
                // duplicates yield an arbitrary match.
                return await BuildQuery(m => m.UserId == userid && m.ModuleId == moduleid).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
