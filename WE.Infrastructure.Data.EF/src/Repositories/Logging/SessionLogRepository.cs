/*
 * Stores and queries records of employee login sessions. UpdateAsync and SessionLogoutAsync read
 * the newest session of a login, ordered by LoginDate, and either add a new row or move its
 * DateOfChange to the current UTC time. BuildWherePredicate and BuildSortFunction turn grid
 * parameters (search text, column code, date range, sort column and direction) into an EF
 * expression and ordering. CountAsync and GetRecordsAsync use them with the base class's
 * CountAsync and BuildQuery, so the count and the page come from the same filter.
 * GetRecordsBySelectorAsync builds its own filter and returns values of a single column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Interfaces.Repositories.Logging;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories.Logging
{
    /// <summary>
    /// Репозиторий по работе с сессиями входа в систему сотрудников
    /// </summary>
    internal sealed class SessionLogRepository : LogRepository<SessionLog>, ISessionLogRepository
    {
        public SessionLogRepository(WeContext dbContext) : base(dbContext)
        {
        }

        #region private        

        /// <summary>
        /// searchParam picks the text column: 0 is UserHasChanged, 1 is Login and 2 is Ip; any
        /// other value adds no text filter. The match is a case-insensitive substring: " Admin "
        /// becomes "admin" and matches "SysAdmin". The DateOfChange range from dtStart and dtEnd is
        /// added in every case.
        /// </summary>
        private System.Linq.Expressions.Expression<Func<SessionLog, bool>> BuildWherePredicate(string searchData, int searchParam, string dtStart, string dtEnd)
        {
            try
            {
                // Starting from a true predicate lets the And calls chain, and with no text it
                // keeps every row before the date filter.
                System.Linq.Expressions.Expression<Func<SessionLog, bool>> wherePredicate = PredicateBuilder.True<SessionLog>();

                if (!String.IsNullOrEmpty(searchData))
                {
                    // The parameter is reassigned before the lambdas capture it, so the query uses
                    // the lowered, trimmed text.
                    searchData = searchData.ToLower().Trim();
                    if (searchParam == 0)
                    {
                        wherePredicate = wherePredicate.And<SessionLog>(m => m.UserHasChanged.ToLower().Contains(searchData));
                    }
                    else if (searchParam == 1)
                    {
                        wherePredicate = wherePredicate.And<SessionLog>(m => m.Login.ToLower().Contains(searchData));
                    }
                    else if (searchParam == 2)
                    {
                        wherePredicate = wherePredicate.And<SessionLog>(m => m.Ip.ToLower().Contains(searchData));
                    }
                }

                wherePredicate = wherePredicate.WhereDateBetween(x => x.DateOfChange, dtStart, dtEnd);

                return wherePredicate;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Only the exact lowercase string "asc" gives ascending order; any other sord, including
        /// "ASC" or null, gives descending. An unknown or null sidx sorts by DateOfChange. For
        /// example, sord "ASC" with sidx "ip" sorts by Ip descending.
        /// </summary>
        private Func<IQueryable<SessionLog>, IOrderedQueryable<SessionLog>> BuildSortFunction(string sord, string sidx)
        {
            try
            {
                Func<IQueryable<SessionLog>, IOrderedQueryable<SessionLog>> sortFunction = null;

                if (sord == @"asc")
                {
                    switch (sidx)
                    {
                        case "login":
                            sortFunction = m => m.OrderBy(x => x.Login);
                            break;
                        case "loginDate":
                            sortFunction = m => m.OrderBy(x => x.LoginDate);
                            break;
                        case "ip":
                            sortFunction = m => m.OrderBy(x => x.Ip);
                            break;
                        case "userHasChanged":
                            sortFunction = m => m.OrderBy(x => x.UserHasChanged);
                            break;
                        default:
                            sortFunction = m => m.OrderBy(x => x.DateOfChange);
                            break;
                    }
                }
                else
                {
                    switch (sidx)
                    {
                        case "login":
                            sortFunction = m => m.OrderByDescending(x => x.Login);
                            break;
                        case "loginDate":
                            sortFunction = m => m.OrderByDescending(x => x.LoginDate);
                            break;
                        case "ip":
                            sortFunction = m => m.OrderByDescending(x => x.Ip);
                            break;
                        case "userHasChanged":
                            sortFunction = m => m.OrderByDescending(x => x.UserHasChanged);
                            break;
                        default:
                            sortFunction = m => m.OrderByDescending(x => x.DateOfChange);
                            break;
                    }
                }
                return sortFunction;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Returns the previous DateOfChange when the current session is extended, and null when a
        /// new session row is added. The newest session is found by an exact, case-sensitive Login
        /// match, unlike SessionLogoutAsync. fio is used only when a new row is created. Example:
        /// last activity 10:00 UTC from the same IP. A call at 10:15 updates the row to 10:15 and
        /// returns 10:00. A call at 10:25 is past the 20-minute window, so it adds a row and
        /// returns null.
        /// </summary>
        public async Task<DateTime?> UpdateAsync(string login, string fio, string ip)
        {
            try
            {
                DateTime? lastActiveData = null;
                //Получили сессию для заданного пользователя
                SessionLog? sessionLog = await BuildQuery(m => m.Login == login, orderBy: m => m.OrderByDescending(x => x.LoginDate)).FirstOrDefaultAsync();

                //Если сессии нет, или ip отличаются, или время активности больше заданного, то добавляем запись
                if (sessionLog == null || sessionLog.Ip != ip || DateTime.UtcNow.AddMinutes(-20) > sessionLog.DateOfChange)
                {
                    await AddAsync(new SessionLog(login, fio, ip));
                }
                else
                {
                    //Обновляем последнюю активность
                    lastActiveData = sessionLog.DateOfChange;
                    // UTC is required here because the 20-minute check compares DateOfChange with
                    // DateTime.UtcNow.
                    sessionLog.DateOfChange = DateTime.UtcNow;
                    await UpdateAsync(sessionLog);
                }

                return lastActiveData;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The input login is trimmed and both sides are lowercased, so " IVANOV " finds the
        /// sessions of "ivanov". When no session exists, nothing is written.
        /// </summary>
        public async Task SessionLogoutAsync(string login)
        {
            try
            {
               // Only the latest session of the login gets its last activity set to now;
               // earlier sessions keep their recorded DateOfChange.
               SessionLog? sessionLog = await BuildQuery(m => m.Login.ToLower() == login.Trim().ToLower(), orderBy: m => m.OrderByDescending(x => x.LoginDate)).FirstOrDefaultAsync();
               if (sessionLog != null)
               {
                   sessionLog.DateOfChange = DateTime.UtcNow;
                   await UpdateAsync(sessionLog);
               }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same predicate as GetRecordsAsync, so the total matches the rows the grid pages
        /// through.
        /// </summary>
        public async Task<int> CountAsync(string searchData, int searchParam, string dtStart, string dtEnd)
        {
            System.Linq.Expressions.Expression<Func<SessionLog, bool>> wherePredicate = BuildWherePredicate(searchData, searchParam, dtStart, dtEnd);
            return await CountAsync(wherePredicate);
        }

        public async Task<IReadOnlyList<SessionLog>> GetRecordsAsync(string searchData, int searchParam, string dtStart, string dtEnd, string sord, string sidx, int skip, int take)
        {
            System.Linq.Expressions.Expression<Func<SessionLog, bool>> wherePredicate = BuildWherePredicate(searchData, searchParam, dtStart, dtEnd);
            Func<IQueryable<SessionLog>, IOrderedQueryable<SessionLog>> sortFunction = BuildSortFunction(sord, sidx);

            // The rows are only read, so they are loaded without tracking. Skip and take apply
            // after the sort, which keeps pages stable for a given sort.
            return await BuildQuery(wherePredicate, sortFunction, asNoTracking: true, skip: skip, take: take).ToListAsync();
        }

        /// <summary>
        /// Returns values of the column chosen by searchParam (0 UserHasChanged, 1 Login, 2 Ip),
        /// sorted ascending and filtered by text and DateOfChange range. GetUniqueElementsAsync
        /// receives the filter, the ordering, the column selector and 15.
        /// </summary>
        public async Task<IReadOnlyList<string>> GetRecordsBySelectorAsync(string searchData, int searchParam, string dtStart, string dtEnd)
        {
            // A blank search leaves term empty, and Contains("") then matches every non-empty
            // value of the column.
            string term = "";
            if (!string.IsNullOrWhiteSpace(searchData))
            {
                term = searchData.ToLower().Trim();
            }

            // For a searchParam outside 0 to 2, the selector and ordering stay null and only the
            // date filter is added.
            System.Linq.Expressions.Expression<Func<SessionLog, string>>? columnSelector = null;
            Func<IQueryable<SessionLog>, IOrderedQueryable<SessionLog>>? orderFunc = null;
            System.Linq.Expressions.Expression<Func<SessionLog, bool>> wherePredicate = PredicateBuilder.True<SessionLog>();

            if (searchParam == 0)
            {
                columnSelector = x => x.UserHasChanged;
                orderFunc = x => x.OrderBy(m => m.UserHasChanged);
                // Rows with a null or empty value are excluded, so blank entries never reach the
                // result, and ToLower is not applied to null.
                wherePredicate = wherePredicate.And<SessionLog>(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
            }
            else if (searchParam == 1)
            {
                columnSelector = x => x.Login;
                orderFunc = x => x.OrderBy(m => m.Login);
                wherePredicate = wherePredicate.And<SessionLog>(m => !string.IsNullOrEmpty(m.Login) && m.Login.ToLower().Contains(term));
            }
            else if (searchParam == 2)
            {
                columnSelector = x => x.Ip;
                orderFunc = x => x.OrderBy(m => m.Ip);
                wherePredicate = wherePredicate.And<SessionLog>(m => !string.IsNullOrEmpty(m.Ip) && m.Ip.ToLower().Contains(term));
            }

            wherePredicate = wherePredicate.WhereDateBetween(x => x.DateOfChange, dtStart, dtEnd);

            return await GetUniqueElementsAsync(wherePredicate, orderFunc, columnSelector, 15);
        }
    }
}
