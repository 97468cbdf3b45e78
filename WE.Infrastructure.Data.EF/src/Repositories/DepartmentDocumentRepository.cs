/*
 * Manages the rows that link a document to departments. It can remove every link of a document in
 * one database statement, or list the department ids that a document is linked to.
 */
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;


namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class DepartmentDocumentRepository : BaseRepository<DepartmentDocument>, IDepartmentDocumentRepository
    {
        public DepartmentDocumentRepository(WeContext dbContext) : base(dbContext) { }

        public async Task DeleteByDocumentIdAsync(Guid id)
        {
            try
            {
                // DeleteAsync from Z.EntityFramework.Plus runs one DELETE in the database without
                // loading or tracking the rows, so no SaveChanges call follows.
                await _dbContext.Set<DepartmentDocument>()
                    .Where(x => x.DocumentId == id)
                    .DeleteAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<Guid>> GetDepartmentIdsAsync(Guid id)
        {
            try
            {
                return await BuildQuery(m => m.DocumentId == id)
                    .Select(m => m.DepartmentId)
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
