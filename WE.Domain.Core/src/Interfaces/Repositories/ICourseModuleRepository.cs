/*
 * Stores ProgramModule records that are addressed by course id, by module id or by the pair of
 * both. It offers paged table listings from either side, numbering within a course, a lookup of
 * where modules are used, and a grade statistics report over courses and users.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ProgramModule records.
/// </summary>
public interface ICourseModuleRepository : IBaseRepository<ProgramModule>
{
    Task<Guid?> GetFilialIdAsync(Guid courseModuleId);
    Task<int> GetNextNumberAsync(Guid courseId);
    /// <summary>
    /// Two GetModuleCoursesAsync overloads return different shapes. This one gives entities for a
    /// module id; the other gives paged QmCourseTable rows.
    /// </summary>
    Task<IReadOnlyList<ProgramModule>> GetModuleCoursesAsync(Guid moduleId);
    Task<Guid[]> GetCoursesUseModuleAsync(Guid moduleId);
    Task<IReadOnlyList<QmCourseModuleTable>> GetCourseModulesAsync(Expression<Func<ProgramModule, bool>> predicate, Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> orderBy, int skip, int take);
    Task<IReadOnlyList<QmCourseTable>> GetModuleCoursesAsync(Expression<Func<ProgramModule, bool>> predicate, Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> orderBy, int skip, int take);
    Task<QmCourseModuleTable?> GetCourseModuleAsync(Guid courseId, Guid moduleId);
    /// <summary>
    /// Deletes by the course and module pair, unlike the inherited DeleteAsync overloads, which
    /// take entities or ids.
    /// </summary>
    Task DeleteAsync(Guid courseId, Guid moduleId);
    Task<IReadOnlyList<QmModuleUseInCourse>> GetModuleUsesInCourseAsync(IEnumerable<Guid> ids);
    Task<IReadOnlyList<QmCourseGradeStatisticReport>> GetUsersGradeStatisticByCoursesReportData(IEnumerable<Guid> courseIds, IEnumerable<Guid> userIds);
}
