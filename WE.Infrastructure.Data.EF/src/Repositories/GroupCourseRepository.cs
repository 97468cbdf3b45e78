/*
 * Reads group-to-program assignment rows (GroupProgram) from the EF context. Each method narrows
 * the rows through the inherited BuildQuery with a filter, then projects them to query models, ids
 * or a period, so only the needed columns are read. The catch blocks rethrow with `throw;`, so
 * callers get the original exception.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed class GroupCourseRepository : BaseRepository<GroupProgram>, IGroupCourseRepository
{
	public GroupCourseRepository(WeContext dbContext) : base(dbContext) { }

	public async Task<Guid?> GetFilialIdAsync(Guid id)
	{
		try
		{
			// Reaches the filial id through the row's Group navigation for the single row with
			// this id.
			return await BuildQuery(m => m.Id == id).Select(m => m.Group.FilialId).FirstOrDefaultAsync();
		}
		catch
		{
			throw;
		}

	}

	public async Task<bool> ExistsAsync(Guid groupId, Guid courseId)
	{
		try
		{
			// FirstOrDefaultAsync yields Guid.Empty when no row matches this group and program
			// pair, so the comparison turns "no row" into false.
			return await BuildQuery(m => m.GroupId == groupId && m.ProgramId == courseId).Select(m => m.Id).FirstOrDefaultAsync() != Guid.Empty;
		}
		catch
		{
			throw;
		}
	}

	public async Task<IReadOnlyList<QmGroupCourseTable>> GetGroupCoursesAsync(Expression<Func<GroupProgram, bool>> predicate, Func<IQueryable<GroupProgram>, IOrderedQueryable<GroupProgram>>? orderBy, int skip, int take)
	{
		try
		{
			// The projection counts the program's modules and tickets in the same query, next to
			// the page of table rows.
			return await BuildQuery(predicate, orderBy, null, true, skip, take)
				.Select(m => new QmGroupCourseTable(m.Id, m.GroupId, m.ProgramId, m.Program.Name, m.StartDate,
				m.EndDate, m.TrainingForm, m.Program.Num, m.Program.TestingRegulation.Name, m.Program.IncludeInControlAll,
				m.Program.ShowProtocol, m.UserHasChanged, m.DateOfChange, m.Program.Modules.Count(), m.Program.Tickets.Count()))
				.ToListAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<QmGroupCourse?> GetGroupCourseAsync(Guid id)
	{
		try
		{
			return await BuildQuery(m => m.Id == id)
			 .Select(m => new QmGroupCourse(m.Id, m.GroupId, m.ProgramId,
			 m.Program.Name, m.StartDate, m.EndDate, m.TrainingForm, m.UserHasChanged, m.DateOfChange)).FirstOrDefaultAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<QmPeriod> GetGroupStudyPeriodAsync(Guid groupId)
	{
		try
		{
			var groupPeriods = await BuildQuery(m => m.GroupId == groupId)
						  .Select(m => new QmPeriod(m.StartDate, m.EndDate)).ToListAsync();

			// The earliest start and latest end are picked in memory and may come from different
			// rows; for Mar–May and Jan–Apr the result is Jan–May, and for a group with no rows
			// both parts get their type's default.
			var start = groupPeriods.OrderBy(x => x.StartDate).Select(x => x.StartDate).FirstOrDefault();
			var end = groupPeriods.OrderByDescending(x => x.EndDate).Select(x => x.EndDate).FirstOrDefault();

			return new QmPeriod(start,end);
		}
		catch
		{
			throw;
		}
	}

	public async Task<IReadOnlyList<QmName>> GetGroupCoursesAsync(Expression<Func<GroupProgram, bool>> predicate)
	{
		try
		{
			// Results come back sorted by program name, as program id and name pairs.
			return await BuildQuery(predicate, (order) => order.OrderBy(x => x.Program.Name)).Select(m => new QmName(m.ProgramId, m.Program.Name)).ToListAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<Guid[]> GetCourseIdsAsync(Expression<Func<GroupProgram, bool>> predicate)
	{
		try
		{
			return await BuildQuery(predicate).Select(x => x.ProgramId).ToArrayAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<Guid[]> GetGroupRemoteCourseIdsAsync(Guid groupId)
	{
		try
		{
			// Only assignments whose training form is Remote are kept.
			return await BuildQuery(x => x.GroupId == groupId && x.TrainingForm == CourseAssignment.Remote).Select(m => m.ProgramId).ToArrayAsync();
		}
		catch
		{
			throw;
		}
	}
}
