/*
 * Builds sort orders for queries over the links between a module and its trainings or sequence
 * tasks, each helper adding one OrderBy or OrderByDescending step with a key reached through the
 * linked entity or read from the link itself. Since the input is IQueryable, the key lambdas
 * become expression trees that the query provider receives along with the query. Each helper
 * returns IOrderedQueryable, so a caller can chain ThenBy for ties.
 */
using System.Linq;
using WE.Common;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Services.Interfaces.Business;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService {
    /// <summary>
    /// Sorts by the linked training's name in descending order; rows with equal names keep no set
    /// order unless the caller adds a ThenBy.
    /// </summary>
    private static IOrderedQueryable<ModuleTraining> OrderTrainingsByNameDescending(IQueryable<ModuleTraining> query) =>
        query.OrderByDescending(m => m.Training.Name);

    /// <summary>
    /// The key goes two navigation steps deep, from the link to the training and then to its
    /// filial, and sorts on the filial's name.
    /// </summary>
    private static IOrderedQueryable<ModuleTraining> OrderTrainingsByFilialDescending(IQueryable<ModuleTraining> query) =>
        query.OrderByDescending(m => m.Training.Filial.Name);

    private static IOrderedQueryable<ModuleTraining> OrderTrainingsByInternalDescending(IQueryable<ModuleTraining> query) =>
        query.OrderByDescending(m => m.Training.Internal);

    /// <summary>
    /// The option count is part of the key expression, so counting and sorting both stay inside the
    /// query the provider receives.
    /// </summary>
    private static IOrderedQueryable<ModuleTraining> OrderTrainingsByOptionCountDescending(IQueryable<ModuleTraining> query) =>
        query.OrderByDescending(m => m.Training.Options.Count());

    /// <summary>
    /// Reads UserHasChanged from the link row itself, not from the training, so it sorts by the
    /// change recorded on the link.
    /// </summary>
    private static IOrderedQueryable<ModuleTraining> OrderTrainingsByChangedByDescending(IQueryable<ModuleTraining> query) =>
        query.OrderByDescending(m => m.UserHasChanged);

    private static IOrderedQueryable<ModuleTraining> OrderTrainingsByDateOfChangeDescending(IQueryable<ModuleTraining> query) =>
        query.OrderByDescending(m => m.DateOfChange);

    /// <summary>
    /// Ascending by the sequence task's Num, so for example Num 1, 2 and 10 come out in that order.
    /// </summary>
    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByNum(IQueryable<ModuleSequenceTask> query) =>
        query.OrderBy(m => m.SequenceTask.Num);

    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByName(IQueryable<ModuleSequenceTask> query) =>
        query.OrderBy(m => m.SequenceTask.Name);

    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByFilial(IQueryable<ModuleSequenceTask> query) =>
        query.OrderBy(m => m.SequenceTask.Filial.Name);

    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByInternal(IQueryable<ModuleSequenceTask> query) =>
        query.OrderBy(m => m.SequenceTask.Internal);

    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByOptionCount(IQueryable<ModuleSequenceTask> query) =>
        query.OrderBy(m => m.SequenceTask.Options.Count());

    /// <summary>
    /// Like the training variant, this key comes from the link entity rather than from the sequence
    /// task.
    /// </summary>
    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByChangedBy(IQueryable<ModuleSequenceTask> query) =>
        query.OrderBy(m => m.UserHasChanged);

    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByDateOfChange(IQueryable<ModuleSequenceTask> query) =>
        query.OrderBy(m => m.DateOfChange);

    /// <summary>
    /// Reverses the Num order above, so Num 10, 2 and 1 come out in that order.
    /// </summary>
    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByNumDescending(IQueryable<ModuleSequenceTask> query) =>
        query.OrderByDescending(m => m.SequenceTask.Num);

    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByNameDescending(IQueryable<ModuleSequenceTask> query) =>
        query.OrderByDescending(m => m.SequenceTask.Name);

    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByFilialDescending(IQueryable<ModuleSequenceTask> query) =>
        query.OrderByDescending(m => m.SequenceTask.Filial.Name);

    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByInternalDescending(IQueryable<ModuleSequenceTask> query) =>
        query.OrderByDescending(m => m.SequenceTask.Internal);

    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByOptionCountDescending(IQueryable<ModuleSequenceTask> query) =>
        query.OrderByDescending(m => m.SequenceTask.Options.Count());

    /// <summary>
    /// Descending counterpart of the link-level UserHasChanged ordering.
    /// </summary>
    private static IOrderedQueryable<ModuleSequenceTask> OrderSequenceTasksByChangedByDescending(IQueryable<ModuleSequenceTask> query) =>
        query.OrderByDescending(m => m.UserHasChanged);
}
