/*
 * Pages, counts and suggests API settings for a searchable grid, and looks them up or checks them
 * by secret key. CountAsync and GetRecordsAsync share BuildWherePredicate, so a page and its total
 * count use the same text and date filters. GetRecordsBySelectorAsync builds its own filter to
 * return distinct values of one column. The queries themselves run through methods inherited from
 * NameRepository.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Interfaces.Repositories.SystemSettings;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Common.Extensions;
using System.Linq.Expressions;


namespace WE.Infrastructure.Data.EF.Repositories.Settings
{
    internal class ApiSettingRepository : NameRepository<ApiSetting>, IApiSettingRepository
    {
        public ApiSettingRepository(WeContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>
        /// Starts from an always-true predicate and ANDs on at most one text filter plus the
        /// date-range filter.
        /// </summary>
        private Expression<Func<ApiSetting, bool>> BuildWherePredicate(string searchData, int searchParam, string dtStart, string dtEnd)
        {
            try
            {
                var pred = PredicateBuilder.True<ApiSetting>();

                // A null or empty search text adds no text filter, so only the date range narrows
                // the results.
                if (!string.IsNullOrEmpty(searchData))
                {
                    // Lowercasing both the input and the column makes the match case-insensitive,
                    // and trimming drops padding typed around the term.
                    searchData = searchData.ToLower().Trim();

                    // The value 0 searches Name, 1 searches SecretKey and 2 searches
                    // UserHasChanged; any other value adds no text filter.
                    switch (searchParam)
                    {
                        case 0:
                            pred = pred.And(m => m.Name.ToLower().Contains(searchData));
                            break;
                        case 1:
                            pred = pred.And(m => m.SecretKey.ToLower().Contains(searchData));
                            break;
                        case 2:
                            // UserHasChanged can be empty, so it is tested before ToLower is
                            // called on it.
                            pred = pred.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(searchData));
                            break;
                    }
                }

                //Filter by datetime range
                pred = pred.WhereDateBetween(x => x.DateOfChange, dtStart, dtEnd);

                return pred;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Ascending order is used only when sord is exactly "asc"; any other value, including null
        /// or "ASC", sorts descending. An unrecognised sidx sorts by DateOfChange, so sord "desc"
        /// with sidx "name" sorts by Name descending, while sidx "x" sorts by DateOfChange
        /// descending.
        /// </summary>
        private Func<IQueryable<ApiSetting>, IOrderedQueryable<ApiSetting>> BuildSortFunction(string sord, string sidx)
        {
            try
            {
                //BUILD sort function
                Func<IQueryable<ApiSetting>, IOrderedQueryable<ApiSetting>> orderBy = null;

                if (sord == "asc")
                {
                    switch (sidx)
                    {
                        case "secretKey":
                            orderBy = m => m.OrderBy(m => m.SecretKey);
                            break;
                        case "name":
                            orderBy = m => m.OrderBy(m => m.Name);
                            break;
                        case "userHasChanged":
                            orderBy = m => m.OrderBy(m => m.UserHasChanged);
                            break;
                        default:
                            orderBy = m => m.OrderBy(m => m.DateOfChange);
                            break;
                    }
                }
                else
                {
                    switch (sidx)
                    {
                        case "secretKey":
                            orderBy = m => m.OrderByDescending(m => m.SecretKey);
                            break;
                        case "name":
                            orderBy = m => m.OrderByDescending(m => m.Name);
                            break;
                        case "userHasChanged":
                            orderBy = m => m.OrderByDescending(m => m.UserHasChanged);
                            break;
                        default:
                            orderBy = m => m.OrderByDescending(m => m.DateOfChange);
                            break;
                    }
                }

                return orderBy;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same predicate as GetRecordsAsync, so the total matches the rows that are
        /// paged.
        /// </summary>
        public async Task<int> CountAsync(string searchData, int searchParam, string dtStart, string dtEnd)
        {
            //BUILD WHERE PREDICATE.
            var pred = BuildWherePredicate(searchData, searchParam, dtStart, dtEnd);

            return await CountAsync(pred);
        }

        public async Task<IReadOnlyList<ApiSetting>> GetRecordsAsync(string searchData, int searchParam, string dtStart, string dtEnd, string sord, string sidx, int skip, int take)
        {
            //BUILD WHERE PREDICATE.
            var pred = BuildWherePredicate(searchData, searchParam, dtStart, dtEnd);

            //BUILD sort function
            var orderBy = BuildSortFunction(sord, sidx);

            // The skip and take values are passed on with the predicate and sort function to the
            // base query builder.
            return await BuildQuery(pred, orderBy, null, true, skip, take)
                                .ToListAsync();
        }

        /// <summary>
        /// Returns values from the one column chosen by searchParam, filtered by the term and date
        /// range, sorted ascending by that column.
        /// </summary>
        public async Task<IReadOnlyList<string>> GetRecordsBySelectorAsync(string searchData, int searchParam, string dtStart, string dtEnd)
        {

            string term = "";

            // Unlike BuildWherePredicate, whitespace-only input is also treated as no search text,
            // leaving the term empty.
            if (!string.IsNullOrWhiteSpace(searchData))
            {
                term = searchData.ToLower().Trim();
            }

            //BUILD selector
            Expression<Func<ApiSetting, string>> selector = null;

            //BUILD sort selector function
            Func<IQueryable<ApiSetting>, IOrderedQueryable<ApiSetting>> orderBySelector = null;

            //BUILD WHERE PREDICATE.
            var pred = PredicateBuilder.True<ApiSetting>();

            if (searchParam == 0)
            {
                selector = x => x.Name;
                orderBySelector = x => x.OrderBy(m => m.Name);
                pred = pred.And(m => m.Name.ToLower().Contains(term));

            }
            else if (searchParam == 1)
            {
                selector = x => x.SecretKey;
                orderBySelector = x => x.OrderBy(m => m.SecretKey);
                pred = pred.And(m => m.SecretKey.ToLower().Contains(term));
            }
            else if (searchParam == 2)
            {
                selector = x => x.UserHasChanged;
                orderBySelector = x => x.OrderBy(m => m.UserHasChanged);
                pred = pred.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
            }
            //Filter by datetime range
            pred = pred.WhereDateBetween(x => x.DateOfChange, dtStart, dtEnd);

            // The column selector, its sort and the predicate are passed together to the base
            // method.
            return await GetUniqueElementsAsync(pred, orderBySelector, selector, 15);
        }

        public async Task<ApiSetting> GetApiSettingBySecretKeyAsync(string secretKey)
        {
            try
            {
                // A null or empty key returns null without running a query.
                if (string.IsNullOrEmpty(secretKey)) return null;

                // The key is compared exactly, not lowercased as in the search filters.
                return await BuildQuery(m => m.SecretKey == secretKey)
                    .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> SecretKeyExistAsync(string secretKey)
        {
            try
            {
                // A null or empty key is reported as existing, so a caller that rejects existing
                // keys also rejects a blank one.
                if (string.IsNullOrEmpty(secretKey)) return true;

                // Only the Id is projected; FirstOrDefaultAsync yields Guid.Empty when no row has
                // the key, which means the key does not exist.
                if (await BuildQuery(m => m.SecretKey == secretKey)
                                .Select(m => m.Id)
                                .FirstOrDefaultAsync() == Guid.Empty) return false;
                return true;
            }
            catch
            {
                throw;
            }
        }
    }
}
