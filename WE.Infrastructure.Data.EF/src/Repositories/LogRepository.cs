using WE.Domain.Core.Interfaces;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <summary>
/// A journal whose rows are removed in bulk: all of them, or those older than a number of days.
/// </summary>
internal abstract class LogRepository<TEntity> : BaseRepository<TEntity>, ILogRepository<TEntity>
    where TEntity : class, IPrimaryKey, IDateOfChange
{
    protected LogRepository(WeContext dbContext) : base(dbContext) { }

    public async Task<int> ClearAsync() => await BuildQuery().DeleteAsync();

    public async Task<int> ClearAsync(int days)
    {
        var before = DateTime.UtcNow.AddDays(-days);
        return await BuildQuery(m => m.DateOfChange < before).DeleteAsync();
    }
}
