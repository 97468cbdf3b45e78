/*
 * Reads modules from the Entity Framework context and shapes them into query models for lists,
 * detail views, test setup and deletion checks. Each method starts from the inherited BuildQuery
 * (or GetUniqueElementsAsync) with a filter, and optionally ordering, paging or includes. Most
 * methods then project inside the query, so only the chosen columns and the aggregated counts
 * reach the client. Related data such as the owning program, the filial name and counts of linked
 * components are read through navigation properties in that same query. The class holds no state
 * of its own beyond what its base receives.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <summary>
/// Module repository built on the filial-aware reference repository base. Every query here goes
/// through that base's BuildQuery or GetUniqueElementsAsync.
/// </summary>
internal sealed class ModuleRepository : ReferenceFilialRepository<Module>, IModuleRepository
{
    /// <summary>
    /// The context is only handed to the base class. No fields are declared here.
    /// </summary>
    public ModuleRepository(WeContext dbContext) : base(dbContext) { }

    /// <summary>Названия модулей по условию для автодополнения (не более 15, по алфавиту).</summary>
    public async Task<IReadOnlyList<string>> GetAutocompleteValuesAsync(Expression<Func<Module, bool>> predicate) =>
        await GetUniqueElementsAsync(predicate, x => x.OrderBy(m => m.Name), m => m.Name, 15);

    public async Task<ComponentType> GetComponentTypeAsync(Guid id)
    {
        try
        {
            // With no module of this id, FirstOrDefaultAsync yields default(ComponentType), the
            // enum's zero value. A missing module therefore looks the same as one of that type.
            return await BuildQuery(m => m.Id == id)
                .Select(m => m.ComponentType)
                .FirstOrDefaultAsync();
        }
        catch
        {
            throw;
        }
    }
    public async Task<QmModule> GetModuleAsync(Guid id)
    {

        try
        {
            // The owning program is the first linked program whose Owner flag is set, reduced to
            // its id and name. It is null when the module has no owner link. An unknown id returns
            // the default of QmModule instead of throwing.
            return await BuildQuery(m => m.Id == id)
                .Select(m => new QmModule(m.Id,
                                          m.Num,
                                          m.Name,
                                          m.Internal,
                                          m.IncludeInControlAll,
                                          m.ShowProtocol,
                                          m.SaveMaximumRating,
                                          m.IntermediateAttestation,
                                          m.ComponentType,
                                          m.Programs
                                    .Where(x => x.Owner)
                                    .Select(x => new QmName(x.ProgramId, x.Program.Name))
                                    .FirstOrDefault(),
                                          m.FilialId,
                                          m.Filial.Name,
                                          m.UserHasChanged,
                                          m.DateOfChange))
                
                .FirstOrDefaultAsync();
        }
        catch
        {
            throw;
        }
    }
    public async Task<IReadOnlyList<QmModuleTable>> GetModulesAsync(Expression<Func<Module, bool>> predicate, Func<IQueryable<Module>, IOrderedQueryable<Module>> orderBy, int skip, int take)
    {
        try
        {
            // The caller's filter, ordering and paging values are forwarded to BuildQuery. The
            // five counts become per-row subqueries, so one round trip fills the table.
            // Programs.Count() counts every linked program, not only the owner counted in the
            // owner field.
            return await BuildQuery(predicate, orderBy, null, true, skip, take)
                .Select(m => new QmModuleTable(m.Id,
                                          m.Num,
                                          m.Name,
                                          m.Internal,
                                          m.IncludeInControlAll,
                                          m.ShowProtocol,
                                          m.SaveMaximumRating,
                                          m.IntermediateAttestation,
                                          m.ComponentType,
                                          m.Programs
                                          .Where(x => x.Owner)
                                          .Select(x => new QmName(x.ProgramId, x.Program.Name))
                                          .FirstOrDefault(),
                                          m.FilialId,
                                          m.Filial.Name,
                                          m.UserHasChanged,
                                          m.DateOfChange,
                                          m.Documents.Count(),
                                          m.SequenceTasks.Count(),
                                          m.ProgrammableTasks.Count(),
                                          m.Trainings.Count(),
                                          m.Programs.Count()))
                .ToListAsync();
        }
        catch
        {
            throw;
        }
    }
    public async Task<IReadOnlyList<QmModule>> GetModulesAsync(IEnumerable<Guid> ids)
    {
        try
        {
            // ids.Contains is translated into an SQL IN list. Ids with no matching module are
            // simply absent from the result. Since no ordering is passed, the order of rows is not
            // fixed.
            return await BuildQuery(m => ids.Contains(m.Id))
                .Select(m => new QmModule(m.Id,
                                          m.Num,
                                          m.Name,
                                          m.Internal,
                                          m.IncludeInControlAll,
                                          m.ShowProtocol,
                                          m.SaveMaximumRating,
                                          m.IntermediateAttestation,
                                          m.ComponentType,
                                          m.Programs
                                          .Where(x => x.Owner)
                                          .Select(x => new QmName(x.ProgramId, x.Program.Name))
                                          .FirstOrDefault(),
                                          m.FilialId,
                                          m.Filial.Name,
                                          m.UserHasChanged,
                                          m.DateOfChange))
                .ToListAsync();
        }
        catch
        {
            throw;
        }
    }
    public async Task<IReadOnlyList<QmModuleExtended>> GetModulesTestingDataAsync(Guid programId, List<ComponentType> componentTypes)
    {
        try
        {
            // Starting from an always-true expression lets further conditions be added with And
            // without special-casing the first one.
            Expression<Func<Module, bool>> predicate = PredicateBuilder.True<Module>();
            // A module qualifies only if it links to programId and its type is in componentTypes.
            // For example, with componentTypes holding one type, a module of another type is
            // dropped even when it belongs to the program. An empty list matches nothing.
            predicate = predicate.And(x => x.Programs.Where(x => x.ProgramId == programId).Count() != 0 
                                            && componentTypes.Contains(x.ComponentType));
            // Rows are sorted by component type, then name. Each module carries four lists of its
            // links, each sorted by the linked item's Num then Name. For documents, the fourth
            // value counts only that document's questions tied to this very module (ModuleId ==
            // m.Id). For trainings and both task kinds, it counts the item's options instead.
            return await BuildQuery(predicate, q => q.OrderBy(m => m.ComponentType).ThenBy(m => m.Name))
                .Select(m => new QmModuleExtended(m.Id,
                                          m.Num,
                                          m.Name,
                                          m.ComponentType,
                                          m.Documents
                                    .OrderBy(d => d.Document.Num)
                                    .ThenBy(d => d.Document.Name)
                                    .Select(d => new QmModuleComponent(d.Id,
                                                                       d.DocumentId,
                                                                       d.Grp,
                                                                       d.ItemInTest,
                                                                       d.Document.ModuleQuestions
                                                                        .Where(q => q.ModuleId == m.Id)
                                                                        .Count(),
                                                                       d.Document.QuestionsOnUpdating))
                                    .ToList(),
                                          m.Trainings
                                    .OrderBy(t => t.Training.Num)
                                    .ThenBy(t => t.Training.Name)
                                    .Select(t => new QmModuleComponent(t.Id,
                                                                       t.TrainingId,
                                                                       t.Grp,
                                                                       t.ItemInTest,
                                                                       t.Training.Options.Count()))
                                    .ToList(),
                                          m.SequenceTasks
                                    .OrderBy(t => t.SequenceTask.Num)
                                    .ThenBy(t => t.SequenceTask.Name)
                                    .Select(t => new QmModuleComponent(t.Id,
                                                                       t.SequenceTaskId,
                                                                       t.Grp,
                                                                       t.ItemInTest,
                                                                       t.SequenceTask.Options.Count()))
                                    .ToList(),
                                          m.ProgrammableTasks
                                    .OrderBy(t => t.ProgrammableTask.Num)
                                    .ThenBy(t => t.ProgrammableTask.Name)
                                    .Select(t => new QmModuleComponent(t.Id,
                                                                       t.ProgrammableTaskId,
                                                                       t.Grp,
                                                                       t.ItemInTest,
                                                                       t.ProgrammableTask.Options.Count()))
                                    .ToList()))
                                    
                .ToListAsync();
        }
        catch
        {
            throw;
        }
    }

    public async Task<bool> IsModuleNeedDeleteAsync(Guid moduleId, Guid? filialId)
    {
        try
        {
            // Only the module's filial and the number of programs using it are fetched. The
            // decision is then made in memory.
            var right = await BuildQuery(m => m.Id == moduleId)
            .Select(x => new 
            { 
                FilialId = x.FilialId, 
                UsedInPrograms = x.Programs.Count()
            }).FirstOrDefaultAsync();

            // Without a caller filial, the filial check passes by default.
            bool result = true;
            if (filialId != null)
            {
                // A caller filial passes when the module has no filial (shared) or the same one.
                // Example: caller A and module filial B gives false, while caller A and a module
                // without a filial gives true.
                result = right.FilialId == null || filialId == right.FilialId;
            }
            // Deletion is allowed only when no program references the module and the filial check
            // passed. Example: a module of the caller's filial used by two programs returns false.
            return right.UsedInPrograms == 0 && result;
        }
        catch
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<QmGuids>> GetModulesProgramIdsAsync(IEnumerable<Guid> ids)
    {
        try
        {
            // Pairs each found module id with the ids of all programs linking to it. A module
            // without programs yields an empty list, and unknown ids produce no entry.
            return await BuildQuery(m => ids.Contains(m.Id))
                .Select(m => new QmGuids(m.Id, m.Programs.Select(x => x.ProgramId).ToList()))
                .ToListAsync();
        }
        catch
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<QmGuids>> GetModuleQuestionIdsByDocumentIdAsync(Guid documentid, Guid? filialId)
    {
        try
        {
            // EF Core's default null semantics make a null filialId match modules whose FilialId
            // is null, rather than matching none. A module must also link to the given document.
            // Each result pairs the module id with the ids of all its question links, not only
            // questions from that document.
            return await BuildQuery(m => m.FilialId == filialId && m.Documents.Where(d => d.DocumentId == documentid).Count() != 0)
                .Select(m => new QmGuids(m.Id, m.Questions.Select(q => q.QuestionId).ToList()))
                .ToListAsync();
        }
        catch
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<Module>> GetModulesFullDataSetAsync(IEnumerable<Guid> ids)
    {
        try
        {
            // These five collections are loaded with the entities. Programs and Filial are not in
            // the list, so they are not part of this include set.
            List<Expression<Func<Module, object>>> includes = new ()
            {
                m => m.ProgrammableTasks,
                m => m.SequenceTasks,
                m => m.Trainings,
                m => m.Documents,
                m => m.Questions,
            };
            // The named includes argument skips BuildQuery's other optional parameters. Whole
            // Module entities are returned, not projections, so callers get the loaded navigation
            // collections directly.
            return await BuildQuery(m => ids.Contains(m.Id), includes:includes)
                .ToListAsync();
        }
        catch
        {
            throw;
        }
    }
}
