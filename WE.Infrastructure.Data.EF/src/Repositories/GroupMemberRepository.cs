/*
 * Reads group membership rows through the inherited BuildQuery, which each method feeds a filter
 * and sometimes an ordering or paging values. Each method projects the rows with Select into a few
 * columns or query models before running the query asynchronously. The projections reach through
 * navigation properties such as User and Group, so related names come back in the same query.
 * Every method rethrows any error unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories
{
    /// <summary>
    /// Member group repository
    /// </summary>
    internal sealed class GroupMemberRepository : BaseRepository<GroupMember>, IGroupMemberRepository
    {
        /// <summary>
        /// The context goes to the base repository, which builds all queries below.
        /// </summary>
        public GroupMemberRepository(WeContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// The argument is matched against the membership row's own Id, not a group Id, and the
        /// filial comes from that row's group.
        /// </summary>
        public async Task<Guid?> GetFilialIdAsync(Guid userGroupId)
        {
            try
            {
                return await BuildQuery(m => m.Id == userGroupId)
                    .Select(m => m.Group.FilialId)
                    .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> ExistsAsync(Guid groupId, Guid userId)
        {
            try
            {
                var result = await BuildQuery(m => m.GroupId == groupId && m.UserId == userId)
                    .Select(m => m.Id)
                    .FirstOrDefaultAsync();

                // With no matching row, FirstOrDefaultAsync returns the default Guid, so this
                // comparison turns "no membership" into false.
                return result != Guid.Empty;
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmGroupMember>> GetGroupMembersAsync(
            Expression<Func<GroupMember, bool>> predicate,
            Func<IQueryable<GroupMember>, IOrderedQueryable<GroupMember>>? orderBy,
            int skip, int take)
        {
            try
            {
                // Paging uses the skip and take arguments, and ordering uses orderBy when one is
                // given. The user's filial, department and post names come through navigation
                // properties.
                return await BuildQuery(predicate, orderBy, null, true, skip, take)
                    .Select(m => new QmGroupMember(
                        m.Id,
                        m.GroupId,
                        m.UserId,
                        m.User.Num,
                        m.User.Name,
                        m.User.Login,
                        m.User.Email,
                        m.User.Filial.Name,
                        m.User.Department.Name,
                        m.User.Post.Name,
                        m.Represent,
                        m.UserHasChanged,
                        m.DateOfChange))
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<string>> GetGroupTutorsAsync(Guid groupId)
        {
            try
            {
                // Only members with Represent set are included, and only their user names are
                // returned, in no set order.
                return await BuildQuery(m => m.GroupId == groupId && m.Represent)
                    .Select(m => m.User.Name)
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<Guid>> GetGroupMemberIdsAsync(Guid groupId)
        {
            try
            {
                // Returns the UserId of each member, not the membership row Ids.
                return await BuildQuery(m => m.GroupId == groupId)
                    .Select(m => m.UserId)
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmUserEmail>> GetGroupMembersAsync(Guid groupId)
        {
            try
            {
                // Unlike the paged overload, this returns every member of one group, sorted by
                // user name, with only the contact fields.
                return await BuildQuery(m => m.GroupId == groupId,
                                        order => order.OrderBy(x => x.User.Name))
                             .Select(m => new QmUserEmail(
                                     m.UserId,
                                     m.User.Name,
                                     m.User.Login,
                                     m.User.Email))
                             .ToListAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
