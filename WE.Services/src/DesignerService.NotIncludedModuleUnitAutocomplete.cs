/*
 * Builds autocomplete suggestion lists for training, sequence-task and programmable-task records
 * that are not yet linked to a given module. The three methods follow the same path. Each
 * normalizes the search text and looks up the user's filial id. It then starts from a view-rights
 * predicate, excludes records linked to the module, adds a text filter chosen by search_param and
 * a date-of-change range. Finally it hands the predicate, an ordering and a string projection to
 * that entity's repository. Nothing is shared between calls beyond the injected repository
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using WE.Common.Extensions;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Domain.Core.Entities;
using WE.Services.Interfaces.Business;
using WE.Services.Contracts;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.IProtocolStorageInteraction;
using WE.Domain.Interfaces.Repositories.Base;
using System.Linq.Expressions;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Returns the distinct-candidate strings produced by
        /// TrainingRepository.GetUniqueElementsAsync. The projected column and sort order depend on
        /// search.search_param.
        /// </summary>
        private async Task<EntityResponseDto<IReadOnlyList<string>>> GetNotIncludedInModuleTrainingUnitAutocompleteRecordsAsync(SearchTableDto search, Guid moduleId, string userName)
        {
            try
            {
                // An empty term is kept when search_data is null or whitespace. String Contains
                // with an empty term matches every non-null value, so the text filters below then
                // narrow nothing except nulls.
                string term = "";

                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    // The term is lowercased here and every entity-side comparison lowercases too,
                    // so matching is case-insensitive. For example, " PU " becomes "pu" and
                    // matches the name "Pump".
                    term = search.search_data.ToLower().Trim();
                }

                // The default projection is the name. Only the Num and UserHasChanged cases
                // replace it.
                Expression<Func<Training, string>> selector = (x => x.Name);

                // The user's own filial id is passed together with the filial id from the request
                // into the view-rights predicate.
                Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                Expression<Func<Training, bool>> predicatePermissions = GetTrainingViewRightPredicate(search.filialid, filialId);
                // Drops any record that already has a link to this moduleId. Records linked only
                // to other modules still qualify.
                predicatePermissions = predicatePermissions.And(m => m.Modules.Where(x => x.ModuleId == moduleId).Count() == 0);

                // Name ordering is the default and matches the default name projection.
                Func<IQueryable<Training>, IOrderedQueryable<Training>> orderBy = x => x.OrderBy(m => m.Name);


                // A search_param value matching none of the cases adds no text filter. The result
                // then lists all permitted, not-included records by name, within the date range.
                switch (search.search_param)
                {

                    // Global
                    case ((int)FindingComparison.GlobSearch):


                        // Global search matches either the name or the number's text. For example,
                        // term "12" matches a record named "Lab 12" and also one whose Num is 112.
                        predicatePermissions = predicatePermissions.And(m =>
                            m.Name.ToLower().Contains(term) ||
                            ((m.Num.HasValue) && m.Num.ToString().Contains(term))
                        );
                        break;

                    // Num
                    case ((int)FindingComparison.Num):
                        // The number is projected as text. The filter below requires Num.HasValue,
                        // so records without a number never reach this projection.
                        selector = (x => x.Num.ToString());
                        // The sort stays numeric even though the output is text, so 2 comes before
                        // 10.
                        orderBy = x => x.OrderBy(m => m.Num);

                        // Records with a null Num are excluded in this mode even when the term is
                        // empty.
                        predicatePermissions = predicatePermissions.And(m =>
                            ((m.Num.HasValue) && m.Num.ToString().Contains(term))
                        );
                        break;

                    // Name
                    case ((int)FindingComparison.Name):

                        // Filters on the name only, keeping the default projection and order.
                        predicatePermissions = predicatePermissions.And(m => m.Name.ToLower().Contains(term));

                        break;

                    // UserHasChanged
                    case ((int)FindingComparison.UserHasChanged):

                        // Switches the suggestions to the UserHasChanged values themselves, sorted
                        // alphabetically.
                        selector = (x => x.UserHasChanged);
                        orderBy = x => x.OrderBy(m => m.UserHasChanged);
                        // Null or empty UserHasChanged values are excluded before lowercasing, so
                        // an empty term still leaves only records that have a value.
                        predicatePermissions = predicatePermissions.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }


                //DateOfChange
                predicatePermissions = predicatePermissions.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // The date range is applied last, after the mode-specific filter has been chosen.
                // The repository receives the full predicate, ordering and projection in one call.
                return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.TrainingRepository.GetUniqueElementsAsync(
                                        predicatePermissions,
                                        orderBy,
                                        selector, 15));
            }
            catch
            {
                // The exception is rethrown unchanged, so callers see the original exception and
                // stack trace.
                throw;
            }
        }

        /// <summary>
        /// Same steps as the training method, applied to SequenceTask through its own view-rights
        /// predicate and repository.
        /// </summary>
        private async Task<EntityResponseDto<IReadOnlyList<string>>> GetNotIncludedInModuleSequenceTaskUnitAutocompleteRecordsAsync(SearchTableDto search, Guid moduleId, string userName)
        {
            try
            {
                string term = "";

                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                Expression<Func<SequenceTask, string>> selector = (x => x.Name);

                Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                Expression<Func<SequenceTask, bool>> predicatePermissions = GetSequenceTaskViewRightPredicate(search.filialid, filialId);
                // Excludes sequence tasks already linked to this module, as in the training
                // version.
                predicatePermissions = predicatePermissions.And(m => m.Modules.Where(x => x.ModuleId == moduleId).Count() == 0);

                Func<IQueryable<SequenceTask>, IOrderedQueryable<SequenceTask>> orderBy = x => x.OrderBy(m => m.Name);


                switch (search.search_param)
                {

                    // Global
                    case ((int)FindingComparison.GlobSearch):


                        predicatePermissions = predicatePermissions.And(m =>
                            m.Name.ToLower().Contains(term) ||
                            ((m.Num.HasValue) && m.Num.ToString().Contains(term))
                        );
                        break;

                    // Num
                    case ((int)FindingComparison.Num):
                        // Num mode projects the number as text but orders by its numeric value.
                        selector = (x => x.Num.ToString());
                        orderBy = x => x.OrderBy(m => m.Num);

                        predicatePermissions = predicatePermissions.And(m =>
                            ((m.Num.HasValue) && m.Num.ToString().Contains(term))
                        );
                        break;

                    // Name
                    case ((int)FindingComparison.Name):

                        predicatePermissions = predicatePermissions.And(m => m.Name.ToLower().Contains(term));

                        break;

                    // UserHasChanged
                    case ((int)FindingComparison.UserHasChanged):

                        selector = (x => x.UserHasChanged);
                        orderBy = x => x.OrderBy(m => m.UserHasChanged);
                        predicatePermissions = predicatePermissions.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }

                //DateOfChange
                predicatePermissions = predicatePermissions.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // Sequence-task suggestions come from SequenceTaskRepository with the composed
                // predicate.
                return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.SequenceTaskRepository.GetUniqueElementsAsync(
                                        predicatePermissions,
                                        orderBy,
                                        selector, 15));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same steps again for ProgrammableTask, using GetProgrammableTaskViewRightPredicate and
        /// ProgrammableTaskRepository.
        /// </summary>
        private async Task<EntityResponseDto<IReadOnlyList<string>>> GetNotIncludedInModuleProgrammableTaskUnitAutocompleteRecordsAsync(SearchTableDto search, Guid moduleId, string userName)
        {
            try
            {
                string term = "";

                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                Expression<Func<ProgrammableTask, string>> selector = (x => x.Name);

                Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                Expression<Func<ProgrammableTask, bool>> predicatePermissions = GetProgrammableTaskViewRightPredicate(search.filialid, filialId);
                // Programmable tasks already linked to the module are removed before any text
                // filtering.
                predicatePermissions = predicatePermissions.And(m => m.Modules.Where(x => x.ModuleId == moduleId).Count() == 0);

                Func<IQueryable<ProgrammableTask>, IOrderedQueryable<ProgrammableTask>> orderBy = x => x.OrderBy(m => m.Name);


                switch (search.search_param)
                {

                    // Global
                    case ((int)FindingComparison.GlobSearch):


                        predicatePermissions = predicatePermissions.And(m =>
                            m.Name.ToLower().Contains(term) ||
                            ((m.Num.HasValue) && m.Num.ToString().Contains(term))
                        );
                        break;

                    // Num
                    case ((int)FindingComparison.Num):
                        // Only records with a number reach this projection, because the Num filter
                        // below requires HasValue.
                        selector = (x => x.Num.ToString());
                        orderBy = x => x.OrderBy(m => m.Num);

                        predicatePermissions = predicatePermissions.And(m =>
                            ((m.Num.HasValue) && m.Num.ToString().Contains(term))
                        );
                        break;

                    // Name
                    case ((int)FindingComparison.Name):

                        predicatePermissions = predicatePermissions.And(m => m.Name.ToLower().Contains(term));

                        break;

                    // UserHasChanged
                    case ((int)FindingComparison.UserHasChanged):

                        selector = (x => x.UserHasChanged);
                        orderBy = x => x.OrderBy(m => m.UserHasChanged);
                        // Empty or null change authors are skipped, so UserHasChanged mode never
                        // suggests a blank entry.
                        predicatePermissions = predicatePermissions.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }


                //DateOfChange
                predicatePermissions = predicatePermissions.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // The result is wrapped in EntityResponseDto exactly like the other two methods,
                // so callers handle all three unit types alike.
                return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.ProgrammableTaskRepository.GetUniqueElementsAsync(
                                        predicatePermissions,
                                        orderBy,
                                        selector, 15));
            }
            catch
            {
                // The rethrow keeps the original exception unchanged for callers.
                throw;
            }
        }
    }
}
