/*
 * Loads course read models for a set of ids, turning each matching Program and the names of its
 * testing regulation, department and filial into a QmCourse with a single asynchronous query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories
{
	internal sealed partial class CourseRepository : ReferenceFilialRepository<Program>, ICourseRepository
	{
		public async Task<IReadOnlyList<QmCourse>> GetCoursesAsync(IEnumerable<Guid> ids)
		{
			// The ids predicate and the Select projection become part of the database query, so
			// only the listed columns and joined names are read, not whole entities.
			return await BuildQuery(m => ids.Contains(m.Id))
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
					m.DateOfChange))
				.ToListAsync();
		}
	}
}
