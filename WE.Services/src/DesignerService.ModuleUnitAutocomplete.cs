/*
 * Builds autocomplete suggestions for the units attached to one module, in four parallel methods
 * for documents, trainings, sequence tasks and programmable tasks. Each method turns the search
 * DTO into three expressions that travel together to the matching repository: a filter predicate,
 * an ordering and a projection to the suggested string. The predicate starts with the module id,
 * gains one clause chosen by search_param, and ends with the change-date range from dt_start and
 * dt_end. The list of strings the repository returns is wrapped in an EntityResponseDto.
 */
using AutoMapper;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Interfaces.Business;
using WE.Services.Contracts;
using AutoMapper.QueryableExtensions;
using WE.Common.Extensions;
using PredicateBuilder = WE.Common.Extensions.PredicateBuilder;
using WE.Domain.Core.Entities;
using System.Linq.Expressions;
using System.Net.Mail;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Data;
using Microsoft.AspNetCore.Http;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
    /// <summary>
    /// Suggests document values for one module. The chosen search_param decides both which column
    /// is matched and which column the suggestions are read from, so the projection, ordering and
    /// filter are switched together.
    /// </summary>
    private async Task<EntityResponseDto<IReadOnlyList<string>>>
        GetModuleDocumentUnitAutocompleteRecordsAsync(
            SearchTableDto search, Guid moduleId)
    {
        try
        {
            var term = "";
            // A null or blank search_data leaves the term empty. Contains with an empty string is
            // true for any string, so only the module, the null checks and the date range then
            // narrow the results.
            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                // The term is lowered and trimmed once here, and each text column is lowered
                // inside the query, so matching ignores case: "  Intro " matches a name
                // "INTRODUCTION".
                term = search.search_data.ToLower().Trim();
            }
            // These defaults apply when search_param is Any, Name or a value with no case:
            // suggestions are document names ordered by name. A value with no case also adds no
            // term clause, so the term is ignored.
            Expression<Func<ModuleDocument, string>> p = x => x.Document.Name;
            var add = PredicateBuilder.True<ModuleDocument>();
            add = add.And(m => m.ModuleId == moduleId);
            Func<IQueryable<ModuleDocument>, IOrderedQueryable<ModuleDocument>> orders = x => x.OrderBy(m => m.Document.Name);

            switch (search.search_param)
            {
                // Any matches either the name or the number but still suggests names; with term
                // "12", a document named "Plan" with Num 112 is returned as "Plan".
                case (int)SearchParam.Any:
                    add = add.And(m =>
                        m.Document.Name.ToLower().Contains(term) ||
                       (m.Document.Num.HasValue && m.Document.Num.ToString().Contains(term)));
                    break;
                // The ordering uses the numeric Num, which ranks 2, 12, 20, while the suggestions
                // are its text form, whose text order would be "12", "2", "20". For term "2" all
                // three match. Documents without a number are excluded.
                case (int)SearchParam.Num:
                    p = x => x.Document.Num.ToString();
                    orders = x => x.OrderBy(m => m.Document.Num);
                    add = add.And(m =>
                        m.Document.Num.HasValue && m.Document.Num.ToString().Contains(term));
                    break;
                case (int)SearchParam.Name:
                    add = add.And(m =>
                        (m.Document.Name.ToLower().Contains(term)));
                    break;
                // A document reaches its branch only through its section, so both SectionId and
                // the section's FilialId must be set before the branch name is compared.
                case (int)SearchParam.BranchName:
                    p = x => x.Document.Section.Filial.Name;
                    orders = x => x.OrderBy(m => m.Document.Section.Filial.Name);
                    add = add.And(m =>
                        (m.Document.SectionId.HasValue && m.Document.Section.FilialId.HasValue && m.Document.Section.Filial.Name.ToLower().Contains(term)));
                    break;
                // Suggests the user recorded on the link row itself, not on the document. Rows
                // with a null or empty value are filtered out, so the projected column never
                // yields a blank here.
                case (int)SearchParam.ChangedUser:
                    p = x => x.UserHasChanged;
                    orders = x => x.OrderBy(m => m.UserHasChanged);
                    add = add.And(m =>
                        (!String.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term)));
                    break;
            }
            // The date range is ANDed after the switch, so it applies to every search_param,
            // including values with no case.
            add = add.WhereDateBetween(x => x.DateOfChange,
                search.dt_start, search.dt_end);
            // The filter, ordering and projection go together to the document repository, with 15
            // as the last argument, and the strings it returns become the response payload.
            var references = await _repositoryManager.ModuleDocumentRepository.GetUniqueElementsAsync(add, orders, p, 15);
            return new EntityResponseDto<IReadOnlyList<string>>(references);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Same scheme as the document method, over trainings linked to the module. Only the BranchName
    /// case differs, since a training holds its own FilialId.
    /// </summary>
    private async Task<EntityResponseDto<IReadOnlyList<string>>>
        GetModuleTrainingUnitAutocompleteRecordsAsync(
            SearchTableDto search, Guid moduleId)
    {
        try
        {
            // Empty or blank search_data gives an empty term that every Contains accepts, leaving
            // module, null checks and dates as the only filters.
            var term = "";
            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                term = search.search_data.ToLower().Trim();
            }
            Expression<Func<ModuleTraining, string>> p = x => x.Training.Name;
            var add = PredicateBuilder.True<ModuleTraining>();
            add = add.And(m => m.ModuleId == moduleId);
            Func<IQueryable<ModuleTraining>, IOrderedQueryable<ModuleTraining>> orders = x => x.OrderBy(m => m.Training.Name);

            switch (search.search_param)
            {
                case (int)SearchParam.Any:
                    add = add.And(m =>
                        m.Training.Name.ToLower().Contains(term) ||
                       (m.Training.Num.HasValue && m.Training.Num.ToString().Contains(term)));
                    break;
                // Ordered by the numeric Num, so 9 ranks before 10 although "10" precedes "9" as
                // text. Trainings without a number drop out.
                case (int)SearchParam.Num:
                    p = x => x.Training.Num.ToString();
                    orders = x => x.OrderBy(m => m.Training.Num);
                    add = add.And(m =>
                        m.Training.Num.HasValue && m.Training.Num.ToString().Contains(term));
                    break;
                case (int)SearchParam.Name:
                    add = add.And(m =>
                        (m.Training.Name.ToLower().Contains(term)));
                    break;
                // Branch suggestions need FilialId set on the training before the branch name is
                // compared case-insensitively.
                case (int)SearchParam.BranchName:
                    p = x => x.Training.Filial.Name;
                    orders = x => x.OrderBy(m => m.Training.Filial.Name);
                    add = add.And(m =>
                        (m.Training.FilialId.HasValue && m.Training.Filial.Name.ToLower().Contains(term)));
                    break;
                case (int)SearchParam.ChangedUser:
                    p = x => x.UserHasChanged;
                    orders = x => x.OrderBy(m => m.UserHasChanged);
                    add = add.And(m =>
                        (!String.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term)));
                    break;
            }
            add = add.WhereDateBetween(x => x.DateOfChange,
                search.dt_start, search.dt_end);
            var references = await _repositoryManager.ModuleTrainingRepository.GetUniqueElementsAsync(add, orders, p, 15);
            return new EntityResponseDto<IReadOnlyList<string>>(references);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Sequence-task variant of the same search. It filters the ModuleSequenceTask rows of the
    /// module and reads names, numbers, branch or changing user from them.
    /// </summary>
    private async Task<EntityResponseDto<IReadOnlyList<string>>>
        GetModuleSequenceTaskUnitAutocompleteRecordsAsync(
            SearchTableDto search, Guid moduleId)
    {
        try
        {
            var term = "";
            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                term = search.search_data.ToLower().Trim();
            }
            Expression<Func<ModuleSequenceTask, string>> p = x => x.SequenceTask.Name;
            var add = PredicateBuilder.True<ModuleSequenceTask>();
            add = add.And(m => m.ModuleId == moduleId);
            Func<IQueryable<ModuleSequenceTask>, IOrderedQueryable<ModuleSequenceTask>> orders = x => x.OrderBy(m => m.SequenceTask.Name);

            switch (search.search_param)
            {
                // Any still projects the task name, so a match found only through the number still
                // yields the name.
                case (int)SearchParam.Any:
                    add = add.And(m =>
                        m.SequenceTask.Name.ToLower().Contains(term) ||
                       (m.SequenceTask.Num.HasValue && m.SequenceTask.Num.ToString().Contains(term)));
                    break;
                case (int)SearchParam.Num:
                    p = x => x.SequenceTask.Num.ToString();
                    orders = x => x.OrderBy(m => m.SequenceTask.Num);
                    add = add.And(m =>
                        m.SequenceTask.Num.HasValue && m.SequenceTask.Num.ToString().Contains(term));
                    break;
                case (int)SearchParam.Name:
                    add = add.And(m =>
                        (m.SequenceTask.Name.ToLower().Contains(term)));
                    break;
                // As with trainings, a sequence task points at its branch directly through
                // FilialId.
                case (int)SearchParam.BranchName:
                    p = x => x.SequenceTask.Filial.Name;
                    orders = x => x.OrderBy(m => m.SequenceTask.Filial.Name);
                    add = add.And(m =>
                        (m.SequenceTask.FilialId.HasValue && m.SequenceTask.Filial.Name.ToLower().Contains(term)));
                    break;
                case (int)SearchParam.ChangedUser:
                    p = x => x.UserHasChanged;
                    orders = x => x.OrderBy(m => m.UserHasChanged);
                    add = add.And(m =>
                        (!String.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term)));
                    break;
            }
            // Applied last to every case, so the repository receives one combined predicate.
            add = add.WhereDateBetween(x => x.DateOfChange,
                search.dt_start, search.dt_end);
            var references = await _repositoryManager.ModuleSequenceTaskRepository.GetUniqueElementsAsync(add, orders, p, 15);
            return new EntityResponseDto<IReadOnlyList<string>>(references);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Programmable-task variant; it differs from the others only in the entity navigated and the
    /// repository called.
    /// </summary>
    private async Task<EntityResponseDto<IReadOnlyList<string>>>
        GetModuleProgrammableTaskUnitAutocompleteRecordsAsync(
            SearchTableDto search, Guid moduleId)
    {
        try
        {
            var term = "";
            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                term = search.search_data.ToLower().Trim();
            }
            // Projection and ordering both default to the task name. Each case that changes one
            // also changes the other, so the suggestion column and the sort column match.
            Expression<Func<ModuleProgrammableTask, string>> p = x => x.ProgrammableTask.Name;
            var add = PredicateBuilder.True<ModuleProgrammableTask>();
            add = add.And(m => m.ModuleId == moduleId);
            Func<IQueryable<ModuleProgrammableTask>, IOrderedQueryable<ModuleProgrammableTask>> orders = x => x.OrderBy(m => m.ProgrammableTask.Name);

            switch (search.search_param)
            {
                case (int)SearchParam.Any:
                    add = add.And(m =>
                        m.ProgrammableTask.Name.ToLower().Contains(term) ||
                       (m.ProgrammableTask.Num.HasValue && m.ProgrammableTask.Num.ToString().Contains(term)));
                    break;
                case (int)SearchParam.Num:
                    p = x => x.ProgrammableTask.Num.ToString();
                    orders = x => x.OrderBy(m => m.ProgrammableTask.Num);
                    add = add.And(m =>
                        m.ProgrammableTask.Num.HasValue && m.ProgrammableTask.Num.ToString().Contains(term));
                    break;
                case (int)SearchParam.Name:
                    add = add.And(m =>
                        (m.ProgrammableTask.Name.ToLower().Contains(term)));
                    break;
                case (int)SearchParam.BranchName:
                    p = x => x.ProgrammableTask.Filial.Name;
                    orders = x => x.OrderBy(m => m.ProgrammableTask.Filial.Name);
                    add = add.And(m =>
                        (m.ProgrammableTask.FilialId.HasValue && m.ProgrammableTask.Filial.Name.ToLower().Contains(term)));
                    break;
                // ChangedUser reads the link row's own UserHasChanged and excludes null and empty
                // values.
                case (int)SearchParam.ChangedUser:
                    p = x => x.UserHasChanged;
                    orders = x => x.OrderBy(m => m.UserHasChanged);
                    add = add.And(m =>
                        (!String.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term)));
                    break;
            }
            add = add.WhereDateBetween(x => x.DateOfChange,
                search.dt_start, search.dt_end);
            // Up to here nothing has touched the database; the assembled expressions are evaluated
            // only inside this repository call.
            var references = await _repositoryManager.ModuleProgrammableTaskRepository.GetUniqueElementsAsync(add, orders, p, 15);
            return new EntityResponseDto<IReadOnlyList<string>>(references);
        }
        catch
        {
            throw;
        }
    }
}
