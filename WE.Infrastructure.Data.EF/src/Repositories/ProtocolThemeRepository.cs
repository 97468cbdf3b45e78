/*
 * Reads protocol themes from the EF Core context through the base repository's BuildQuery helper,
 * passing a filter and sometimes an ordering, then projecting or loading the rows asynchronously.
 * The class holds no fields of its own, because the context goes straight to the base constructor.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class ProtocolThemeRepository : ReferenceRepository<ProtocolTheme>, IProtocolThemeRepository
    {
        public ProtocolThemeRepository(WeContext dbContext) : base(dbContext) { }

        /// <summary>
        /// Picks the lowest-Num theme of the protocol whose testing has not started. For example,
        /// themes Num 1 (started), 2 and 3 (not started) give theme 2. Once every theme has a start
        /// date, the default value comes back.
        /// </summary>
        public async Task<QmProtocolThemeComponentType?> GetNextThemeContentTypeAsync(Guid protocolId)
        {
            return await BuildQuery(x => x.ProtocolId == protocolId && x.StartTestingDate == null, x => x.OrderBy(o => o.Num))
                .Select(x => new QmProtocolThemeComponentType(x.Id, x.ComponentType))
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Gives null both when no theme has this Id and when the theme has no option origin, so
        /// callers cannot tell the two cases apart.
        /// </summary>
        public async Task<Guid?> GetOptionOriginIdAsync(Guid Id)
        {
            try
            {
                return await BuildQuery(x => x.Id == Id)
                                .Select(x => x.OptionOriginId)
                                .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmProtocolThemeTable>> GetProtocolThemesAsync(
                                                                            Expression<Func<ProtocolTheme, bool>> predicate,
                                                                            Func<IQueryable<ProtocolTheme>, IOrderedQueryable<ProtocolTheme>> orderBy,
                                                                            int skip, int take)
        {
            try
            {
                // The grading fields come through the Protocol navigation. The question total is a
                // Count inside the projection, which EF Core turns into SQL instead of loading the
                // questions. Skip and take are passed on for paging.
                return await BuildQuery(predicate, orderBy, null, true, skip, take)
                            .Select(m => new QmProtocolThemeTable(m.Id,
                                                                  m.Num,
                                                                  m.Name,
                                                                  m.ComponentType,
                                                                  m.Protocol.EvaluationType,
                                                                  m.Protocol.AssessmentType,
                                                                  m.Mark,
                                                                  m.Protocol.Excellent,
                                                                  m.Protocol.Good,
                                                                  m.Protocol.Satisfactorily,
                                                                  m.Questions.Count()))
                            .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<ProtocolTheme>> GetThemesNotStartedAsync(Guid protocolId, Guid? themeId = null)
        {
            try
            {
                // Starting from an always-true predicate lets the optional theme condition be
                // added with And without building two separate expressions.
                Expression<Func<ProtocolTheme, bool>> expression = PredicateBuilder.True<ProtocolTheme>();
                expression = expression.And(x => x.ProtocolId == protocolId && !x.StartTestingDate.HasValue);
                // When a themeId is given, the result narrows to that theme and is empty if its
                // testing has already started.
                if (themeId.HasValue)
                    expression = expression.And(x => x.Id == themeId.Value);

                return await BuildQuery(expression).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<double?>> GetProtocolThemeMarksAsync(Guid protocolId)
        {
            try
            {
                // Themes without a mark stay in the list as null entries, so code that averages
                // the marks must handle them.
                return await BuildQuery(x => x.ProtocolId == protocolId)
                             .Select(x => x.Mark)
                             .ToListAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
