/*
 * Extends the base contract with name lookups. It covers name by id, id by name, key-name lists
 * filtered by a predicate and a term, and a name-exists check taking an optional id.
 */
using System.Linq.Expressions;
using WE.Domain.Core.QueryModels;

namespace WE.Domain.Interfaces.Repositories.Base;

/// <summary>
/// Records looked up by name.
/// </summary>
public interface INameRepository<TEntity> : IBaseRepository<TEntity>
{
    Task<string> GetNameAsync(Guid id);
    Task<Guid> GetIdAsync(string name);
    Task<IReadOnlyList<QmName>> GetKeyNamesAsync(Expression<Func<TEntity, bool>> predicate = default, string term = "");
    Task<bool> NameExistsAsync(string name, Guid? id);
}
