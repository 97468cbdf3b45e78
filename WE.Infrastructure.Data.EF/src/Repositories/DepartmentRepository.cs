/*
 * Reads departments as query models: one department by id, and a filtered, ordered page of
 * departments for a table. Both project inside the query, taking the branch name through the
 * Filial navigation and, for the table, counting users, so only the listed values are selected.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class DepartmentRepository : ReferenceFilialRepository<Department>, IDepartmentRepository
    {
        public DepartmentRepository (WeContext dbContext) : base(dbContext) { }

        /// <summary>
        /// When no department has the given id, FirstOrDefaultAsync returns the default value
        /// instead of throwing.
        /// </summary>
        public async Task<QmDepartment> GetDepartmentAsync(Guid id)
        {
            return await BuildQuery(m => m.Id == id)
                .Select(m => new QmDepartment
                (
                    m.Id,
                    m.Num,
                    m.Name,
                    m.FilialId,
                    m.Filial.Name,
                    m.UserHasChanged,
                    m.DateOfChange
                ))
            .FirstOrDefaultAsync().ConfigureAwait(false);
        }
        public async Task<IReadOnlyList<QmDepartmentTable>> GetDepartmentsAsync(Expression<Func<Department, bool>> predicate,
             Func<IQueryable<Department>, IOrderedQueryable<Department>> orderBy,
             int skip,
             int take)
        {
            return await BuildQuery(predicate, orderBy, null, true, skip, take)
                .Select(m => new QmDepartmentTable
                (
                    m.Id,
                    m.Num,
                    m.Name,
                    m.FilialId,
                    m.Filial.Name,
                    m.GlobalId,
                    m.UserHasChanged,
                    m.DateOfChange,
                    m.Users.Where(x => x.DepartmentCurator).Count(),
                    m.Users.Count()
                ))
                .ToListAsync().ConfigureAwait(false);
        }
    }
}
