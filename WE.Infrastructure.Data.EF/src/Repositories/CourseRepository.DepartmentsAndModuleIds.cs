/*
 * Reads two projections of the courses whose ids are in a given set. The first returns a flat
 * QmCourse row for each course that has a department. The second returns a QmGuids row pairing
 * each course with its module ids and its filial. Both methods pass an id predicate to BuildQuery
 * and shape the result inside the query before the list is materialised.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed partial class CourseRepository : ReferenceFilialRepository<Program>, ICourseRepository
    {
        /// <summary>
        /// Only courses whose id is in ids and whose DepartmentId has a value are returned; a
        /// course without a department is left out entirely.
        /// </summary>
        public async Task<IReadOnlyList<QmCourse>> GetCoursesHaveDepartmentAsync(IEnumerable<Guid> ids)
        {
            try
            {
                // The regulation, department and filial names are read through navigation
                // properties inside the projection, so EF Core turns them into joins within this
                // single query.
                return await BuildQuery(m => ids.Contains(m.Id) && m.DepartmentId.HasValue)
                    .Select(m => new QmCourse(
                        m.Id,
                        m.Num,
                        m.Name,
                        m.TestingRegulationId,
                        m.TestingRegulation.Name,
                        m.Internal,
                        m.IncludeInControlAll,
                        m.AvailableForLearning,
                        m.ShowProtocol,
                        m.RequiredTesting,
                        m.IntermediateAttestation,
                        m.IntermediateAttestationBall,
                        m.DepartmentId,
                        m.Department.Name,
                        m.FilialId,
                        m.Filial.Name,
                        m.UserHasChanged,
                        m.DateOfChange
                    ))
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Courses are not filtered by department here, and a course with no modules gets an empty
        /// module list.
        /// </summary>
        public async Task<IReadOnlyList<QmGuids>> GetCoursesModuleIdsAsync(IEnumerable<Guid> ids)
        {
            try
            {
                // The module ids are collected by a subquery inside the projection, so the Modules
                // collection is never loaded as entities.
                return await BuildQuery(m => ids.Contains(m.Id))
                    .Select(x => new QmGuids(
                        x.Id,
                        x.Modules.Select(m => m.ModuleId).ToList(),
                        x.FilialId
                    ))
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
