/*
 * Reads Group records through the inherited BuildQuery, handing it a filter and, where needed,
 * ordering, paging, includes or a no-tracking flag. Each method then either projects the rows into
 * a query model or returns the entity itself. The list methods pass the caller's predicate,
 * orderBy, skip and take straight through, so the order of a page is whatever the caller's orderBy
 * sets. The projections compute aggregates such as the latest program end date and the member
 * counts inside the query instead of loading programs or members. The single-group lookups return
 * null when no group has the id.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Microsoft.EntityFrameworkCore;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <summary>
/// Репозиторий групп
/// </summary>
internal sealed class GroupRepository : ReferenceFilialRepository<Group>, IGroupRepository
{
    /// <summary>
    /// Hands the context to the base repository; this class keeps no state of its own.
    /// </summary>
    public GroupRepository(WeContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Выбрать группы
    /// </summary>
    /// <param name="predicate">Условие выборки</param>
    /// <param name="orderBy">Функция сортировки</param>
    /// <param name="skip">Пропустить записей</param>
    /// <param name="take">Выбрать записей</param>
    public async Task<IReadOnlyList<QmGroupTable>> GetGroupsAsync(
        Expression<Func<Group, bool>> predicate,
        Func<IQueryable<Group>, IOrderedQueryable<Group>> orderBy,
        int skip, int take)
    {
        try
        {
            // The latest program end date comes from ordering programs by EndDate descending and
            // taking the first one, so a group with no programs gets the default value. The last
            // count covers only members with Represent set: a group of 5 members of whom 2
            // represent yields 5 and 2.
            return await BuildQuery(predicate, orderBy: orderBy, skip: skip, take: take)
                .Select(m => new QmGroupTable(
                    m.Id,
                    m.Num,
                    m.Name,
                    m.AlertAboutEnd,
                    m.FilialId,
                    m.Filial.Name,
                    m.Programs.OrderByDescending(x => x.EndDate).Select(m => m.EndDate).FirstOrDefault(),
                    m.UserHasChanged,
                    m.DateOfChange,
                    m.Programs.Count(),
                    m.Members.Count(),
                    m.Members.Where(m => m.Represent).Count()
                ))
            .ToListAsync();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Выбрать группы пользователя
    /// </summary>
    /// <param name="predicate">Условие выборки</param>
    /// <param name="orderBy">Функция сортировки</param>
    /// <param name="skip">Пропустить записей</param>
    /// <param name="take">Выбрать записей</param>
    public async Task<IReadOnlyList<QmUserGroupTable>> GetUserGroupsAsync(
        Expression<Func<Group, bool>> predicate,
        Func<IQueryable<Group>, IOrderedQueryable<Group>> orderBy,
        int skip, int take)
    {
        try
        {
            // Same shape as GetGroupsAsync, except that the final argument lists the user names of
            // the representing members instead of counting them, so an empty list means the group
            // has no representatives.
            return await BuildQuery(predicate, orderBy: orderBy, skip: skip, take: take)
                .Select(m => new QmUserGroupTable(
                    m.Id,
                    m.Num,
                    m.Name,
                    m.AlertAboutEnd,
                    m.FilialId,
                    m.Filial.Name,
                    m.Programs.OrderByDescending(x => x.EndDate).Select(m => m.EndDate).FirstOrDefault(),
                    m.UserHasChanged,
                    m.DateOfChange,
                    m.Programs.Count(),
                    m.Members.Count(),
                    m.Members.Where(x => x.Represent).Select(x => x.User.Name).ToList()
                ))
            .ToListAsync();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Получить данные группы
    /// </summary>
    /// <param name="id">Идентификатор группы</param>
    public async Task<QmGroup?> GetGroupAsync(Guid id)
    {
        try
        {
            // Filters on the id only, and FirstOrDefaultAsync yields null when nothing matches.
            // This projection carries no program or member aggregates.
            return await BuildQuery(m => m.Id == id)
                .Select(m => new QmGroup(
                    m.Id,
                    m.Num,
                    m.Name,
                    m.AlertAboutEnd,
                    m.FilialId,
                    m.Filial.Name,
                    m.UserHasChanged,
                    m.DateOfChange
                ))
            .FirstOrDefaultAsync();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Получить полный набор данных группы по идентификатору
    /// </summary>
    /// <param name="id">Идентификатор группы</param>
    public async Task<Group?> GetGroupFullDataSetAsync(Guid id)
    {
        try
        {
            // Programs and Members are requested as includes so that the returned entity carries
            // both collections, unlike the projected models.
            var includes = new List<Expression<Func<Group, object>>>
            {
                m => m.Programs,
                m => m.Members
            };

            // asNoTracking is requested here, so the returned Group is meant to be detached, and
            // edits made to it are not picked up by this context unless it is attached again.
            return await BuildQuery(m => m.Id == id, includes: includes, asNoTracking: true)
                .FirstOrDefaultAsync();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Выбрать группы с оповещением об окончании обучения.
    /// </summary>
    public async Task<IReadOnlyList<QmGroupTrainingEndData>> GetGroupsTrainingEndDataAsync()
    {
        try
        {
            // Only groups with a positive AlertAboutEnd and at least one program pass this filter.
            // A null or 0 alert excludes the group, and the end date below always comes from a
            // real program rather than the default.
            return await BuildQuery
                (x => x.AlertAboutEnd.HasValue && (x.AlertAboutEnd.Value > 0) && x.Programs.Any())
                .Select(m => new QmGroupTrainingEndData(
                    m.Id,
                    m.Num,
                    m.Name,
                    m.AlertAboutEnd,
                    m.FilialId,
                    m.Filial.Name,
                    m.Programs.OrderByDescending(x => x.EndDate).Select(m => m.EndDate).FirstOrDefault(),
                    m.UserHasChanged,
                    m.DateOfChange
                ))
            .ToListAsync();
        }
        catch
        {
            throw;
        }
    }
}
