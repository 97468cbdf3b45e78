/*
 * Stores system log entries and answers paged, filtered searches over them for the inherited
 * LogRepository helpers. Callers pass a search term, a column index, a date range, a sort
 * direction and a sort column, and the repository turns these into LINQ expressions. CountAsync
 * and GetRecordsAsync share BuildWherePredicate, so a page of records and the total count are
 * filtered the same way. GetRecordsBySelectorAsync builds its own filter and returns the sorted
 * values of one column. The only state is the context handed to the base class.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Repositories.Logging;
using WE.Infrastructure.Data.EF.Contexts;
using Microsoft.EntityFrameworkCore;


namespace WE.Infrastructure.Data.EF.Repositories.Logging
{
    /// <summary>
    /// Adding, counting and query building come from LogRepository&lt;SystemLog&gt;, which receives
    /// the WeContext through the constructor.
    /// </summary>
    internal sealed class SystemLogRepository : LogRepository<SystemLog>,  ISystemLogRepository
    {
        public SystemLogRepository(WeContext dbContext) : base(dbContext)
        {
        }

        #region [Private methods]
        /// <summary>
        /// Starts from an always-true predicate and ANDs on at most one case-insensitive substring
        /// test, chosen by searchParam: 0 subsystem, 1 operation, 2 debug level, 3 message, 4
        /// description, 5 user. A null or empty term, or a searchParam outside 0 to 5, adds no text
        /// test. The date range is applied in every case.
        /// </summary>
        private Expression<Func<SystemLog, bool>> BuildWherePredicate(string? searchData, int searchParam, string? dtStart, string? dtEnd)
        {
            var search = PredicateBuilder.True<SystemLog>();

            if (!string.IsNullOrEmpty(searchData))
            {
                // Lowercasing matches the lowered column in Contains, so " Error " becomes "error"
                // and matches a message "Disk ERROR". A whitespace-only term trims to "", and the
                // test then keeps every row whose column is non-empty.
                searchData = searchData.ToLower().Trim();

                switch (searchParam)
                {
                    case 0: //by subsystem
                        // Rows whose chosen column is null or empty never match a text search.
                        search = search.And(m => !string.IsNullOrEmpty(m.SubSystem) && m.SubSystem.ToLower().Contains(searchData!));
                        break;

                    case 1: //by operation
                        search = search.And(m => !string.IsNullOrEmpty(m.Operation) && m.Operation.ToLower().Contains(searchData!));
                        break;

                    case 2: //by debugLevel
                        search = search.And(m => !string.IsNullOrEmpty(m.DebugLevel) && m.DebugLevel.ToLower().Contains(searchData!));
                        break;

                    case 3: //by message
                        search = search.And(m => !string.IsNullOrEmpty(m.Message) && m.Message.ToLower().Contains(searchData!));
                        break;

                    case 4: //by description
                        search = search.And(m => !string.IsNullOrEmpty(m.Description) && m.Description.ToLower().Contains(searchData!));
                        break;

                    case 5: //by userHasChanged           
                        search = search.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(searchData!));
                        break;
                }
            }

            // Applied after the text test so both conditions must hold.
            search = search.WhereDateBetween(x => x.DateOfChange, dtStart, dtEnd);

            return search;
        }

        /// <summary>
        /// Only an exact "asc" gives ascending order; any other sord, including null, gives
        /// descending. An unknown or null sidx falls back to DateOfChange, so the returned function
        /// is never null despite its nullable type.
        /// </summary>
        private Func<IQueryable<SystemLog>, IOrderedQueryable<SystemLog>>? BuildSortFunction(string sord, string sidx)
        {
            Func<IQueryable<SystemLog>, IOrderedQueryable<SystemLog>>? order = null;

            if (sord == "asc")
            {
                order = sidx switch
                {
                    "subSystem" => x => x.OrderBy(m => m.SubSystem)!,
                    "operation" => x => x.OrderBy(m => m.Operation)!,
                    "debugLevel" => x => x.OrderBy(m => m.DebugLevel)!,
                    "message" => x => x.OrderBy(m => m.Message)!,
                    "description" => x => x.OrderBy(m => m.Description)!,
                    "userHasChanged" => x => x.OrderBy(m => m.UserHasChanged)!,
                    _ => x => x.OrderBy(m => m.DateOfChange)!
                };
            }
            else
            {
                order = sidx switch
                {
                    "subSystem" => x => x.OrderByDescending(m => m.SubSystem)!,
                    "operation" => x => x.OrderByDescending(m => m.Operation)!,
                    "debugLevel" => x => x.OrderByDescending(m => m.DebugLevel)!,
                    "message" => x => x.OrderByDescending(m => m.Message)!,
                    "description" => x => x.OrderByDescending(m => m.Description)!,
                    "userHasChanged" => x => x.OrderByDescending(m => m.UserHasChanged)!,
                    _ => x => x.OrderByDescending(m => m.DateOfChange)!
                };
            }

            return order;
        }

        #endregion



        #region [Public methods]

        #region [Add]

        public async Task AddAsync(SubSystemType subSystem, OperationType operation, DebugLevel debugLevel, string message, Exception exception, string? userHasChanged = default)
        {
            // Each enum is stored as its Description() text, and the exception is formatted with
            // Format(true) before the entry goes to the base AddAsync.
            await AddAsync(new SystemLog(subSystem.Description(), operation.Description(), debugLevel.Description(), message, exception.Format(true), userHasChanged));
        }

        #endregion


        #region [Count]

        public async Task<int> CountAsync(string? searchData, int searchParam, string? dtStart, string? dtEnd)
        {
            Expression<Func<SystemLog, bool>>? wherePredicate = BuildWherePredicate(searchData, searchParam, dtStart, dtEnd);

            // Uses the same predicate as GetRecordsAsync, so the count equals the number of rows
            // the pages can reach.
            return await CountAsync(wherePredicate);
        }
        #endregion



        #region [Get records]

        public async Task<IReadOnlyList<SystemLog>> GetRecordsAsync(string? searchData, int searchParam, string? dtStart, string? dtEnd, string? sord, string? sidx, int skip, int take)
        {
            Expression<Func<SystemLog, bool>>? wherePredicate = BuildWherePredicate(searchData, searchParam, dtStart, dtEnd);

            // The null-forgiving operators lean on BuildSortFunction's fallbacks: a null sord
            // sorts descending and a null sidx sorts by DateOfChange.
            Func<IQueryable<SystemLog>, IOrderedQueryable<SystemLog>>? orderByPredicate = BuildSortFunction(sord!, sidx!);

            // The base BuildQuery combines the filter, the order and skip/take paging, and the
            // query runs at ToListAsync.
            IQueryable<SystemLog> query = BuildQuery(wherePredicate, orderByPredicate, null, true, skip, take);

            return await query.ToListAsync();
        }

        #endregion



        #region [Get records by selector]

        public async Task<IReadOnlyList<string>> GetRecordsBySelectorAsync(string? searchData, int searchParam, string? dtStart, string? dtEnd)
        {
            // This method checks IsNullOrWhiteSpace, unlike BuildWherePredicate, and defaults to
            // "". Contains("") is true for any non-empty value, so a blank search lists every
            // non-empty value of the column.
            string term = "";
            
            if (!string.IsNullOrWhiteSpace(searchData))
            {
                term = searchData.ToLower().Trim();
            }

            // Both stay null when searchParam is outside 0 to 5, and only the date filter is
            // added.
            Expression<Func<SystemLog, string>>? selectPredicate = null;
            Func<IQueryable<SystemLog>, IOrderedQueryable<SystemLog>>? orderByPredicate = null;


            Expression<Func<SystemLog, bool>> wherePredicate = PredicateBuilder.True<SystemLog>();

            if (searchParam == 0)   // by subSystem
            {
                selectPredicate = x => x.SubSystem!;
                orderByPredicate = x => x.OrderBy(m => m.SubSystem);
                // The selector, the ordering and the filter all use the same column, so the result
                // is that column's non-empty values in ascending order.
                wherePredicate = wherePredicate.And(m => !string.IsNullOrEmpty(m.SubSystem) && m.SubSystem.ToLower().Contains(term));
            }
            else if (searchParam == 1) // by operation 
            {
                selectPredicate = x => x.Operation!;
                orderByPredicate = x => x.OrderBy(m => m.Operation);
                wherePredicate = wherePredicate.And(m => !string.IsNullOrEmpty(m.Operation) && m.Operation.ToLower().Contains(term));
            }
            else if (searchParam == 2) // by debugLevel 
            {
                selectPredicate = x => x.DebugLevel!;
                orderByPredicate = x => x.OrderBy(m => m.DebugLevel);
                wherePredicate = wherePredicate.And(m => !string.IsNullOrEmpty(m.DebugLevel) && m.DebugLevel.ToLower().Contains(term));
            }
            else if (searchParam == 3) // by message 
            {
                selectPredicate = x => x.Message!;
                orderByPredicate = x => x.OrderBy(m => m.Message);
                wherePredicate = wherePredicate.And(m => !string.IsNullOrEmpty(m.Message) && m.Message.ToLower().Contains(term));
            }
            else if (searchParam == 4) // by description 
            {
                selectPredicate = x => x.Description!;
                orderByPredicate = x => x.OrderBy(m => m.Description);
                wherePredicate = wherePredicate.And(m => !string.IsNullOrEmpty(m.Description) && m.Description.ToLower().Contains(term));
            }
            else if (searchParam == 5) // by userHasChanged 
            {
                selectPredicate =  x => x.UserHasChanged!;
                orderByPredicate = x => x.OrderBy(m => m.UserHasChanged);
                wherePredicate = wherePredicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
            }


            // Uses the same date-range handling as BuildWherePredicate, so these values come from
            // the same period as the grid search.
            wherePredicate = wherePredicate.WhereDateBetween(x => x.DateOfChange, dtStart, dtEnd);

            // The filter, the ordering, the selector and the number 15 are passed to the base
            // GetUniqueElementsAsync.
            return await GetUniqueElementsAsync(wherePredicate, orderByPredicate, selectPredicate, 15);
        }

        #endregion
        #endregion
    }
}
