/*
 * Loads one course by its id, together with its ordered modules, and projects the whole graph into
 * query-model records in a single Entity Framework Core query. The id predicate goes to
 * BuildQuery. The Select then shapes each module's documents, trainings, sequence tasks and
 * programmable tasks into QmModuleComponent entries, plus at most one grade statistic per module
 * for the given user. FirstOrDefaultAsync runs the query and returns the course, or null when no
 * row matches. Nothing is tracked or changed, so callers need no particular order of calls.
 */
using Microsoft.EntityFrameworkCore;
using WE.Domain.Interfaces.Repositories;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed partial class CourseRepository : ReferenceFilialRepository<Domain.Core.Entities.Program>, ICourseRepository
{
    /// <summary>
    /// Returns null when no course has courseId. When userId is null, Guid.Empty is used instead,
    /// so each module's statistic is filled only from rows stored with that empty id and is
    /// otherwise null. If several statistic rows match one module, the first one the query yields
    /// is taken, since no ordering is applied to them. Every other nested collection comes back as
    /// a list and is empty, not null, when the module has no such components.
    /// </summary>
    public async Task<Domain.Core.QueryModels.QmCourseExtendedData?> GetExtendedDataAsync(Guid courseId, Guid? userId)
    {
        // Modules are sorted by their link's Num, then Module.Num, then Module.Name. For example,
        // two links both numbered 1 whose modules have Num 3 and 2 come out with the Num 2 module
        // first. Inside each module, every component kind is sorted by the linked item's Num, then
        // Name. Documents count only ModuleQuestions whose ModuleId equals this module, so a
        // document shared by two modules reports a separate count in each. The other kinds count
        // all Options of the item. Documents take their filial through Section, while the other
        // kinds use the item's own FilialId, and only documents also pass QuestionsOnUpdating.
        return await BuildQuery(x => x.Id == courseId)
                .Select(x => new Domain.Core.QueryModels.QmCourseExtendedData(
                                                            x.Id,
                                                            x.Num,
                                                            x.Name,
                                                            x.Internal,
                                                            x.IntermediateAttestationBall,
                                                            x.Modules
                                                                .OrderBy(m => m.Num)
                                                                .ThenBy(m => m.Module.Num)
                                                                .ThenBy(m => m.Module.Name)
                                                                .Select(m => new Domain.Core.QueryModels.QmModuleExtended(
                                                                                                                m.ModuleId,
                                                                                                                m.Num,
                                                                                                                m.Module.Name,
                                                                                                                m.Module.Internal,
                                                                                                                m.Module.IntermediateAttestation,
                                                                                                                m.Module.ComponentType,
                                                                                                                m.Owner,
                                                                                                                m.Module.Documents
                                                                                                                    .OrderBy(d => d.Document.Num)
                                                                                                                    .ThenBy(d => d.Document.Name)
                                                                                                                    .Select(d => new Domain.Core.QueryModels.QmModuleComponent(
                                                                                                                                                        d.Id,
                                                                                                                                                        d.DocumentId,
                                                                                                                                                        d.Document.Num,
                                                                                                                                                        d.Document.Name,
                                                                                                                                                        d.Document.Internal,
                                                                                                                                                        d.Document.Section.FilialId,
                                                                                                                                                        d.Document.Section.Filial.Name,
                                                                                                                                                        d.Grp,
                                                                                                                                                        d.ItemInTest,
                                                                                                                                                        d.Document.ModuleQuestions.Where(q => q.ModuleId == m.ModuleId).Count(),
                                                                                                                                                        d.Document.QuestionsOnUpdating,
                                                                                                                                                        d.UserHasChanged,
                                                                                                                                                        d.DateOfChange))
                                                                                                                    .ToList(),
                                                                                                                m.Module.Trainings
                                                                                                                    .OrderBy(t => t.Training.Num)
                                                                                                                    .ThenBy(t => t.Training.Name)
                                                                                                                    .Select(t => new Domain.Core.QueryModels.QmModuleComponent(
                                                                                                                                                        t.Id,
                                                                                                                                                        t.TrainingId,
                                                                                                                                                        t.Training.Num,
                                                                                                                                                        t.Training.Name,
                                                                                                                                                        t.Training.Internal,
                                                                                                                                                        t.Training.FilialId,
                                                                                                                                                        t.Training.Filial.Name,
                                                                                                                                                        t.Grp,
                                                                                                                                                        t.ItemInTest,
                                                                                                                                                        t.Training.Options.Count(),
                                                                                                                                                        t.UserHasChanged,
                                                                                                                                                        t.DateOfChange))
                                                                                                                    .ToList(),
                                                                                                                m.Module.SequenceTasks
                                                                                                                    .OrderBy(t => t.SequenceTask.Num)
                                                                                                                    .ThenBy(t => t.SequenceTask.Name)
                                                                                                                    .Select(t => new Domain.Core.QueryModels.QmModuleComponent(
                                                                                                                                                        t.Id,
                                                                                                                                                        t.SequenceTaskId,
                                                                                                                                                        t.SequenceTask.Num,
                                                                                                                                                        t.SequenceTask.Name,
                                                                                                                                                        t.SequenceTask.Internal,
                                                                                                                                                        t.SequenceTask.FilialId,
                                                                                                                                                        t.SequenceTask.Filial.Name,
                                                                                                                                                        t.Grp,
                                                                                                                                                        t.ItemInTest,
                                                                                                                                                        t.SequenceTask.Options.Count(),
                                                                                                                                                        t.UserHasChanged,
                                                                                                                                                        t.DateOfChange))
                                                                                                                    .ToList(),
                                                                                                                m.Module.ProgrammableTasks
                                                                                                                    .OrderBy(t => t.ProgrammableTask.Num)
                                                                                                                    .ThenBy(t => t.ProgrammableTask.Name)
                                                                                                                    .Select(t => new Domain.Core.QueryModels.QmModuleComponent(
                                                                                                                                                        t.Id,
                                                                                                                                                        t.ProgrammableTaskId,
                                                                                                                                                        t.ProgrammableTask.Num,
                                                                                                                                                        t.ProgrammableTask.Name,
                                                                                                                                                        t.ProgrammableTask.Internal,
                                                                                                                                                        t.ProgrammableTask.FilialId,
                                                                                                                                                        t.ProgrammableTask.Filial.Name,
                                                                                                                                                        t.Grp,
                                                                                                                                                        t.ItemInTest,
                                                                                                                                                        t.ProgrammableTask.Options.Count(),
                                                                                                                                                        t.UserHasChanged,
                                                                                                                                                        t.DateOfChange))
                                                                                                                    .ToList(),
                                                                                                                m.Module.GradeStatistics
                                                                                                                    .Where(s => s.UserId == (userId ?? Guid.Empty))
                                                                                                                    .Select(s => new Domain.Core.QueryModels.QmModuleGradeStatistic(s.UserId, s.Rating))
                                                                                                                    .FirstOrDefault()))
                                                                .ToList()))
                .FirstOrDefaultAsync();

    }

}
