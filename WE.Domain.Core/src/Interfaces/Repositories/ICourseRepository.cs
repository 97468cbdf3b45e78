/*
 * Extends the filial-scoped reference contract for Program records with course query models. These
 * cover table rows, a course tree, testing and training data, document reports and batch lookups
 * by ids.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Program records.
/// </summary>
public interface ICourseRepository : IReferenceFilialRepository<Program>
{
    Task<IReadOnlyList<QmCourse>> GetCoursesHaveDepartmentAsync(IEnumerable<Guid> ids);
    Task<IReadOnlyList<QmGuids>> GetCoursesModuleIdsAsync(IEnumerable<Guid> ids);
    /// <summary>
    /// The predicate and ordering are nullable, and skip and take default, so a caller may pass
    /// only some of them.
    /// </summary>
    Task<IReadOnlyList<QmCourseTable>> GetCoursesAsync(Expression<Func<Program, bool>>? predicate, Func<IQueryable<Program>, IOrderedQueryable<Program>>? orderBy, int? skip = default, int? take = default);
    Task<IReadOnlyList<Guid?>> GetCoursesFilialIdAsync(IEnumerable<Guid> ids);
    Task<QmCourseTable> GetCourseAsync(Guid id);
    Task<IReadOnlyList<QmCourseTree>> GetCourseTreeAsync(Guid programId);
    /// <summary>
    /// Testing data is declared nullable, while training data below is not.
    /// </summary>
    Task<QmCourseTestingData?> GetCourseTestingDataAsync(Guid id);
    Task<QmCourseTrainingData> GetCourseTrainingDataAsync(Guid id);
    Task<IReadOnlyList<QmCourseTheoryReport>> GetCoursesDocumentsAsync(IEnumerable<Guid> courseIds);
    Task<IReadOnlyList<QmCourse>> GetCoursesAsync(IEnumerable<Guid> ids);
}
