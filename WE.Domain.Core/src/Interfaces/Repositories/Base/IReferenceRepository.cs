namespace WE.Domain.Interfaces.Repositories.Base;

/// <summary>
/// Named records with a number.
/// </summary>
public interface IReferenceRepository<TEntity> : INameRepository<TEntity>
{
    Task<int> GetNextNumberAsync();
}
