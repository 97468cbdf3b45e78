/*
 * Adds two members to the filial-scoped reference contract: a single department query model by id,
 * and a filtered, ordered table listing.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Department records.
/// </summary>
public interface IDepartmentRepository : IReferenceFilialRepository<Department>
{
    Task<QmDepartment> GetDepartmentAsync(Guid id);
    /// <summary>
    /// Here skip and take are required ints, unlike the optional ones on course listings.
    /// </summary>
    Task<IReadOnlyList<QmDepartmentTable>> GetDepartmentsAsync(Expression<Func<Department, bool>> predicate, Func<IQueryable<Department>, IOrderedQueryable<Department>> orderBy, int skip, int take);
}
