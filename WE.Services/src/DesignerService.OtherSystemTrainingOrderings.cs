/*
 * Supplies private helpers for the designer service: one reads a training schema's conditionality
 * by its number, and three apply sorting to queries over training graphs, training options and
 * training schemas. Each sorting helper first chooses a direction, then maps the requested sort
 * field to a key selector and falls back to a default key for a null or unlisted field. The
 * helpers only compose the query, so the ordering runs wherever the caller finally enumerates it,
 * and the returned IOrderedQueryable lets callers append further ThenBy keys.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using WE.Common.Errors;
using WE.Services.Contracts;
using WE.Domain.Interfaces.Repositories;
using WE.Common.Enums;
using WE.Common.Helpers;
using WE.Services.Interfaces.Business;
using WE.Domain.Interfaces;
using WE.Domain.Core.Entities;
using WE.Services.Mailing;

namespace WE.Services
{
    /// <summary>
    /// Designer service
    /// </summary>
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Get degree of conditionality by schema training.
        /// </summary>
        private async Task<double?> GetTrainingSchemaConditionality(int trainingSchemaNum)
        {
            // Looks up the first schema whose Num equals the given number and returns its
            // Conditionality directly, so the nullable result comes from that property and not
            // from a missing match.
            return (await this.uow.TrainingSchemaRepository.FindAsync(ts => ts.Num == trainingSchemaNum))
                .Conditionality;
        }

        #region Training graph

        /// <summary>
        /// Getting a query sorted by property
        /// </summary>
        private IOrderedQueryable<WE.Domain.Core.Entities.TrainingGraph> OrderByTrainingGraph(
            IQueryable<WE.Domain.Core.Entities.TrainingGraph> query, SortField? sortField,
            SortDirection? sortDirection = null)
        {
            // Only an explicit desc reverses the order; both a null direction and asc take this
            // ascending branch, e.g. (whenChanged, null) sorts by DateOfChange ascending.
            if (sortDirection != SortDirection.desc)
            {
                // The parentNum field and the default case share the same key, Num then ParentNum,
                // so a null or unlisted field matches a parentNum sort; parentNumParentChilds
                // sorts by ParentNum alone, and trainingSchema sorts through the related schema's
                // Name.
                return sortField switch
                {
                    SortField.parentNum => query.OrderBy(x => x.Num).ThenBy(x => x.ParentNum),
                    SortField.parentNumParentChilds => query.OrderBy(x => x.ParentNum),
                    SortField.penalty => query.OrderBy(x => x.Penalty),
                    SortField.comment => query.OrderBy(x => x.Comment),
                    SortField.loadTime => query.OrderBy(x => x.TimeForTeacherLoad),
                    SortField.trainingSchema => query.OrderBy(x => x.TrainingSchema.Name),
                    SortField.name => query.OrderBy(x => x.Name),
                    SortField.whoChanged => query.OrderBy(x => x.UserHasChanged),
                    SortField.whenChanged => query.OrderBy(x => x.DateOfChange),
                    _ => query.OrderBy(x => x.Num).ThenBy(x => x.ParentNum),
                };
            }

            // Descending parentNum reverses only Num and keeps ParentNum ascending as the
            // tie-breaker, while the descending default sorts by ParentNum alone, unlike the
            // ascending default.
            return sortField switch
            {
                SortField.parentNum => query.OrderByDescending(x => x.Num).ThenBy(x => x.ParentNum),
                SortField.parentNumParentChilds => query.OrderByDescending(x => x.ParentNum),
                SortField.penalty => query.OrderByDescending(x => x.Penalty),
                SortField.comment => query.OrderByDescending(x => x.Comment),
                SortField.loadTime => query.OrderByDescending(x => x.TimeForTeacherLoad),
                SortField.trainingSchema => query.OrderByDescending(x => x.TrainingSchema.Name),
                SortField.name => query.OrderByDescending(x => x.Name),
                SortField.whoChanged => query.OrderByDescending(x => x.UserHasChanged),
                SortField.whenChanged => query.OrderByDescending(x => x.DateOfChange),
                _ => query.OrderByDescending(x => x.ParentNum),
            };
        }
        #endregion

        #region Training option

        /// <summary>
        /// Getting a query sorted by property
        /// </summary>
        private IOrderedQueryable<WE.Domain.Core.Entities.TrainingOption> OrderByTrainingOption(
            IQueryable<WE.Domain.Core.Entities.TrainingOption> query, SortField? sortField,
            SortDirection? sortDirection = null)
        {
            // Same direction rule as for graphs: anything other than desc, including null, sorts
            // ascending.
            if (sortDirection != SortDirection.desc)
            {
                // scriptExistance sorts on a boolean that is true when FileExtension is non-empty,
                // so ascending puts options without a script (false) first; numberOfAdoptions
                // sorts on the count of linked Graphs, e.g. counts 3, 0, 1 order as 0, 1, 3.
                return sortField switch
                {
                    SortField.num => query.OrderBy(x => x.Num),
                    SortField.allowablePenalty => query.OrderBy(x => x.AllowablePenalty),
                    SortField.notScriptedPenalty => query.OrderBy(x => x.NotScriptedPenalty),
                    SortField.scriptExistance => query.OrderBy(x => !string.IsNullOrEmpty(x.FileExtension)),
                    SortField.numberOfAdoptions => query.OrderBy(x => x.Graphs.Count()),
                    SortField.whoChanged => query.OrderBy(x => x.UserHasChanged),
                    SortField.whenChanged => query.OrderBy(x => x.DateOfChange),
                    _ => query.OrderBy(x => x.Num),
                };
            }

            // Mirrors the ascending keys, so options with a script come first and the most-adopted
            // options lead; a null or unlisted field sorts by Num descending.
            return sortField switch
            {
                SortField.num => query.OrderByDescending(x => x.Num),
                SortField.allowablePenalty => query.OrderByDescending(x => x.AllowablePenalty),
                SortField.notScriptedPenalty => query.OrderByDescending(x => x.NotScriptedPenalty),
                SortField.scriptExistance => query.OrderByDescending(x => !string.IsNullOrEmpty(x.FileExtension)),
                SortField.numberOfAdoptions => query.OrderByDescending(x => x.Graphs.Count()),
                SortField.whoChanged => query.OrderByDescending(x => x.UserHasChanged),
                SortField.whenChanged => query.OrderByDescending(x => x.DateOfChange),
                _ => query.OrderByDescending(x => x.Num),
            };
        }

        #endregion Training option

        #region Training schemas

        /// <summary>
        /// Getting a query sorted by property
        /// </summary>
        private IOrderedQueryable<WE.Domain.Core.Entities.TrainingSchema> OrderByTrainingSchema(
            IQueryable<WE.Domain.Core.Entities.TrainingSchema> query, SortField? sortField,
            SortDirection? sortDirection = null)
        {
            // A null direction again counts as ascending.
            if (sortDirection != SortDirection.desc)
            {
                // Schemas support just three keys; any other field, including graph or option
                // fields such as penalty, falls back to Name.
                return sortField switch
                {
                    SortField.name => query.OrderBy(x => x.Name),
                    SortField.whoChanged => query.OrderBy(x => x.UserHasChanged),
                    SortField.whenChanged => query.OrderBy(x => x.DateOfChange),
                    _ => query.OrderBy(x => x.Name),
                };
            }

            // Descending uses the same three keys, with Name descending as the fallback.
            return sortField switch
            {
                SortField.name => query.OrderByDescending(x => x.Name),
                SortField.whoChanged => query.OrderByDescending(x => x.UserHasChanged),
                SortField.whenChanged => query.OrderByDescending(x => x.DateOfChange),
                _ => query.OrderByDescending(x => x.Name),
            };
        }
        #endregion Training schemas
    }
}
