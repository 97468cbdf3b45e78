/*
 * Stores and queries integration interaction log rows through the context's SystemInteractionLogs
 * set, building on the LogRepository base. The write methods mark one row by Id with a result
 * text, optionally an external system, or a truncated error message. They use
 * Z.EntityFramework.Plus batch updates, which run as a database UPDATE without loading the entity.
 * The read methods share one path: BuildWherePredicate turns a search text, a field code from 0 to
 * 5 and a date range into a predicate, and BuildSortFunction turns a column name and a direction
 * into an ordering; the base query helpers then run both. GetRecordsBySelectorAsync builds its own
 * predicate and projection for a single field, using the same field codes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Repositories.Logging;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories.Logging
{
    /// <summary>
    /// Репозиторій логів інтеграції
    /// </summary>
    internal sealed class InteractionLogRepository : LogRepository<InteractionLog>, IInteractionLogRepository
    {
        /// <summary>
        /// Конструктор репозиторія
        /// </summary>
        /// <param name="dbContext">Контекст бази даних</param>
        public InteractionLogRepository(WeContext dbContext) : base(dbContext) { }
        /// <summary>
        /// Побудова запиту для фільтрації
        /// </summary>
        /// <param name="searchData">Дані для пошуку</param>
        /// <param name="searchParam">Параметр пошуку</param>
        /// <param name="dtStart">Дата початку</param>
        /// <param name="dtEnd">Дата закінчення</param>
        /// <returns>Предикат для фільтрації</returns>
        private Expression<Func<InteractionLog, bool>> BuildWherePredicate(string searchData, int searchParam, string dtStart, string dtEnd)
        {
            try
            {
                // Starts from PredicateBuilder.True so each filter below can be appended with And;
                // with no search text, only the WhereDateBetween step shapes the predicate.
                Expression<Func<InteractionLog, bool>> extWhere = PredicateBuilder.True<InteractionLog>();
                if (!string.IsNullOrEmpty(searchData))
                {
                    // Lowercasing and trimming the term, together with ToLower on the column,
                    // makes the text cases case-insensitive substring matches; for example "  CRM
                    // " becomes "crm" and matches an ExternalSystem of "Main-CRM".
                    searchData = searchData.ToLower().Trim();
                    // Field codes are 0 ExternalSystem, 1 InteractionResult, 2 InputParams, 3
                    // Description, 4 RequestCount and 5 UserHasChanged; any other value adds no
                    // text filter, so only the date range applies. GetRecordsBySelectorAsync uses
                    // the same codes and must stay aligned with this switch.
                    switch (searchParam)
                    {
                        case 0:
                            // The IsNullOrEmpty guard excludes rows whose field is null or empty
                            // before ToLower is called on it.
                            extWhere = extWhere.And(m => !string.IsNullOrEmpty(m.ExternalSystem) && m.ExternalSystem.ToLower().Contains(searchData));
                            break;
                        case 1:
                            extWhere = extWhere.And(m => !string.IsNullOrEmpty(m.InteractionResult) && m.InteractionResult.ToLower().Contains(searchData));
                            break;
                        case 2:
                            extWhere = extWhere.And(m => !string.IsNullOrEmpty(m.InputParams) && m.InputParams.ToLower().Contains(searchData));
                            break;
                        case 3:
                            extWhere = extWhere.And(m => !string.IsNullOrEmpty(m.Description) && m.Description.ToLower().Contains(searchData));
                            break;
                        case 4:
                            // RequestCount is compared as text for exact equality, not with
                            // Contains: searching "12" matches a count of 12 but not 120, and a
                            // non-numeric term matches nothing.
                            extWhere = extWhere.And(m => m.RequestCount.ToString() == searchData);
                            break;
                        case 5:
                            extWhere = extWhere.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(searchData));
                            break;
                    }
                }
                // The date range is applied after the field filter whether or not any search text
                // was given; dtStart and dtEnd are passed on as strings for WhereDateBetween to
                // interpret.
                extWhere = extWhere.WhereDateBetween(x => x.DateOfChange, dtStart, dtEnd);
                return extWhere;
            }
            catch { throw; }
        }
        /// <summary>
        /// Побудова функції для сортування
        /// </summary>
        /// <param name="sord">Напрямок сортування</param>
        /// <param name="sidx">Поле для сортування</param>
        /// <returns>Функція для сортування</returns>
        private Func<IQueryable<InteractionLog>, IOrderedQueryable<InteractionLog>> BuildSortFunction(string sord, string sidx)
        {
            try
            {
                Func<IQueryable<InteractionLog>, IOrderedQueryable<InteractionLog>> orderBy = null;
                // Only the exact lowercase string "asc" sorts ascending; "desc", "ASC", null or
                // anything else falls through to the descending branch.
                if (sord == "asc")
                {
                    switch (sidx)
                    {
                        case "externalSystem":
                            // Each case applies a single OrderBy on one column with no secondary
                            // key, so rows with equal values come back in whatever order the
                            // database returns them.
                            orderBy = m => m.OrderBy(m => m.ExternalSystem);
                            break;
                        case "interactionResult":
                            orderBy = m => m.OrderBy(m => m.InteractionResult);
                            break;
                        case "inputParams":
                            orderBy = m => m.OrderBy(m => m.InputParams);
                            break;
                        case "description":
                            orderBy = m => m.OrderBy(m => m.Description);
                            break;
                        case "requestCount":
                            orderBy = m => m.OrderBy(m => m.RequestCount);
                            break;
                        case "userHasChanged":
                            orderBy = m => m.OrderBy(m => m.UserHasChanged);
                            break;
                        // Any unrecognised or null sidx sorts by DateOfChange, so every path
                        // assigns a non-null ordering.
                        default: // "dateOfChange":
                            orderBy = m => m.OrderBy(m => m.DateOfChange);
                            break;
                    }
                }
                else {
                    switch (sidx)
                    {
                        case "externalSystem":
                            orderBy = m => m.OrderByDescending(m => m.ExternalSystem);
                            break;
                        case "interactionResult":
                            orderBy = m => m.OrderByDescending(m => m.InteractionResult);
                            break;
                        case "inputParams":
                            orderBy = m => m.OrderByDescending(m => m.InputParams);
                            break;
                        case "description":
                            orderBy = m => m.OrderByDescending(m => m.Description);
                            break;
                        case "requestCount":
                            orderBy = m => m.OrderByDescending(m => m.RequestCount);
                            break;
                        case "userHasChanged":
                            orderBy = m => m.OrderByDescending(m => m.UserHasChanged);
                            break;
                        default: // "dateOfChange":
                            orderBy = m => m.OrderByDescending(m => m.DateOfChange);
                            break;
                    }
                }
                return orderBy;
            }
            catch { throw; }
        }
        /// <summary>
        /// Оновлення статусу запису
        /// </summary>
        /// <param name="Id">Ід запису</param>
        /// <param name="InteractionResult">Результат виконання запиту</param>
        public async Task UpdateStateAsync(Guid Id, InteractionResultType InteractionResult)
        {
            try
            {
                // The update runs as one database UPDATE filtered by Id, and the stored text is
                // the enum's Description() value rather than its name. The affected-row count is
                // discarded, so an Id with no matching row completes without error.
                _ = await _dbContext.SystemInteractionLogs.Where(m => m.Id == Id)
                                        .UpdateAsync(x =>
                                            new InteractionLog()
                                            {
                                                InteractionResult = InteractionResult.Description()
                                            });
            }
            catch { throw; }
        }
        /// <summary>
        /// Оновлення статусу запису
        /// </summary>
        /// <param name="id">Ід запису</param>
        /// <param name="interactionResult">Результат виконання запиту</param>
        /// <param name="externalSystem">External</param>
        public async Task UpdateStateAsync(Guid id, InteractionResultType interactionResult, string externalSystem)
        {
            try
            {
                // Works like the two-argument overload, but ExternalSystem is also overwritten
                // with whatever is passed, including null.
                _ = await _dbContext.SystemInteractionLogs.Where(m => m.Id == id)
                                        .UpdateAsync(x =>
                                            new InteractionLog()
                                            {
                                                InteractionResult = interactionResult.Description(),
                                                ExternalSystem = externalSystem
                                            });
            }
            catch { throw; }
        }
        /// <summary>
        /// Внесення даних про помилку у запис логів
        /// </summary>
        /// <param name="Id">Ід запису</param>
        /// <param name="Error">Помилка</param>
        public async Task ExceptionStateAsync(Guid Id, Exception Error)
        {
            try
            {
                // Error.Format(true) produces the text stored in Description. It is cut to its
                // first 2048 characters, so a 3000-character message keeps characters 0 to 2047
                // and loses the rest.
                var _msg = Error.Format(true);
                if (_msg.Length > 2048)
                {
                    _msg = _msg.Substring(0,2048);
                }
                // Sets the Error result text and the message together in one UPDATE; as in
                // UpdateStateAsync, a missing Id changes nothing and raises nothing.
                _ = await _dbContext.SystemInteractionLogs.Where(m => m.Id == Id)
                                        .UpdateAsync(x =>
                                            new InteractionLog()
                                            {
                                                InteractionResult = InteractionResultType.Error.Description(),
                                                Description = _msg
                                            });
                return;
            }
            catch { throw; }
        }
        /// <summary>
        /// Рахування кількості записів
        /// </summary>
        /// <param name="searchData">Дані для фільтрації</param>
        /// <param name="searchParam">Параметр фільтрації</param>
        /// <param name="dtStart">Дата початку</param>
        /// <param name="dtEnd">Дата закінчення</param>
        /// <returns>Кількість записів</returns>
        public async Task<int> CountAsync(
           string searchData, int searchParam, string dtStart, string dtEnd)
        {
            // Uses the same predicate builder as GetRecordsAsync, so with identical filter
            // arguments the count covers the same rows that the paged reads draw from.
            Expression<Func<InteractionLog, bool>> extWhere = BuildWherePredicate(searchData, searchParam, dtStart, dtEnd);
            return await CountAsync(extWhere);
        }
        /// <summary>
        /// Отримання записів
        /// </summary>
        /// <param name="searchData">Дані для фільтрації</param>
        /// <param name="searchParam">Параметр фільтрації</param>
        /// <param name="dtStart">Дата початку</param>
        /// <param name="dtEnd">Дата закінчення</param>
        /// <param name="sord">Напрямок сортування</param>
        /// <param name="sidx">Поле для сортування</param>
        /// <param name="skip">Кількість записів для пропуску</param>
        /// <param name="take">Кількість записів</param>
        /// <returns>Колекція записів</returns>
        public async Task<IReadOnlyList<InteractionLog>> GetRecordsAsync(
            string searchData, int searchParam, string dtStart, string dtEnd, string sord, string sidx, int skip, int take)
        {
            Expression<Func<InteractionLog, bool>> extWhere = BuildWherePredicate(searchData, searchParam, dtStart, dtEnd);
            // The filter and the ordering are built separately and handed to the base BuildQuery
            // together with skip and take; ToListAsync then materialises the result.
            Func<IQueryable<InteractionLog>, IOrderedQueryable<InteractionLog>> orderBy = BuildSortFunction(sord, sidx);
            return await BuildQuery(extWhere, orderBy, null, true, skip, take).ToListAsync();
        }
        /// <summary>
        /// Пошук записів у колекціях системних логів
        /// </summary>
        /// <param name="searchData">Дані для фільтрації</param>
        /// <param name="searchParam">Параметр фільтрації</param>
        /// <param name="dtStart">Дата початку</param>
        /// <param name="dtEnd">Дата закінчення</param>
        /// <returns>Колекція рядків</returns>
        public async Task<IReadOnlyList<string>> GetRecordsBySelectorAsync(string searchData, int searchParam, string dtStart, string dtEnd)
        {
            // term stays empty for null or whitespace input; for the text fields, Contains with an
            // empty term keeps every row whose field is non-empty.
            String term = "";
            if (!String.IsNullOrWhiteSpace(searchData))
            {
                term = searchData.ToLower().Trim();
            }
            // selector and orderBy stay null when searchParam is outside 0 to 5, and extWhere then
            // carries only the date range.
            Expression<Func<InteractionLog, string>> selector = null;
            Func<IQueryable<InteractionLog>, IOrderedQueryable<InteractionLog>> orderBy = null;
            //Предикат для фільтрації
            Expression<Func<InteractionLog, bool>> extWhere = PredicateBuilder.True<InteractionLog>();
            // Unlike BuildWherePredicate, each branch here also picks the projected column and
            // sorts ascending by that same column, and it adds its filter even when term is empty.
            if (searchParam == 0)
            {
                selector = (x) => x.ExternalSystem;
                orderBy = (x) => x.OrderBy(m => m.ExternalSystem);
                extWhere = extWhere.And(m => !string.IsNullOrEmpty(m.ExternalSystem) && m.ExternalSystem.ToLower().Contains(term));
            }
            else if (searchParam == 1)
            {
                selector = (x) => x.InteractionResult;
                orderBy = (x) => x.OrderBy(m => m.InteractionResult);
                extWhere = extWhere.And(m => !string.IsNullOrEmpty(m.InteractionResult) && m.InteractionResult.ToLower().Contains(term));
            }
            else if (searchParam == 2)
            {
                selector = (x) => x.InputParams;
                orderBy = (x) => x.OrderBy(m => m.InputParams);
                extWhere = extWhere.And(m => !string.IsNullOrEmpty(m.InputParams) && m.InputParams.ToLower().Contains(term));
            }
            else if (searchParam == 3)
            {
                selector = (x) => x.Description;
                orderBy = (x) => x.OrderBy(m => m.Description);
                extWhere = extWhere.And(m => !string.IsNullOrEmpty(m.Description) && m.Description.ToLower().Contains(term));
            }
            else if (searchParam == 4)
            {
                // The projection is RequestCount as text while the sort uses the integer, so "9"
                // comes before "10" in the returned list.
                selector = (x) => x.RequestCount.ToString();
                orderBy = (x) => x.OrderBy(m => m.RequestCount);
                // The term is parsed as an integer: "15" filters to RequestCount 15, while an
                // empty or non-numeric term such as "abc" gets the always-false predicate and
                // yields no values.
                if (Int32.TryParse(term, out int integerValue))
                {
                    extWhere = extWhere.And(m => m.RequestCount == integerValue);
                }
                else 
                {
                    extWhere = extWhere.And(m => false);
                };
            }
            else if (searchParam == 5)
            {
                selector = (x) => x.UserHasChanged;
                orderBy = (x) => x.OrderBy(m => m.UserHasChanged);
                extWhere = extWhere.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
            }
            // The date range is applied last, as in BuildWherePredicate.
            extWhere = extWhere.WhereDateBetween(x => x.DateOfChange, dtStart, dtEnd);

            // Hands the predicate, the ascending ordering, the projection and the value 15 to the
            // base GetUniqueElementsAsync, which produces the returned strings.
            return await GetUniqueElementsAsync(extWhere, orderBy, selector, 15);
        }
    }
}
