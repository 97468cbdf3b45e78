namespace WE.Domain.Interfaces.Repositories.Base;

/// <summary>
/// A journal whose rows are removed in bulk.
/// </summary>
public interface ILogRepository<TEntity> : IBaseRepository<TEntity>
{
    Task<int> ClearAsync();
    Task<int> ClearAsync(int days);
}
