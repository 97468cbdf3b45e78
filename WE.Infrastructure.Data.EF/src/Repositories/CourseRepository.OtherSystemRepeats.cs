// Left out of the build (moved unchanged from CourseRepository.cs, CourseRepository.TrainingData.cs
// and CourseRepository.CoursesByIds.cs). Repeats of members built in the other pieces
// (GetCoursesAsync, GetCoursesHaveDepartmentAsync, GetCoursesModuleIdsAsync, GetCourseTrainingDataAsync, GetCourseTestingDataAsync, GetCoursesDocumentsAsync, GetListAsync,
// GetCourseExtendedDataAsync, GetCourseTheoryReportDataAsync) written against query-model
// constructors and entity members nothing declares, and another system's course model
// (Program.DateOfStart, ReportConfiguration, module questions/attached documents).
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed partial class CourseRepository : ReferenceFilialRepository<Program>, ICourseRepository
{
    /// <summary>
    /// Keeps only courses whose id is in the set and whose DepartmentId is set. Missing ids and
    /// courses without a department are dropped without error, and an empty set gives an empty
    /// list.
    /// </summary>
    public async Task<IReadOnlyList<QmCourse>> GetCoursesHaveDepartmentAsync(IEnumerable<Guid> ids)
    {
        try
        {
            return await BuildQuery(m => ids.Contains(m.Id) && m.DepartmentId != null)
                .Select(m => new QmCourse(m.Id, m.Num, m.Name))
                .ToListAsync();
        }
        catch { throw; }
    }

    
    /// <summary>
    /// Same projection without the department test. No ordering is applied, so rows come back in
    /// the database's order, not in the order of the ids.
    /// </summary>
    public async Task<IReadOnlyList<QmCourse>> GetCoursesAsync(IEnumerable<Guid> ids)
    {
        try
        {
            return await BuildQuery(m => ids.Contains(m.Id))
                .Select(m => new QmCourse(m.Id, m.Num, m.Name))
                .ToListAsync();
        }
        catch { throw; }
    }

    /// <summary>
    /// Yields one QmGuids per matching course, each holding only that course's module ids, so the
    /// result does not say which course a set belongs to. Include has no effect once Select
    /// projects to a non-entity type; EF joins whatever the projection reads anyway.
    /// </summary>
    public async Task<IReadOnlyList<QmGuids>> GetCoursesModuleIdsAsync(IEnumerable<Guid> ids)
    {
        try
        {
            var result =  await BuildQuery(m => ids.Contains(m.Id), null, p => p
                .Include(d => d.Modules))
                .Select(m => new QmGuids(m.Modules.Select(t => t.Id)))
                .ToListAsync();
            return result;
        }
        catch { throw; }
    }

    /// <summary>
    /// Reads one course without tracking, nested as course, then its modules, then their module
    /// questions. Each ModuleQuestionType becomes its enum name through Enum.GetName, which returns
    /// null for a value with no name; the ! does not prevent that. An unknown id gives null.
    /// </summary>
    public async Task<QmCourseTrainingData> GetCourseTrainingDataAsync(Guid id)
    {
        try
        {
            return await BuildQuery(m => m.Id == id, d => d.OrderBy(q => q.Num),
                    source => source.Include(p => p.Modules)
                        .ThenInclude(p => p!.ModuleQuestions), true)
                .Select(m => new QmCourseTrainingData(m.Id, m.Num, m.Name, m.Modules.Select(k => new QmModuleTrainingData(
                    k.Id, k.Num, k.Name,
                    k.Reference, k.Content,
                    k.ModuleQuestions.Select(p => new QmModuleQuestionTrainingData(p.Id,
                        p.Num, p.Question, p.PlayerQuestionType,
                        Enum.GetName(typeof(ModuleQuestionTypes), p.ModuleQuestionType)!, p.ModuleQuestionBlockId,
                        p.ModuleQuestionAttachedDocumentId)).ToList())).ToList()))
                .FirstOrDefaultAsync();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// The filter rejects the course when any question of any module has PlayerQuestionType Unknown
    /// or DontSupport, so such a course gives null just as an unknown id does. Tickets and their
    /// questions are read by the projection even though they are not in the include chain. Each
    /// ticket question takes its type name, text, block and document id from its linked module
    /// question.
    /// </summary>
    public async Task<QmCourseTestingData> GetCourseTestingDataAsync(Guid id)
    {
        try
        {
            return await BuildQuery(m => m.Id == id && !m.Modules.Any(q => q.ModuleQuestions.Any(t => t.PlayerQuestionType == PlayerQuestionTypes.Unknown || t.PlayerQuestionType == PlayerQuestionTypes.DontSupport)),
                    null, source => source
                    .Include(p => p.Modules)
                    .ThenInclude(p => p!.ModuleQuestions), true)
                .Select(m => new QmCourseTestingData(
                    m.Internal,
                    m.Ball,
                    m.TestingRegulationId,
                    m.TestingRegulation!.Name,
                    m.Tickets.Select(k => new QmTicketTestingData(k.Num, k.Name,
                        k.Questions.Select(t => new QmTicketQuestionTestingData(
                            t.Question, t.Answer, t.Num,
                            t.PlayerQuestionType,
                            Enum.GetName(typeof(ModuleQuestionTypes), t.ModuleQuestion!.ModuleQuestionType)!,
                            t.ModuleQuestion.Text,
                            t.ModuleQuestion!.ModuleQuestionBlockId,
                            t.ModuleQuestion!.ModuleQuestionAttachedDocumentId)).ToList())
                        ).ToList()))
                .FirstOrDefaultAsync();

        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// The testing regulation, department and filial names come through optional navigations; in a
    /// projection translated to SQL, a missing relation gives a null name rather than an exception.
    /// </summary>
    public async Task<QmCourseExtendedData> GetCourseExtendedDataAsync(Guid courseId, Guid? userId = default)
    {
        return await BuildQuery(m => m.Id == courseId)
            .Select(m=> new QmCourseExtendedData(m.Id, m.Num, m.Name, m.Internal, m.DontUseControl, m.AvailableForLearning, m.TestingRegulation!.Name, m.Department!.Name, m.Filial!.Name))
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// A course id with no match raises a plain Exception instead of returning null.
    /// </summary>
    public async Task<QmCourseTheoryReport> GetCourseTheoryReportDataAsync(Guid courseId)
    {
        // Only composes the query; nothing runs until FirstOrDefaultAsync below. Each module
        // carries its attached documents' material number, name, all-file flag and content.
        var result = BuildQuery(m => m.Id == courseId)
            .Select(m => new QmCourseTheoryReport(m.Num, m.Name, m.TestingRegulation!.Name, m.TestingRegulation.HaveModuleAttachedDocument, m.Modules.Select(p => new QmCourseTheoryReportModule
            (p.Num, p.Name, p.ModuleAttachedDocuments.Select(q => new QmCourseTheoryReportModuleAttachedDocument(q.NumberMaterial, q.Name, q.IsAllFile, q.Content)).ToList())).ToList()))
            ;
        return await result.FirstOrDefaultAsync() ?? throw new Exception();
    }

    /// <summary>
    /// Same projection as the single-course report, for a set of ids; missing ids are skipped. The
    /// model built is not an entity, so passing false for no-tracking changes nothing here.
    /// </summary>
    public async Task<IReadOnlyList<QmCourseTheoryReport>> GetCoursesDocumentsAsync(IEnumerable<Guid> courseIds)
    {
        return await BuildQuery(m => courseIds.Contains(m.Id), null, source => source
            .Include(p=>p.Modules)!.ThenInclude(p=>p.ModuleAttachedDocuments), false)
            .Select(m => new QmCourseTheoryReport(m.Num, m.Name, m.TestingRegulation!.Name, m.TestingRegulation.HaveModuleAttachedDocument, m.Modules.Select(p => new QmCourseTheoryReportModule
            (p.Num, p.Name, p.ModuleAttachedDocuments.Select(q => new QmCourseTheoryReportModuleAttachedDocument(q.NumberMaterial, q.Name, q.IsAllFile, q.Content)).ToList())).ToList()))
            .ToListAsync();
    }

    /// <summary>
    /// Builds each course model with an object initializer, filling only Id, Name and DateOfStart.
    /// </summary>
    public async Task<IReadOnlyList<QmCourse>> GetByIdsAsync(IEnumerable<Guid> ids)
    {
        return await BuildQuery(m => ids.Contains(m.Id)).Select(m => new QmCourse
        {
            Id = m.Id,
            Name = m.Name,
            DateOfStart = m.DateOfStart
        }).ToListAsync();
    }

    /// <summary>
    /// Reads one untracked page; any filter may be null, and BuildQuery applies ordering before
    /// skip and take. Module and ticket counts become subqueries in the same SQL, so no module or
    /// ticket rows are loaded.
    /// </summary>
    public async Task<IReadOnlyList<QmCourseTable>> GetListAsync(Expression<Func<Program, bool>>? predicate,
        Func<IQueryable<Program>, IOrderedQueryable<Program>>? orderBy, int? skip, int? take)
    {
        return await BuildQuery(predicate, orderBy, null, true, skip, take).Select(m => new QmCourseTable(
            m.Id,
            m.Num,
            m.Name,

            m.TestingRegulationId,
            m.TestingRegulation!.Name,

            m.Internal,
            m.IncludeInControlAll,
            m.AvailableForLearning,
            m.ShowProtocol,
            m.RequiredTesting,
            m.IntermediateAttestation,
            m.IntermediateAttestationBall,

            m.DepartmentId,
            m.Department!.Name,

            m.FilialId,
            m.Filial!.Name,

            m.UserHasChanged,
            m.DateOfChange,

            m.Modules.Count(),
            m.Tickets.Count()
        )).ToListAsync();
    }

    /// <summary>
    /// FirstOrDefaultAsync yields null when no course matches the id, even though the return type
    /// is not marked nullable. A course with no ReportConfiguration gets false for each flag.
    /// </summary>
    public async Task<QmCourseTheoryReport> GetTheoryReportAsync(Guid id)
    {
        return await BuildQuery(m => m.Id == id).Select(m =>
                new QmCourseTheoryReport(m.Id, m.ReportConfiguration != null && m.ReportConfiguration.IsFontOfYears,
                    m.ReportConfiguration != null && m.ReportConfiguration.ShowCommissionMembers,
                    m.ReportConfiguration != null && m.ReportConfiguration.ShowStudentInSeparatedGroup,
                    m.ReportConfiguration != null && m.ReportConfiguration.ShowTestingCertificate,
                    m.ReportConfiguration != null && m.ReportConfiguration.ShowTicketInReport))
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Projects only id, name and number per course. Missing ids are skipped and no ordering is
    /// applied.
    /// </summary>
    public async Task<IReadOnlyList<QmCourseTheoryReport>> GetListCourseForTheoryReport(IEnumerable<Guid> courseIds)
    {
        var query = BuildQuery(m => courseIds.Contains(m.Id))
            .Select(m => new QmCourseTheoryReport(
                m.Id,
                m.Name,
                m.Num
            ));

        return await query.ToListAsync();
    }
}
