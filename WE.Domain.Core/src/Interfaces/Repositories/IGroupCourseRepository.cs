/*
 * Declares access to GroupProgram entities under the IGroupCourseRepository name. It covers a
 * filial lookup, an existence check for a group and course pair, paged and single query model
 * reads, and reads of one group's period and ids.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of GroupProgram records.
/// </summary>
public interface IGroupCourseRepository : IBaseRepository<GroupProgram>
{
    Task<Guid?> GetFilialIdAsync(Guid id);
    Task<bool> ExistsAsync(Guid groupId, Guid courseId);
    /// <summary>
    /// orderBy may be null, while skip and take have no defaults and must be passed.
    /// </summary>
    Task<IReadOnlyList<QmGroupCourseTable>> GetGroupCoursesAsync(Expression<Func<GroupProgram, bool>> predicate, Func<IQueryable<GroupProgram>, IOrderedQueryable<GroupProgram>>? orderBy, int skip, int take);
    Task<QmGroupCourse?> GetGroupCourseAsync(Guid id);
    Task<QmPeriod> GetGroupStudyPeriodAsync(Guid groupId);
    Task<Guid[]> GetGroupRemoteCourseIdsAsync(Guid groupId);
}
