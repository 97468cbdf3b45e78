/*
 * Reads and deletes the link rows that tie a module to a course (ProgramModule, reaching the
 * course through its Program navigation), using the BuildQuery and DeleteAsync members of
 * BaseRepository on the shared WeContext. Each query filters by course, module or link id. It then
 * projects to query-model records or id arrays and runs asynchronously on the database. Sorting
 * and paging reach the database only through the orderBy, skip and take arguments passed on to
 * BuildQuery. Every catch block rethrows the original exception unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
	internal sealed class CourseModuleRepository : BaseRepository<ProgramModule>, ICourseModuleRepository
	{
		public CourseModuleRepository(WeContext dbContext) : base(dbContext)
		{
		}

		/// <summary>
		/// The cast to Guid? makes FirstOrDefaultAsync yield null rather than Guid.Empty when no
		/// link has this id.
		/// </summary>
		public async Task<Guid?> GetFilialIdAsync(Guid courseModuleId)
		{
			try
			{
				return await BuildQuery(m => m.Id == courseModuleId)
					.Select(m => (Guid?)m.Program.FilialId)
					.FirstOrDefaultAsync();
			}
			catch
			{
				throw;
			}
		}

		public async Task<int> GetNextNumberAsync(Guid courseId)
		{
			try
			{
				// The maximum is taken over the course's current numbers, so gaps are not
				// refilled: numbers 1, 2 and 5 give 6.
				var result = await BuildQuery(m => m.ProgramId == courseId)
					.MaxAsync(x => x.Num!);

				// A course with no links has no maximum, so the null result becomes 0 and the
				// first module gets number 1.
				return result.GetValueOrDefault() + 1;
			}
			catch
			{
				throw;
			}
		}

		public async Task<bool> HasAnOwnerAsync(Guid moduleId)
		{
			try
			{
				// A module counts as owned when any link to it has the Owner flag set. With no
				// such row, FirstOrDefaultAsync returns Guid.Empty, which the comparison below
				// reads as false.
				var result = await BuildQuery(m => m.ModuleId == moduleId && m.Owner)
					.Select(m => m.ProgramId)
					.FirstOrDefaultAsync();

				return result != Guid.Empty;
			}
			catch
			{
				throw;
			}
		}

		public async Task<IReadOnlyList<ProgramModule>> GetModuleCoursesAsync(Guid moduleId)
		{
			try
			{
				// Returns whole link entities for every course using the module, with no ordering
				// or paging.
				return await BuildQuery(m => m.ModuleId == moduleId, null, null, false)
					.ToListAsync();
			}
			catch
			{
				throw;
			}
		}

		public async Task<Guid[]> GetCoursesUseModuleAsync(Guid moduleId)
		{
			try
			{
				return await BuildQuery(m => m.ModuleId == moduleId)
					.Select(m => m.ProgramId)
					.ToArrayAsync();
			}
			catch
			{
				throw;
			}
		}

		public async Task<IReadOnlyList<QmCourseModuleTable>> GetCourseModulesAsync(Expression<Func<ProgramModule, bool>> predicate, Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> orderBy, int skip, int take)
		{
			try
			{
				// BuildQuery receives the caller's filter, ordering and page. The collection
				// counts in the projection are evaluated in the same database query, so no child
				// rows are loaded.
				return await BuildQuery(predicate, orderBy, skip: skip, take: take)
					.Select(m => new QmCourseModuleTable
					(
						m.Id,
						m.Num,
						m.Module.Num,
						m.Module.Name,
						m.Module.Internal,
						m.Module.IncludeInControlAll,
						m.Module.ShowProtocol,
						m.Module.SaveMaximumRating,
						m.Module.IntermediateAttestation,
						m.Module.ComponentType,
						m.Owner,
						(Guid?)m.ProgramId,
						m.Program.Name,
						m.Module.FilialId,
						m.Module.Filial.Name,
						m.UserHasChanged,
						m.DateOfChange,
						m.Module.Documents.Count,
						m.Module.SequenceTasks.Count,
						m.Module.ProgrammableTasks.Count,
						m.Module.Trainings.Count
					))
					.ToListAsync();
			}
			catch
			{
				throw;
			}
		}

		public async Task<IReadOnlyList<QmCourseTable>> GetModuleCoursesAsync(Expression<Func<ProgramModule, bool>> predicate, Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> orderBy, int skip, int take)
		{
			try
			{
				// Yields one row per link, so Id is the link id while every other column comes
				// from the linked course.
				return await BuildQuery(predicate, orderBy, skip: skip, take: take)
					.Select(m => new QmCourseTable
					(
						m.Id,
						m.Program.Num,
						m.Program.Name,
						m.Program.TestingRegulationId,
						m.Program.TestingRegulation.Name,
						m.Program.Internal,
						m.Program.IncludeInControlAll,
						m.Program.AvailableForLearning,
						m.Program.ShowProtocol,
						m.Program.RequiredTesting,
						m.Program.IntermediateAttestation,
						m.Program.IntermediateAttestationBall,
						m.Program.DepartmentId,
						m.Program.Department.Name,
						m.Program.FilialId,
						m.Program.Filial.Name,
						m.UserHasChanged,
						m.DateOfChange,
						m.Program.Modules.Count,
						m.Program.Tickets.Count
					))
					.ToListAsync();
			}
			catch
			{
				throw;
			}
		}

		public async Task<QmCourseModuleTable?> GetCourseModuleAsync(Guid courseId, Guid moduleId)
		{
			try
			{
				// Yields null when the course and module are not linked.
				return await BuildQuery(x => x.ModuleId == moduleId && x.ProgramId == courseId)
					.Select(m => new QmCourseModuleTable
					(
						m.Id,
						m.Num,
						m.Module.Num,
						m.Module.Name,
						m.Module.Internal,
						m.Module.IncludeInControlAll,
						m.Module.ShowProtocol,
						m.Module.SaveMaximumRating,
						m.Module.IntermediateAttestation,
						m.Module.ComponentType,
						m.Owner,
						(Guid?)m.ProgramId,
						m.Program.Name,
						m.Module.FilialId,
						m.Module.Filial.Name,
						m.UserHasChanged,
						m.DateOfChange,
						m.Module.Documents.Count,
						m.Module.SequenceTasks.Count,
						m.Module.ProgrammableTasks.Count,
						m.Module.Trainings.Count
					))
					.FirstOrDefaultAsync();
			}
			catch
			{
				throw;
			}
		}

		public async Task<Guid[]> GetModuleIdsIncludeInCoursesAsync(IEnumerable<Guid> courseIds, Guid? filialId)
		{
			try
			{
				// The predicate starts from true so that the And calls compose. The filial
				// condition, which tests the module's filial rather than the course's, is added
				// only when filialId is given.
				var predicate = PredicateBuilder.True<ProgramModule>();

				predicate = predicate.And(m => courseIds.Contains(m.ProgramId));

				if (filialId.HasValue)
				{
					predicate = predicate.And(m => m.Module.FilialId == filialId.Value);
				}

				return await BuildQuery(predicate)
					.Select(m => m.ModuleId)
					.Distinct()
					.ToArrayAsync();
			}
			catch
			{
				throw;
			}
		}

		public async Task<Guid[]> GetModuleIdsIncludeInCourseAsync(Guid courseId)
		{
			try
			{
				return await BuildQuery(m => m.ProgramId == courseId)
					.Select(m => m.ModuleId)
					.ToArrayAsync();
			}
			catch
			{
				throw;
			}
		}

		public async Task<Guid[]> GetModuleIdsIncludeInCoursesAsync(IEnumerable<Guid> moduleIds)
		{
			try
			{
				// Yields one entry per link, so a module used by three courses appears three times
				// and an unused module not at all.
				return await BuildQuery(m => moduleIds.Contains(m.ModuleId))
					.Select(x => x.ModuleId)
					.ToArrayAsync();
			}
			catch
			{
				throw;
			}
		}

		public async Task DeleteAsync(Guid courseId, Guid moduleId)
		{
			try
			{
				// Only the first link matching the pair is removed. When the pair is not linked,
				// nothing happens.
				var module = await BuildQuery(x => x.ModuleId == moduleId && x.ProgramId == courseId)
					.FirstOrDefaultAsync();

				if (module != null)
				{
					await DeleteAsync(module);
				}
			}
			catch
			{
				throw;
			}
		}

		public async Task<IReadOnlyList<QmModuleUseInCourse>> GetModuleUsesInCourseAsync(IEnumerable<Guid> ids)
		{
			try
			{
				// The ids here are link ids. Programs.Count gives how many courses use the module
				// of each link.
				return await BuildQuery(x => ids.Contains(x.Id))
					.Select(m => new QmModuleUseInCourse(m.ModuleId, m.Module.FilialId, m.Program.FilialId, m.Module.Programs.Count))
					.ToListAsync();
			}
			catch
			{
				throw;
			}
		}

		public async Task<IReadOnlyList<QmCourseGradeStatisticReport>> GetUsersGradeStatisticByCoursesReportData(IEnumerable<Guid> courseIds, IEnumerable<Guid> userIds)
		{
			try
			{
				// Rows follow the link number, then the module number, then the module name. An
				// empty userIds keeps every user's statistics, while a non-empty one keeps only
				// those users: with users A and B, a module graded for A, B and C reports A and B.
				return await BuildQuery(x => courseIds.Contains(x.ProgramId))
					.OrderBy(m => m.Num)
					.ThenBy(m => m.Module.Num)
					.ThenBy(m => m.Module.Name)
					.Select(x => new QmCourseGradeStatisticReport
					(
						x.ProgramId,
						x.Program.Name,
						x.Program.IntermediateAttestationBall,
						x.Module.Name,
						x.Module.GradeStatistics
							.Where(u => userIds.Count() == 0 || userIds.Contains(u.UserId) == true)
							.Select(u => new QmModuleGradeStatistic(u.UserId, u.Rating))
							.ToList()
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
