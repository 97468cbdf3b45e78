/*
 * Reads posts through the inherited BuildQuery and projects them in the query into read models, so
 * only the listed columns, the Filial name and, for tables, a user count are fetched.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed class PostRepository : ReferenceFilialRepository<Post>, IPostRepository
{
    public PostRepository(WeContext dbContext) : base(dbContext) { }

    public async Task<QmPost?> GetPostAsync(Guid id)
    {
        // FirstOrDefaultAsync yields null when no post has this id.
        var result = await BuildQuery(m => m.Id == id).Select(m => new QmPost
        (
            m.Id,
            m.Num,
            m.Name,
            m.FilialId,
            m.Filial.Name,
            m.UserHasChanged,
            m.DateOfChange
        )).FirstOrDefaultAsync();

        return result;
    }

    public async Task<IReadOnlyList<QmPostTable>> GetPostsAsync(Expression<Func<Post, bool>>? predicate, Func<IQueryable<Post>, IOrderedQueryable<Post>>? orderBy, int skip,
        int take)
    {
        // Paging goes to BuildQuery before Select, so it runs in the database, and Users.Count()
        // becomes a per-row count instead of loading users.
        var result = await BuildQuery(predicate, orderBy, skip: skip, take: take).Select(m => new QmPostTable
        (
            m.Id,
            m.Num,
            m.Name,
            m.FilialId,
            m.Filial.Name,
            m.UserHasChanged,
            m.Users.Count(),
            m.DateOfChange,
            m.GlobalId
        )).ToListAsync();

        return result;
    }
}
