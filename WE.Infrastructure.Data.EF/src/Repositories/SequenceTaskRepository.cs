/*
 * Reads sequence tasks from the EF context and shapes them for callers in three ways: as paged
 * table rows with counts of modules, options and test items, as lighter records that carry the
 * filial name, or as the full entity with its test items' answers and options' graphs loaded. Each
 * method passes its filter to an inherited query builder, then projects or materializes the
 * result. The full-data-set load runs synchronously, while the others await the query.
 */
using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <inheritdoc cref="ISequenceTaskRepository" />
internal sealed class SequenceTaskRepository : ReferenceFilialRepository<SequenceTask>, ISequenceTaskRepository
{
    public SequenceTaskRepository(WeContext dbContext)
        : base(dbContext)
    {
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<QmSequenceTaskTable>> GetSequenceTasksAsync(
        Expression<Func<SequenceTask, bool>>? predicate,
        Func<IQueryable<SequenceTask>, IOrderedQueryable<SequenceTask>>? orderBy,
        int skip,
        int take)
    {
        try
        {
            // The Count calls sit inside the projection, so each row gets its totals without the
            // related collections being placed in the result; filtering, ordering and paging come
            // from the builder first.
            var query = BuildQuery(predicate, orderBy, skip: skip, take: take)
               .Select(m => new QmSequenceTaskTable(
                            m.Id,
                            m.Num,
                            m.Name,
                            m.Internal,
                            m.FilialId,
                            m.Filial.Name,
                            m.UserHasChanged,
                            m.DateOfChange,
                            m.Modules.Count(),
                            m.Options.Count(),
                            m.TestItems.Count()));

            return await query.ToListAsync();
        }
        catch
        {
            // A bare throw rethrows the original exception and keeps its stack trace.
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<QmSequenceTask?> GetSequenceTaskAsync(Guid id)
    {
        try
        {
            var tmpDbSet = BuildQuery(m => m.Id == id).Select(m =>
                new QmSequenceTask(
                    m.Id, m.Num, m.Name, m.Internal, m.FilialId, m.Filial.Name, m.UserHasChanged, m.DateOfChange));

            // Returns null when no task matches the id.
            var item = await tmpDbSet.FirstOrDefaultAsync();

            return item;
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<QmSequenceTask>> GetSequenceTasksAsync(IEnumerable<Guid> ids)
    {
        try
        {
            // The ids sequence is captured in the filter; an empty sequence matches nothing and
            // yields an empty list.
            var query = BuildQuery(m => ids.Contains(m.Id)).Select(m =>
                new QmSequenceTask(
                    m.Id, m.Num, m.Name, m.Internal, m.FilialId, m.Filial.Name, m.UserHasChanged, m.DateOfChange));

            return await query.ToListAsync();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public SequenceTask? GetSequenceTaskFullDataSet(Guid id)
    {
        try
        {
            // Both Include branches start from the task, so answers hang off test items and graphs
            // off options in the loaded graph.
            Func<IQueryable<SequenceTask>, IIncludableQueryable<SequenceTask, object>> include = source =>
                source
                   .Include(q => q.TestItems)
                   .ThenInclude(q => q.Answers)
                   .Include(q => q.Options)
                   .ThenInclude(q => q.Graphs);

            // No ordering is passed, and FirstOrDefault gives null for an unknown id.
            return BuildQuery2(m => m.Id == id, null, include).FirstOrDefault();
        }
        catch
        {
            throw;
        }
    }
}
