/*
 * Serves a notification subsystem: paged, filtered and sorted listings of alert templates and of
 * one user's alerts, autocomplete suggestions for those searches, marking, deleting and clearing
 * alerts, editing templates, managing a user's event subscriptions, and building notifications
 * when library content, tasks, courses, groups or profiles change. Most notification builders load
 * a template text through GetAlertTemplate, fill '#'-prefixed placeholders with names read from
 * repositories, store one UserAlert per recipient and pass the collected addresses to SendMail,
 * which reads the E_MAIL interaction settings and sends through MailService. All data access goes
 * through the one IRepositoryManager the class holds. The public methods other than SendMail catch
 * any exception, write an ERROR entry to SystemLogRepository and rethrow it. GetAlertTemplate,
 * AlertUsersAboutUpdateContent and SendMail only rethrow, so the public caller's log entry records
 * their failures.
 */
using System.Net.Mail;

namespace WE.Services
{
    using AutoMapper;
    using Common;
    using Common.Enums;
    using Common.Extensions;
    using Common.Security;
    using Common.Services;
    using Contracts;
    using Domain;
    using Domain.Core.Entities;
    using Domain.Core.Enums;
    using Domain.Core.QueryModels;
    using Domain.Interfaces.Repositories.Manager;
    using Mapper;
    using Services.Interfaces.Business;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    /// <summary>
    /// Internal and sealed, so other assemblies reach it only through IAlertService. Its only state
    /// is the repository manager, so no call depends on an earlier call to this instance having
    /// run.
    /// </summary>
    internal sealed class AlertService : IAlertService
    {
        private readonly IRepositoryManager _repositoryManager;

        public AlertService(IRepositoryManager repositoryManager)
        {
            // The null check fails at construction rather than at the first repository access,
            // where every method would otherwise throw inside its catch block and then fail again
            // while trying to write the log entry.
            _repositoryManager = repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));
        }

        public async Task<DataTableResponseDto<AlertTemplateDto>> GetAlertTemplatesAsync(SearchTableDto search)
        {
            try
            {
                // PredicateBuilder.True gives a starting predicate that accepts every row, so each
                // And below only narrows it. With an empty search_data only the date filter is
                // added, and every template in the date range is counted and paged.
                Expression<Func<AlertTemplate, bool>> expression = PredicateBuilder.True<AlertTemplate>();

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // This writes back into the caller's DTO, so the caller sees the lowered and
                    // trimmed text afterwards. The lambda in case 3 captures search itself and
                    // reads this normalized value, and because the stored column is lowered too,
                    // the match is case-insensitive.
                    search.search_data = search.search_data.ToLower().Trim();

                    // search_param picks the searched column: 0 category, 1 event, 2 roles, 3 the
                    // user who last changed the template. Any other value adds no text condition,
                    // even when search_data is filled.
                    switch (search.search_param)
                    {
                        // категория
                        case 0:
                            {
                                // Categories are stored as enum values, so the text is matched
                                // against enum descriptions first and the query then tests
                                // membership in the returned list. If no description matches the
                                // text, the list is empty, Contains is false for every row, and
                                // the response has total 0 and totalPages 0.
                                List<NotificationCategory> categores = Enums.GetEnumMembersByPartialDescription<NotificationCategory>(search.search_data);

                                expression = expression.And(m => categores.Contains(m.Category));

                                break;
                            }
                        // событие
                        case 1:
                            {
                                // Same approach as for categories: the text is turned into a list
                                // of NotificationEvent members through their descriptions, and the
                                // query keeps only templates whose Event is in that list.
                                List<NotificationEvent> alertEvents = Enums.GetEnumMembersByPartialDescription<NotificationEvent>(search.search_data);

                                expression = expression.And(m => alertEvents.Contains(m.Event));

                                break;
                            }
                        // роли
                        case 2:
                            {
                                // Roles is combined as flags here: the matched members are OR-ed
                                // onto a starting value of Roles.User to build one combined value
                                // for the query.
                                var roles = Enums.GetEnumMembersByPartialDescription<Roles>(search.search_data);

                                Roles rols = Roles.User;

                                foreach (var role in roles)
                                    rols |= role;

                                // If OR-ing left the combined value equal to Roles.User, only
                                // templates whose Roles is exactly Roles.User are kept. Otherwise
                                // a template is kept when its Roles shares a flag with the
                                // combination, that is when the bitwise AND differs from
                                // Roles.User.
                                if (rols == Roles.User)
                                {
                                    expression = expression.And(m => m.Roles == Roles.User);
                                }
                                else
                                {
                                    expression = expression.And(m => (rols & m.Roles) != Roles.User);
                                }

                                break;
                            }
                        // кто изменил
                        case 3:
                            {
                                // Rows with a null or empty UserHasChanged are excluded before
                                // ToLower is applied, and the search is a case-insensitive
                                // substring match against the stored editor name.
                                expression = expression.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                                break;
                            }
                    }
                }

                // The date range on DateOfChange is applied on every call, with or without a text
                // search, so both the count and the page below respect it.
                expression = expression.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // The ordering is passed as a function so the repository can apply it to its own
                // query before paging. Only the exact string "asc" sorts ascending. Null, "ASC" or
                // any other value falls to the descending branch.
                Func<IQueryable<AlertTemplate>, IOrderedQueryable<AlertTemplate>> orderBy = null;

                if (search.sord == "asc")
                {
                    // sidx is matched case-sensitively against the client's column keys. An
                    // unknown or null key sorts by DateOfChange, so a page always has a defined
                    // order for Skip and Take.
                    switch (search.sidx)
                    {
                        case "eventName":
                            {
                                orderBy = m => m.OrderBy(x => x.Event);

                                break;
                            }
                        case "categoryName":
                            {
                                orderBy = m => m.OrderBy(x => x.Category);

                                break;
                            }
                        case "userHasChanged":
                            {
                                orderBy = m => m.OrderBy(x => x.UserHasChanged);

                                break;
                            }
                        default:
                            {
                                orderBy = m => m.OrderBy(x => x.DateOfChange);

                                break;
                            }
                    }
                }
                else
                {
                    switch (search.sidx)
                    {
                        case "eventName":
                            {
                                orderBy = m => m.OrderByDescending(x => x.Event);

                                break;
                            }
                        case "categoryName":
                            {
                                orderBy = m => m.OrderByDescending(x => x.Category);

                                break;
                            }
                        case "userHasChanged":
                            {
                                orderBy = m => m.OrderByDescending(x => x.UserHasChanged);

                                break;
                            }
                        default:
                            {
                                orderBy = m => m.OrderByDescending(x => x.DateOfChange);

                                break;
                            }
                    }
                }

                // The count runs with the same expression as the page query but without paging, so
                // total covers the whole filtered set rather than the current page.
                int total = await _repositoryManager.AlertTemplateRepository
                                            .CountAsync(expression)
                                            .ConfigureAwait(false);

                // Pages are rounded up: 53 matching rows with rows = 10 give 5.3 and so 6 pages.
                // When total is 0, the division is skipped and totalPages is 0.
                int totalPages = total > 0 ? (int)Math.Ceiling(total / (double)search.rows) : 0;

                // page is 1-based: page 3 with rows = 10 skips (3 − 1) × 10 = 20 rows and takes
                // the next 10.
                var alertTemplates = await _repositoryManager
                                            .AlertTemplateRepository
                                            .GetAlertTemplatesAsync(expression, orderBy, (search.page - 1) * search.rows, search.rows)
                                            .ConfigureAwait(false);

                // The requested page number is echoed back unchanged, even when it lies past
                // totalPages, in which case the mapped list is whatever the repository returns for
                // that offset.
                return new DataTableResponseDto<AlertTemplateDto>(totalPages,
                                                                    search.page,
                                                                    total,
                                                                    ServiceMapper.Mapper.Map<IReadOnlyList<AlertTemplateDto>>(alertTemplates));
            }
            catch (Exception exc)
            {
                // The failure is recorded under the Reference subsystem as a read, and the bare
                // throw rethrows the original exception with its stack trace, so the caller still
                // receives the error.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Reference, OperationType.Read, DebugLevel.ERROR,
                                        "Получение списка шаблонов оповещений",
                                        exc).ConfigureAwait(false);
                throw;
            }
        }

        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetAlertTemplateAutocompleteRecordsAsync(SearchTableDto search)
        {
            try
            {
                // term stays empty when search_data is blank, so the helpers and the query below
                // get an empty string instead of null.
                var term = "";

                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                IReadOnlyList<string> fio = new List<string>();

                // The case numbers match those of GetAlertTemplatesAsync, so the same search_param
                // drives both the suggestions and the later search. Any other value returns the
                // empty list created above.
                switch (search.search_param)
                {
                    // категория
                    case 0:
                        {
                            // Cases 0 to 2 never touch the database: the suggestions are enum
                            // descriptions selected by the helper for the term, at most 15.
                            fio = Enums.GetDescriptions<NotificationCategory>(term, 15);
                            break;
                        }
                    // событие
                    case 1:
                        {
                            fio = Enums.GetDescriptions<NotificationEvent>(term, 15);
                            break;
                        }
                    // роли
                    case 2:
                        {
                            fio = Enums.GetDescriptions<Roles>(term, 15);
                            break;
                        }
                    // кто изменил
                    case 3:
                        {
                            // Only the editor case reads stored data: templates with a non-empty
                            // UserHasChanged that contains the term and fall inside the date
                            // range, ordered by that column, projected to it, and capped at 15
                            // values.
                            Expression<Func<AlertTemplate, bool>> pr = PredicateBuilder.True<AlertTemplate>();
                            pr = pr.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                            pr = pr.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                            fio = await _repositoryManager.AlertTemplateRepository
                                                .GetUniqueElementsAsync(pr,
                                                                        x => x.OrderBy(m => m.UserHasChanged),
                                                                        x => x.UserHasChanged, 15)
                                                .ConfigureAwait(false);
                            break;
                        }
                }

                return new EntityResponseDto<IReadOnlyList<string>>(fio);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Reference, OperationType.Read, DebugLevel.ERROR,
                                        "Получение записей автозавершения при поиске шаблонов оповещений",
                                        exc).ConfigureAwait(false);
                throw;
            }
        }

        public async Task<EntityResponseDto<AlertTemplateDto>> GetAlertTemplateAsync(Guid id)
        {
            try
            {
                // A missing record becomes an exception inside the try, so it is logged with the
                // requested id like any other failure before it reaches the caller.
                var alertTemplate = await _repositoryManager.AlertTemplateRepository.GetAsync(id);

                if (alertTemplate == null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<AlertTemplateDto>(ServiceMapper.Mapper.Map<AlertTemplateDto>(alertTemplate));
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Reference, OperationType.Read, DebugLevel.ERROR,
                                        $"Получение шаблона оповещения {id}",
                                        exc).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// The checks run in a fixed order: model present, template length, editing rights, record
        /// exists, then the write. A failure at any step throws before anything is saved.
        /// </summary>
        public async Task UpdateAlertTemplateAsync(AlertTemplateDto alertTemplate, string userName)
        {
            try
            {
                if (alertTemplate == null)
                    throw new Exception("Полученная модель пуста или не заданы обязательные поля");

                // A null or empty UserTemplate passes this check and can be saved.
                // GetAlertTemplate then falls back to DefaultTemplate for that event. Only
                // non-empty texts longer than 2048 characters are rejected.
                if (!string.IsNullOrEmpty(alertTemplate.UserTemplate) && alertTemplate.UserTemplate.Length > 2048)
                {
                    throw new Exception("Превышена максимальная длина шаблона");
                }

                //получения пользователя и проверка прав
                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName).ConfigureAwait(false);

                // A user who is not found and a user without the right both get the same message,
                // so the caller cannot tell which case happened.
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                var tempAlertTemplate = await _repositoryManager.AlertTemplateRepository.GetAsync(alertTemplate.Id);

                if (tempAlertTemplate == null)
                    throw new Exception("Запись не найдена");

                // The record is written only when the text really changed. Saving an unchanged
                // template makes no repository call. When it is written, Update receives the
                // editor's ProfileName, not the login passed in as userName.
                if (tempAlertTemplate.UserTemplate != alertTemplate.UserTemplate)
                {
                    tempAlertTemplate.Update(alertTemplate.UserTemplate, user.ProfileName);
                    await _repositoryManager.AlertTemplateRepository.UpdateAsync(tempAlertTemplate);
                }
            }
            catch (Exception exc)
            {
                // alertTemplate?.Id is used because this handler also runs when the model itself
                // was null, and the log entry is tied to userName.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Reference, OperationType.Update, DebugLevel.ERROR,
                                        $"Обновление шаблона оповещения {alertTemplate?.Id}",
                                        exc, userName).ConfigureAwait(false);
                throw;
            }
        }

        public async Task<int> GetUserUnreadAlertCountAsync(string curUserName)
        {
            try
            {
                // A blank name returns 0 without a query and without a log entry, so anonymous
                // callers get a zero badge instead of an error.
                if (string.IsNullOrWhiteSpace(curUserName))
                {
                    return 0;
                }

                // The login is lowered but not trimmed here, while GetUserUnreadAlertsAsync also
                // trims it before the same count query.
                return await _repositoryManager.UserAlertRepository.GetUnreadCountAsync(curUserName.ToLower());
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Read, DebugLevel.ERROR,
                                                "Получение количества непрочитанных оповещений пользователя",
                                                exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// A blank user name returns null rather than an empty response, so callers must check for
        /// null before reading the result.
        /// </summary>
        public async Task<EntityResponseDto<UserAlertsDto>> GetUserUnreadAlertsAsync(string curUserName, int сount = 25)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(curUserName))
                {
                    return null;
                }

                curUserName = curUserName.Trim().ToLower();

                // Two separate queries are made: the list is capped by the сount parameter (25 by
                // default), while the local count is the full number of unread alerts. A user with
                // 40 unread alerts therefore gets 25 items together with the figure 40.
                var alerts = await _repositoryManager.UserAlertRepository.GetUnreadAsync(curUserName, сount);
                var count = await _repositoryManager.UserAlertRepository.GetUnreadCountAsync(curUserName);

                return new EntityResponseDto<UserAlertsDto>(new UserAlertsDto(ServiceMapper.Mapper.Map<IReadOnlyList<UserAlertDto>>(alerts), count));
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Read, DebugLevel.ERROR,
                                                    "Получение непрочитанных оповещений пользователя",
                                                    exc, curUserName).ConfigureAwait(false);
                throw;
            }
        }

        public async Task ReadUserAlertsAsync(IEnumerable<Guid> alertIds, bool viewed, string curUserName)
        {
            try
            {
                // The ids and the viewed flag go to the repository unchanged. curUserName is used
                // only for the log entry if the update fails.
                await _repositoryManager.UserAlertRepository.ReadAsync(alertIds, viewed);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Update, DebugLevel.ERROR,
                                                "Прочтение оповещений пользователем",
                                                exc, curUserName);
                throw;
            }
        }

        public async Task<DataTableResponseDto<UserAlertTableDto>> GetUserAlertsAsync(SearchTableDto search, string curUserName)
        {
            try
            {
                // A blank user yields an empty table with zero pages and a null row list, without
                // any query.
                if (string.IsNullOrWhiteSpace(curUserName))
                {
                    return new DataTableResponseDto<UserAlertTableDto>(0, 0, 0, null);
                }

                // The chain is narrowed right away to alerts that have a UserId and whose user's
                // login equals curUserName ignoring case, so all later filters and the count work
                // inside one user's alerts.
                Expression<Func<UserAlert, bool>> expression = PredicateBuilder.True<UserAlert>();

                //Фильтруем по пользователю
                expression = expression.And(m => m.UserId.HasValue && m.User.Login.ToLower() == curUserName.ToLower());

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    search.search_data = search.search_data.ToLower().Trim();

                    // This numbering differs from the template search: 0 event, 1 message text, 2
                    // filial name, 3 editor. Other values add no text condition.
                    switch (search.search_param)
                    {
                        // событие
                        case 0:
                            {
                                List<NotificationEvent> alertEvents = Enums.GetEnumMembersByPartialDescription<NotificationEvent>(search.search_data);
                                expression = expression.And(m => alertEvents.Contains(m.Event));
                                break;
                            }
                        // содержимое
                        case 1:
                            {
                                expression = expression.And(m => !string.IsNullOrEmpty(m.Message) && m.Message.ToLower().Contains(search.search_data));
                                break;
                            }
                        // филиал
                        case 2:
                            {
                                // FilialId.HasValue is tested first so that alerts without a
                                // filial are excluded instead of reaching Filial.Name through an
                                // empty navigation.
                                expression = expression.And(m => m.FilialId.HasValue && m.Filial.Name.ToLower().Contains(search.search_data));
                                break;
                            }
                        // кто изменил
                        case 3:
                            {
                                expression = expression.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                                break;
                            }
                    }
                }

                // The filial id filter is independent of the text search and is joined with AND,
                // so a filial-name text search and a filial id can narrow the same query together.
                if (search.filialid.HasValue)
                {
                    //Фильтруем по филиалам
                    expression = expression.And(m => m.FilialId == search.filialid.Value);
                }

                expression = expression.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                Func<IQueryable<UserAlert>, IOrderedQueryable<UserAlert>> orderBy = null;

                if (search.sord == "asc")
                {
                    // Besides the template search keys, this table can also be sorted by the
                    // Viewed flag, by message text and by the related Filial.Name. Unknown keys
                    // fall back to DateOfChange.
                    switch (search.sidx)
                    {
                        case "viewed":
                            {
                                orderBy = m => m.OrderBy(x => x.Viewed);

                                break;
                            }
                        case "event":
                            {
                                orderBy = m => m.OrderBy(x => x.Event);

                                break;
                            }
                        case "message":
                            {
                                orderBy = m => m.OrderBy(x => x.Message);

                                break;
                            }
                        case "filialName":
                            {
                                orderBy = m => m.OrderBy(x => x.Filial.Name);

                                break;
                            }
                        case "userHasChanged":
                            {
                                orderBy = m => m.OrderBy(x => x.UserHasChanged);

                                break;
                            }
                        default:
                            {
                                orderBy = m => m.OrderBy(x => x.DateOfChange);

                                break;
                            }
                    }
                }
                else
                {
                    switch (search.sidx)
                    {
                        case "viewed":
                            {
                                orderBy = m => m.OrderByDescending(x => x.Viewed);

                                break;
                            }
                        case "event":
                            {
                                orderBy = m => m.OrderByDescending(x => x.Event);

                                break;
                            }
                        case "message":
                            {
                                orderBy = m => m.OrderByDescending(x => x.Message);

                                break;
                            }
                        case "filialName":
                            {
                                orderBy = m => m.OrderByDescending(x => x.Filial.Name);

                                break;
                            }
                        case "userHasChanged":
                            {
                                orderBy = m => m.OrderByDescending(x => x.UserHasChanged);

                                break;
                            }
                        default:
                            {
                                orderBy = m => m.OrderByDescending(x => x.DateOfChange);

                                break;
                            }
                    }
                }

                // Counting and paging follow the same steps as GetAlertTemplatesAsync: the full
                // filtered count comes first, then pages are rounded up, then a 1-based page is
                // fetched with (page − 1) × rows skipped.
                int total = await _repositoryManager.UserAlertRepository
                                            .CountAsync(expression)
                                            .ConfigureAwait(false);

                int totalPages = total > 0 ? (int)Math.Ceiling(total / (double)search.rows) : 0;

                var alerts = await _repositoryManager
                                            .UserAlertRepository
                                            .GetAlertsAsync(expression, orderBy, (search.page - 1) * search.rows, search.rows)
                                            .ConfigureAwait(false);

                return new DataTableResponseDto<UserAlertTableDto>(totalPages,
                                                                    search.page,
                                                                    total,
                                                                    ServiceMapper.Mapper.Map<IReadOnlyList<UserAlertTableDto>>(alerts));
            }
            catch (Exception exc)
            {
                // Here the user name is put into the log message text and is not passed as the
                // separate user argument that other methods use.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Read, DebugLevel.ERROR,
                                    "Получение списка оповещений пользователя " + curUserName,
                                    exc).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// search_param 0 returns event descriptions from the enum. Every other value queries the
        /// current user's stored alerts, with the projected column and ordering chosen by the
        /// switch below.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetUserAlertAutocompleteRecordsAsync(SearchTableDto search, string curUserName)
        {
            try
            {
                var term = "";

                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                IReadOnlyList<string> fio = new List<string>();

                // событие
                if (search.search_param == 0)
                {
                    fio = Enums.GetDescriptions<NotificationEvent>(term, 15);
                }
                else
                {
                    // The projection and ordering default to Message. Case 1 keeps these defaults
                    // and adds a text filter. A search_param outside 0 to 3 also keeps them but
                    // adds no text filter, so it suggests the user's messages without matching the
                    // term.
                    Expression<Func<UserAlert, string>> expr = x => x.Message;
                    Expression<Func<UserAlert, bool>> pr = PredicateBuilder.True<UserAlert>();
                    Func<IQueryable<UserAlert>, IOrderedQueryable<UserAlert>> ob = m => m.OrderBy(x => x.Message);

                    // Suggestions come only from the current user's alerts, using the same
                    // case-insensitive login match as GetUserAlertsAsync.
                    pr = pr.And(m => m.UserId.HasValue && m.User.Login.ToLower() == curUserName.ToLower());

                    switch (search.search_param)
                    {
                        // содержимое
                        case 1:
                            {
                                pr = pr.And(m => !string.IsNullOrEmpty(m.Message) && m.Message.ToLower().Contains(term));

                                break;
                            }
                        // филиал
                        case 2:
                            {
                                // For the filial case, the projected value, the sort key and the
                                // filter all switch to Filial.Name, so the suggestions are filial
                                // names and not message texts.
                                expr = x => x.Filial.Name;
                                ob = m => m.OrderBy(x => x.Filial.Name);

                                pr = pr.And(m => m.FilialId.HasValue && m.Filial.Name.ToLower().Contains(term));

                                break;
                            }
                        // кто изменил
                        case 3:
                            {
                                expr = x => x.UserHasChanged;
                                ob = m => m.OrderBy(x => x.UserHasChanged);

                                pr = pr.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));

                                break;
                            }
                    }

                    // The filial id and the date range are applied as in GetUserAlertsAsync, so
                    // suggestions stay consistent with the rows the table would show for the same
                    // search.
                    if (search.filialid.HasValue)
                    {
                        //Фильтруем по филиалам
                        pr = pr.And(m => m.FilialId == search.filialid.Value);
                    }

                    pr = pr.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                    // One query returns at most 15 values of the chosen column, ordered by that
                    // column.
                    fio = await _repositoryManager.UserAlertRepository
                                                .GetUniqueElementsAsync(pr, ob, expr, 15)
                                                .ConfigureAwait(false);
                }

                return new EntityResponseDto<IReadOnlyList<string>>(fio);
            }
            catch (Exception exc)
            {
                // This failure is logged under the Reference subsystem, while the other user-alert
                // reads in this class log under Subscribers.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Reference, OperationType.Read, DebugLevel.ERROR,
                                        "Получение записей автозавершения при поиске оповещений пользователя",
                                        exc).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Builds a feed of the user's recent alerts grouped by day. Its search_param numbering is
        /// shifted compared with GetUserAlertsAsync: 0 message, 1 filial name, 2 editor.
        /// </summary>
        public async Task<EntitysResponseDto<RssDto>> GetUserRssAsync(Guid? filialId, int search_param, string search_data, string curUserName)
        {
            try
            {
                // An empty name returns an empty feed instead of null, unlike
                // GetUserUnreadAlertsAsync.
                if (string.IsNullOrEmpty(curUserName))
                {
                    return new EntitysResponseDto<RssDto>(new List<RssDto>());
                }

                // The window reaches seven days back from the current UTC time, and the comparison
                // below is strict, so an alert stamped exactly at that moment is left out.
                DateTime last7Days = DateTime.UtcNow.AddDays(-7).ToUniversalTime();

                Expression<Func<UserAlert, bool>> predicate = PredicateBuilder.True<UserAlert>();

                predicate = predicate.And(m => m.UserId.HasValue && m.User.Login.ToLower() == curUserName.ToLower() && m.DateOfChange > last7Days);

                if (!string.IsNullOrEmpty(search_data))
                {
                    search_data = search_data.ToLower().Trim();

                    switch (search_param)
                    {
                        // содержимое
                        case 0:
                            {
                                predicate = predicate.And(m => !string.IsNullOrEmpty(m.Message) && m.Message.ToLower().Contains(search_data));
                                break;
                            }
                        // филиал
                        case 1:
                            {
                                predicate = predicate.And(m => m.FilialId.HasValue && m.Filial.Name.ToLower().Contains(search_data));
                                break;
                            }
                        // кто изменил
                        case 2:
                            {
                                predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search_data));
                                break;
                            }
                    }
                }

                if (filialId.HasValue)
                {
                    //Фильтруем по филиалам
                    predicate = predicate.And(m => m.FilialId == filialId.Value);
                }

                // At most 250 alerts are read, newest first, so a busy week is cut to its latest
                // 250 entries before grouping.
                var alerts = await _repositoryManager.UserAlertRepository
                                            .GetAlertsAsync(predicate,
                                                            m => m.OrderByDescending(x => x.DateOfChange),
                                                            0, 250);

                // Alerts are grouped in memory by the calendar date of DateOfChange. For example,
                // three alerts on one day and two on the day before give two RssDto entries.
                // Groups keep the order in which their keys first appear, so with the descending
                // fetch the newest day comes first.
                return new EntitysResponseDto<RssDto>(alerts.GroupBy(x => x.DateOfChange.Date)
                                                    .Select(group => new RssDto(group.Key, ServiceMapper.Mapper.Map<List<UserAlertTableDto>>(group)))
                                                    .ToList());
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Read, DebugLevel.ERROR,
                                    "Получение списка оповещений пользователя " + curUserName,
                                    exc).ConfigureAwait(false);
                throw;
            }
        }

        public async Task DeleteUserAlertsAsync(IEnumerable<Guid> ids, string userName)
        {
            try
            {
                // An empty id list is rejected with an ArgumentException, which the catch logs and
                // rethrows. A null list makes Count throw, and that is logged the same way.
                if (ids.Count() == 0)
                    throw new ArgumentException("Полученный список ключей пуст");

                await _repositoryManager.UserAlertRepository.DeleteAsync(ids);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Delete, DebugLevel.ERROR,
                                        "Удаление оповещений пользователя",
                                        exc, userName);
                throw;
            }
        }

        public async Task ClearUserAlertsAsync(int days)
        {
            try
            {
                // The number of days goes straight to the repository, which decides which alerts
                // count as old enough to remove.
                await _repositoryManager.UserAlertRepository.ClearAsync(days);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Reference, OperationType.Delete, DebugLevel.ERROR,
                                        "Очистка оповещений пользователя",
                                        exc).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Returns the text to fill for an event: the stored UserTemplate when it is non-empty,
        /// otherwise DefaultTemplate. A missing template row throws, and the catch only rethrows,
        /// so the public caller logs it.
        /// </summary>
        private async Task<string> GetAlertTemplate(NotificationEvent alertEvent)
        {
            try
            {
                var template = await _repositoryManager.AlertTemplateRepository.GetAsync(alertEvent);

                if (template == null)
                    throw new Exception("Шаблон не найден");

                if (!string.IsNullOrEmpty(template.UserTemplate))
                {
                    return template.UserTemplate;
                }
                else
                {
                    return template.DefaultTemplate;
                }
            }
            catch (Exception _)
            {
                throw;
            }
        }

        /// <summary>
        /// Shared delivery step for the content notifications: it finds the users subscribed to the
        /// event, limited by filial and roles, stores one alert for each of them and mails the same
        /// body to those who have an address. msgFilialId is only stored on the alerts and does not
        /// select recipients.
        /// </summary>
        private async Task AlertUsersAboutUpdateContent(NotificationEvent alertEvent, NotificationCategory alertCategory, Guid? alertUsersFilialId,
                                                        Roles alertUsersRoles,
                                                        string msgBody, Guid? msgFilialId, string profileName)
        {
            try
            {
                //формируем список адресатов
                var users = await _repositoryManager.UserRepository.GetUsersSubscribeOnEventAsync(alertEvent, alertUsersFilialId, alertUsersRoles);

                // With no subscribers the method returns before creating alerts or reading mail
                // settings.
                if (users.Count == 0)
                    return;

                //формируем список оповещений и адресов рассылки электронной почты
                var alerts = new List<UserAlert>();
                var emails = new List<string>();

                // Every subscriber gets an in-app alert, but only non-blank addresses are mailed.
                // For example, three subscribers, one without an email, give three alerts and a
                // mail to two addresses.
                foreach (var user in users)
                {
                    alerts.Add(new UserAlert(alertCategory, alertEvent, msgBody, user.Id, msgFilialId, profileName));

                    if (!string.IsNullOrWhiteSpace(user.Email))
                    {
                        emails.Add(user.Email);
                    }
                }

                // All alerts are saved in one batch before the mail is sent, so a mail failure
                // afterwards leaves the stored alerts in place.
                if (alerts.Count > 0)
                {
                    //отправляем оповещния
                    await _repositoryManager.UserAlertRepository.AddAsync(alerts);
                }

                //отправляем электронное письмо с номеровляением
                await SendMail(alertEvent.Description(), msgBody, emails);
            }
            catch (Exception _)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends one message to the given addresses using the E_MAIL interaction settings. When
        /// there are no addresses or the settings are incomplete it returns quietly, so a
        /// notification can be stored without any mail going out.
        /// </summary>
        public async Task SendMail(string title, string body, IEnumerable<string> emails, IEnumerable<Attachment> attachments = null)
        {
            try
            {
                // The empty check comes before the settings query, so calls without recipients
                // cost no database read.
                if (emails.Count() == 0)
                    return;

                var mailInteraction = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.E_MAIL);

                // Missing settings, an empty endpoint or sender, or a port of zero or below skip
                // the mail without an error. A null Port passes this check, because a lifted
                // comparison with null is false, and it then gets the default below.
                if (mailInteraction == null || string.IsNullOrWhiteSpace(mailInteraction.Endpoint) ||
                    mailInteraction.Port <= 0 ||
                    string.IsNullOrWhiteSpace(mailInteraction.FromUser))
                {
                    return;
                }

                // A null Port becomes 25 and a null EnableSsl becomes false. The stored password
                // goes through DES.Decrypt before it reaches MailService.
                var mailServer = new MailService(mailInteraction.Endpoint, mailInteraction.Port ?? 25,
                                mailInteraction.EnableSsl ?? false, mailInteraction.FromUser,
                                mailInteraction.UserName, DES.Decrypt(mailInteraction.Password));

                // All recipients and attachments go into one SendMail call, so each notification
                // produces a single message rather than one per address. attachments may be null,
                // as its default value is.
                mailServer.SendMail(emails, title, body, attachments);
            }
            catch (Exception _)
            {
                throw;
            }
        }

        /// <summary>
        /// Tells a user that their own profile changed. Without an email address nothing happens at
        /// all, not even the in-app alert. Otherwise one alert and one mail go to that user, and
        /// the changing user's ProfileName is recorded as the editor.
        /// </summary>
        public async Task AddNotifyUpdateProfile(NotificationEvent alertEvent, UserProfileDto userDetail, string curUserName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(userDetail.Email))
                {
                    return;
                }

                var body = await GetAlertTemplate(alertEvent);
                var software = await _repositoryManager.SystemSettingRepository.GetSoftwareNameAsync();
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                // A profile without a filial passes Guid.Empty to the name lookup rather than
                // skipping it.
                var filialName = await _repositoryManager.FilialRepository.GetNameAsync(userDetail.FilialId ?? Guid.Empty);
                //заменяем плейсхолдеры
                body = body.Replace("#fio", userDetail.ProfileName);
                // string.Replace treats a null replacement as empty, so a null software or filial
                // name removes its placeholder instead of throwing.
                body = body.Replace("#software", software);
                body = body.Replace("#filial", filialName);
                
                //отправляем оповещния
                await _repositoryManager.UserAlertRepository.AddAsync(new UserAlert(NotificationCategory.ProfileUpdate,
                                                                     alertEvent, body, userDetail.Id,
                                                                     userDetail.FilialId, curUser.ProfileName));

                //отправляем электронное письмо с номеровляением
                await SendMail(alertEvent.Description(), body, new List<string>() { userDetail.Email });
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении учётной записи пользователя",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Mails each deleted user about the deletion. No UserAlert is stored here, only mail, and
        /// users without an address are skipped. Grouping by FilialId means the filial name is
        /// looked up once per filial: five users across two filials cost two lookups and at most
        /// five mails.
        /// </summary>
        public async Task AddNotifyDeleteProfiles(IReadOnlyList<UserProfileDto> users, string curUserName)
        {
            try
            {
                if (users.Any() == false)
                {
                    return;
                }

                var alertEvent = NotificationEvent.ProfileDelete;
                var body = await GetAlertTemplate(alertEvent);
                var software = await _repositoryManager.SystemSettingRepository.GetSoftwareNameAsync();

                // A null FilialId key is passed to the lookup as Guid.Empty, as in
                // AddNotifyUpdateProfile.
                foreach (var grp in users.GroupBy(x => x.FilialId))
                {
                    //получаем наименование филиала
                    var filialName = await _repositoryManager.FilialRepository.GetNameAsync(grp.Key ?? Guid.Empty);

                    foreach (var user in grp)
                    {
                        if (string.IsNullOrWhiteSpace(user.Email))
                        {
                            continue;
                        }

                        //заменяем плейсхолдеры
                        var msgBody = body.Replace("#fio", user.ProfileName);
                        msgBody = msgBody.Replace("#software", software);
                        msgBody = msgBody.Replace("#filial", filialName);


                        // Each user gets a separate mail built from a fresh copy of the shared
                        // template, so one user's name never ends up in another user's message.
                        await SendMail(alertEvent.Description(), msgBody, new List<string>() { user.Email });
                    }
                }
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Delete, DebugLevel.ERROR,
                                        "Создание оповещения об удалении учётной записи пользователя",
                                        exc, curUserName);
                throw;
            }
        }
        
        /// <summary>
        /// Notifies about a changed library section. Public sections go to subscribed users with
        /// the Attestable role in every filial, and internal sections go to subscribed users with
        /// the Tutor role in the section's own filial.
        /// </summary>
        public async Task AddNotifyUpdateSection(NotificationEvent alertEvent, SectionDto section, string curUserName)
        {
            try
            {
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                // Without a FilialId the filial stays an empty string, so the #filial placeholder
                // is removed from the text.
                var filialName = "";

                if (section.FilialId.HasValue)
                {
                    filialName = await _repositoryManager.FilialRepository.GetNameAsync(section.FilialId.Value);
                }

                //заменяем плейсхолдеры
                body = body.Replace("#fio", curUser.ProfileName);
                // Section and item labels are built as "Num. Name", for example number 3 named
                // Safety gives "3. Safety".
                body = body.Replace("#section", $"{section.Num}. {section.Name}");
                body = body.Replace("#filial", filialName);
                
                var alertUsersRoles = Roles.Attestable;
                Guid? alertUsersFilialId = null;

                if (section.Internal)
                {
                    alertUsersFilialId = section.FilialId;
                    alertUsersRoles = Roles.Tutor;
                }

                // msgFilialId is the section's filial whether or not the section is internal, so
                // the stored alert carries the filial even when recipients were not limited by it.
                await AlertUsersAboutUpdateContent(alertEvent, NotificationCategory.SectionUpdate,
                                        alertUsersFilialId, alertUsersRoles,
                                        body, section.FilialId, curUser.ProfileName).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении раздела электронной библиотеки",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Notifies about a changed document. Names carried in the DTO are used first, and the
        /// repositories are asked only for what is missing.
        /// </summary>
        public async Task AddNotifyUpdateDocument(NotificationEvent alertEvent, DocumentDto document, string curUserName)
        {
            try
            {
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                var filialName = document.FilialName;
                var sectionName = document.SectionName;
                
                // The section name is fetched only when the DTO has a section id but no section
                // name.
                if (document.SectionId.HasValue && string.IsNullOrEmpty(document.SectionName))
                {
                    sectionName = await _repositoryManager.SectionRepository.GetNameAsync(document.SectionId.Value);
                }

                // Without its own filial, the document takes the filial name of its section. With
                // a filial id but no name, the name is looked up. In every other case the DTO's
                // FilialName is kept as it is.
                if (!document.FilialId.HasValue && document.SectionId.HasValue)
                {
                    //получаем филиал
                    filialName = await _repositoryManager.SectionRepository.GetFilialNameAsync(document.SectionId.Value);
                }
                else if (document.FilialId.HasValue && string.IsNullOrEmpty(document.FilialName))
                {
                    //получаем наименование филиала
                    filialName = await _repositoryManager.FilialRepository.GetNameAsync(document.FilialId.Value);
                }

                //заменяем плейсхолдеры
                body = body.Replace("#fio", curUser.ProfileName);
                body = body.Replace("#document", $"{document.Num}. {document.Name}");
                body = body.Replace("#section", sectionName);
                body = body.Replace("#filial", filialName);

                // Recipients follow the same rule as for sections: Attestable users in every
                // filial, or Tutor users in the document's filial when it is internal.
                var alertUsersRoles = Roles.Attestable;
                Guid? alertUsersFilialId = null;

                if (document.Internal)
                {
                    alertUsersFilialId = document.FilialId;
                    alertUsersRoles = Roles.Tutor;
                }

                await AlertUsersAboutUpdateContent(alertEvent, NotificationCategory.DocumentUpdate,
                                        alertUsersFilialId, alertUsersRoles,
                                        body, document.FilialId, curUser.ProfileName).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении документа электронной библиотеки",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Notifies about a changed document file. Document, section and filial names come from the
        /// parent document. When that document is not found they stay empty, so their placeholders
        /// are removed and the notice goes to Attestable users in every filial.
        /// </summary>
        public async Task AddNotifyUpdateDocumentFiles(NotificationEvent alertEvent, DocumentFileDto documentFile, string curUserName)
        {
            try
            {
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                var filialName = "";
                var sectionName = "";
                var documentName = "";
                var alertUsersRoles = Roles.Attestable;
                Guid? alertUsersFilialId = null;

                // The file DTO carries only DocumentId, so the parent document is loaded to get
                // names, the internal flag and the filial.
                var document = await _repositoryManager.DocumentRepository.GetDocumentAsync(documentFile.DocumentId);

                if (document != null)
                {
                    filialName = document.FilialName;
                    sectionName = document.SectionName;
                    documentName = $"{document.Num}. {document.Name}";

                    if (document.Internal)
                    {
                        alertUsersFilialId = document.FilialId;
                        alertUsersRoles = Roles.Tutor;
                    }
                }
                
                //заменяем плейсхолдеры
                body = body.Replace("#fio", curUser.ProfileName);
                body = body.Replace("#file", $"{documentFile.Num}. {documentFile.Name}");
                body = body.Replace("#document", documentName);
                body = body.Replace("#section", sectionName);
                body = body.Replace("#filial", filialName);

                // Unlike the other builders, the stored alert's filial is the recipient filter
                // value, so it is set only when the parent document is internal and is null
                // otherwise.
                await AlertUsersAboutUpdateContent(alertEvent, NotificationCategory.DocumentUpdate,
                                      alertUsersFilialId, alertUsersRoles,
                                      body, alertUsersFilialId, curUser.ProfileName).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении файла документа электронной библиотеки",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Notifies Tutor subscribers about changed questions. Questions are grouped by DocumentId
        /// so each document is loaded once, and every question gets its own alert batch and mail.
        /// Five questions over two documents mean two document reads and five deliveries.
        /// </summary>
        public async Task AddNotifyUpdateQuestion(NotificationEvent alertEvent, List<QuestionDto> questions, string curUserName)
        {
            try
            {
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);

                foreach (var grp in questions.GroupBy(x => x.DocumentId))
                {
                    // A question without a DocumentId throws for its whole group. Deliveries
                    // already made for earlier groups are not undone.
                    if (!grp.Key.HasValue)
                    {
                        throw new Exception("Запись не найдена");
                    }

                    var document = await _repositoryManager.DocumentRepository.GetDocumentAsync(grp.Key.Value);

                    if (document == null)
                    {
                        throw new Exception("Запись не найдена");
                    }

                    // The filial filter depends only on the document, yet it is recomputed per
                    // question. Each question still goes to all Tutor subscribers, limited to the
                    // document's filial when the document is internal.
                    foreach (var question in grp)
                    {
                        Guid? alertUsersFilialId = null;

                        if (document.Internal)
                        {
                            alertUsersFilialId = document.FilialId;
                        }

                        // The placeholders are filled on a new copy of the template for each
                        // question, so one question's label never carries over to the next
                        // delivery.
                        await AlertUsersAboutUpdateContent(alertEvent, NotificationCategory.QuestionUpdate,
                                              alertUsersFilialId, Roles.Tutor,
                                              body.Replace("#fio", curUser.ProfileName)
                                                            .Replace("#testitem", $"{question.Num}. {question.Name}")
                                                            .Replace("#document", $"{document.Num}. {document.Name}")
                                                            .Replace("#section", document.SectionName)
                                                            .Replace("#filial", document.FilialName),
                                              document.FilialId, curUser.ProfileName).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении документа электронной библиотеки",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Asks curators of the document's responsible departments to check its questions, storing
        /// alerts for them and attaching the report bytes to the mail as a CSV file. This template
        /// fills no #fio placeholder. The current user appears only as the recorded editor.
        /// </summary>
        public async Task AddNotifyQuestionsUpdating(Guid documentId, byte[] report, string curUserName)
        {
            try
            {
                var alertEvent = NotificationEvent.QuestionVerification;
                var category = NotificationCategory.QuestionUpdate;
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);

                var document = await _repositoryManager.DocumentRepository.GetDocumentAsync(documentId);

                if (document == null)
                {
                    throw new Exception("Запись не найдена");
                }

                body = body.Replace("#document", $"{document.Num}. {document.Name}")
                            .Replace("#section", document.SectionName)
                            .Replace("#filial", document.FilialName);

                // A document with no responsible departments throws before any alert is stored or
                // any mail is sent.
                if (document.Departments.Count == 0)
                {
                    throw new Exception("Документу не назначены ответственные за актуальность структурные подразделения");
                }

                // Recipients are found by department ids through GetCuratorSubscribeOnEventsAsync,
                // not by filial and role as in AlertUsersAboutUpdateContent.
                var users = await _repositoryManager.UserRepository
                                                    .GetCuratorSubscribeOnEventsAsync(document.Departments.Select(x => x.Id).ToList());

                if (users.Count == 0)
                    return;

                //формируем список оповещений и адресов рассылки электронной почты
                var alerts = new List<UserAlert>();
                var emails = new List<string>();

                foreach (var user in users)
                {
                    alerts.Add(new UserAlert(category, alertEvent, body, user.Id, document.FilialId, curUser.ProfileName));

                    if (!string.IsNullOrWhiteSpace(user.Email))
                    {
                        emails.Add(user.Email);
                    }
                }

                if (alerts.Count > 0)
                {
                    //отправляем оповещния
                    await _repositoryManager.UserAlertRepository.AddAsync(alerts);
                }

                var attachments = new List<Attachment>();

                // A null or empty report sends the mail without an attachment. The stream is
                // rewound to position 0 so the attachment is read from its first byte.
                if (report != null && report.Length > 0)
                {
                    MemoryStream ms = new MemoryStream(report);

                    if (ms != null)
                    {
                        ms.Position = 0;

                        string attname = document.Name;

                        // The attachment name is the document name cut to 64 characters: a
                        // 70-character name keeps its first 64 characters and then gets ".csv".
                        if (attname.Length > 64)
                        {
                            attname = attname.Substring(0, 64);
                        }

                        attachments.Add(new Attachment(ms, attname + ".csv"));
                    }
                }

                //отправляем электронное письмо с номеровляением
                await SendMail(alertEvent.Description(), body, emails, attachments);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения о необходимости проверки тестовых заданий документа",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Notifies Tutor subscribers about a changed sequence task, limited to the task's filial
        /// when the task is internal. The filial name is looked up only when the DTO has an id but
        /// no name.
        /// </summary>
        public async Task AddNotifyUpdateSequenceTask(NotificationEvent alertEvent, SequenceTaskDto task, string curUserName)
        {
            try
            {
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                var filialName = task.FilialName;

                if (task.FilialId.HasValue && string.IsNullOrEmpty(filialName))
                {
                    //получаем наименование филиала
                    filialName = await _repositoryManager.FilialRepository.GetNameAsync(task.FilialId.Value);
                }

                //заменяем плейсхолдеры
                body = body.Replace("#fio", curUser.ProfileName);
                body = body.Replace("#sequencetask", $"{task.Num}. {task.Name}");
                body = body.Replace("#filial", filialName);

                Guid? alertUsersFilialId = null;

                if (task.Internal)
                {
                    alertUsersFilialId = task.FilialId;
                }

                // The stored alert carries the task's filial whether or not recipients were
                // limited to it.
                await AlertUsersAboutUpdateContent(alertEvent, NotificationCategory.SequenceTaskUpdate,
                                        alertUsersFilialId, Roles.Tutor,
                                        body, task.FilialId, curUser.ProfileName).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении задания типа «Последовательность»",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Same flow as AddNotifyUpdateSequenceTask for programmable tasks, with the
        /// #calculationtask placeholder and the CalculationTaskUpdate category.
        /// </summary>
        public async Task AddNotifyUpdateProgrammableTask(NotificationEvent alertEvent, ProgrammableTaskDto task, string curUserName)
        {
            try
            {
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                var filialName = task.FilialName;

                if (task.FilialId.HasValue && string.IsNullOrEmpty(filialName))
                {
                    //получаем наименование филиала
                    filialName = await _repositoryManager.FilialRepository.GetNameAsync(task.FilialId.Value);
                }

                //заменяем плейсхолдеры
                body = body.Replace("#fio", curUser.ProfileName);
                body = body.Replace("#calculationtask", $"{task.Num}. {task.Name}");
                body = body.Replace("#filial", filialName);

                Guid? alertUsersFilialId = null;

                if (task.Internal)
                {
                    alertUsersFilialId = task.FilialId;
                }

                await AlertUsersAboutUpdateContent(alertEvent, NotificationCategory.CalculationTaskUpdate,
                                        alertUsersFilialId, Roles.Tutor,
                                        body, task.FilialId, curUser.ProfileName).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении задания типа «Расчёт»",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Same flow for trainings: Tutor subscribers, filial-limited when internal, the #training
        /// placeholder and the TrainingTaskUpdate category.
        /// </summary>
        public async Task AddNotifyUpdateTraining(NotificationEvent alertEvent, TrainingDto task, string curUserName)
        {
            try
            {
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                var filialName = task.FilialName;

                if (task.FilialId.HasValue && string.IsNullOrEmpty(filialName))
                {
                    //получаем наименование филиала
                    filialName = await _repositoryManager.FilialRepository.GetNameAsync(task.FilialId.Value);
                }

                //заменяем плейсхолдеры
                body = body.Replace("#fio", curUser.ProfileName);
                body = body.Replace("#training", $"{task.Num}. {task.Name}");
                body = body.Replace("#filial", filialName);

                Guid? alertUsersFilialId = null;

                if (task.Internal)
                {
                    alertUsersFilialId = task.FilialId;
                }

                await AlertUsersAboutUpdateContent(alertEvent, NotificationCategory.TrainingTaskUpdate,
                                        alertUsersFilialId, Roles.Tutor,
                                        body, task.FilialId, curUser.ProfileName).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении тренировки",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Notifies Tutor subscribers about a changed module. The filial name is always looked up
        /// when an id is set, since the DTO here provides no name.
        /// </summary>
        public async Task AddNotifyUpdateModule(NotificationEvent alertEvent, ModuleDto module, string curUserName)
        {
            try
            {
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                var filialName = "";

                if (module.FilialId.HasValue)
                {
                    filialName = await _repositoryManager.FilialRepository.GetNameAsync(module.FilialId.Value);
                }

                //заменяем плейсхолдеры
                body = body.Replace("#fio", curUser.ProfileName);
                body = body.Replace("#module", $"{module.Num}. {module.Name}");
                body = body.Replace("#filial", filialName);

                Guid? alertUsersFilialId = null;

                if (module.Internal)
                {
                    alertUsersFilialId = module.FilialId;
                }

                await AlertUsersAboutUpdateContent(alertEvent, NotificationCategory.TrainingModuleUpdate,
                                        alertUsersFilialId, Roles.Tutor,
                                        body, module.FilialId, curUser.ProfileName).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении учебного модуля ",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Notifies about a changed course. Recipients are Tutor users in both branches. The
        /// internal flag only adds the course's filial as a filter.
        /// </summary>
        public async Task AddNotifyUpdateProgram(NotificationEvent alertEvent, CourseDto program, string curUserName)
        {
            try
            {
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                var filialName = "";

                if (program.FilialId.HasValue)
                {
                    filialName = await _repositoryManager.FilialRepository.GetNameAsync(program.FilialId.Value);
                }

                //заменяем плейсхолдеры
                body = body.Replace("#fio", curUser.ProfileName);
                body = body.Replace("#course", $"{program.Num}. {program.Name}");
                body = body.Replace("#filial", filialName);

                var alertUsersRoles = Roles.Tutor;
                Guid? alertUsersFilialId = null;

                if (program.Internal)
                {
                    alertUsersFilialId = program.FilialId;
                    alertUsersRoles = Roles.Tutor;
                }

                await AlertUsersAboutUpdateContent(alertEvent, NotificationCategory.TrainingCourseUpdate,
                                        alertUsersFilialId, alertUsersRoles,
                                        body, program.FilialId, curUser.ProfileName).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении учебного курса",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// For each course and its report bytes, stores alerts for the curators of the course's
        /// department and mails them the body with the report attached as a zip file. Courses whose
        /// department has no curators are skipped without stopping the others.
        /// </summary>
        public async Task AddNotifyProgramTestItemsUpdating(List<KeyValuePair<CourseDto, byte[]>> programs, string curUserName)
        {
            try
            {
                var alertEvent = NotificationEvent.CourseQuestionVerification;
                var body1 = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);

                foreach (var prog in programs)
                {
                    // prog.Key.DepartmentId must have a value: reading Value on an empty nullable
                    // throws, and that ends the loop for the remaining courses.
                    var users = await _repositoryManager.UserRepository
                                                        .GetCuratorSubscribeOnEventsAsync(new List<Guid>() { prog.Key.DepartmentId.Value });

                    if (users.Count == 0)
                        continue;

                    // Here the course label has no space after the dot, for example "7.Basics",
                    // unlike the "Num. Name" form used elsewhere.
                    var body = body1.Replace("#course", $"{prog.Key.Num}.{prog.Key.Name}")
                                    .Replace("#filial", prog.Key.FilialName);

                    //формируем список оповещений и адресов рассылки электронной почты
                    var alerts = new List<UserAlert>();
                    var emails = new List<string>();

                    foreach (var user in users)
                    {
                        alerts.Add(new UserAlert(NotificationCategory.TrainingCourseUpdate, alertEvent, body, user.Id, prog.Key.FilialId, curUser.ProfileName));

                        if (!string.IsNullOrWhiteSpace(user.Email))
                        {
                            emails.Add(user.Email);
                        }
                    }

                    if (alerts.Count > 0)
                    {
                        //отправляем оповещния
                        await _repositoryManager.UserAlertRepository.AddAsync(alerts);
                    }

                    var attachments = new List<Attachment>();

                    if (prog.Value != null && prog.Value.Length > 0)
                    {
                        MemoryStream ms = new MemoryStream(prog.Value);

                        if (ms != null)
                        {
                            ms.Position = 0;

                            string attname = prog.Key.Name;

                            if (attname.Length > 64)
                            {
                                attname = attname.Substring(0, 64);
                            }

                            // The file name is the course name cut to 64 characters, followed by
                            // the description of ExtensionType.zip.
                            attachments.Add(new Attachment(ms, attname + ExtensionType.zip.Description()));
                        }
                    }

                    //отправляем электронное письмо с номеровляением
                    await SendMail(alertEvent.Description(), body, emails, attachments);
                }
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения о необходимости проверки тестовых заданий учебных курсов",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Notifies about a changed testing regulation. Recipients are Tutor subscribers with no
        /// filial filter, so every filial receives it, while the stored alert records the
        /// regulation's filial under the TrainingCourseUpdate category.
        /// </summary>
        public async Task AddNotifyUpdateTestingRegulation(NotificationEvent alertEvent, TestingRegulationDto regulation, string curUserName)
        {
            try
            {
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                var filialName = "";

                if (regulation.FilialId != null)
                {
                    filialName = await _repositoryManager.FilialRepository.GetNameAsync(regulation.FilialId.Value);
                }

                //заменяем плейсхолдеры
                body = body.Replace("#fio", curUser.ProfileName);
                body = body.Replace("#controlregulation", $"{regulation.Num}. {regulation.Name}");
                body = body.Replace("#filial", filialName);
                
                await AlertUsersAboutUpdateContent(alertEvent, NotificationCategory.TrainingCourseUpdate,
                                        null, Roles.Tutor,
                                        body, regulation.FilialId, curUser.ProfileName).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении регламента контроля",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Notifies group members after membership changes. Members are grouped by GroupId, and
        /// each group gets its own text filled with the group label, tutors and study period, its
        /// own alert batch and its own mail.
        /// </summary>
        public async Task AddNotifyUpdateUserInGroup(NotificationEvent alertEvent, IReadOnlyList<GroupMemberDto> groupMembers, string curUserName)
        {
            try
            {
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                var software = await _repositoryManager.SystemSettingRepository.GetSoftwareNameAsync();

                foreach (var grp in groupMembers.GroupBy(x => x.GroupId))
                {
                    var group = await _repositoryManager.GroupRepository.GetGroupAsync(grp.Key);

                    // A group id that cannot be loaded throws. Groups already processed keep their
                    // stored alerts and sent mails.
                    if (group == null)
                    {
                        throw new Exception("Запись не найдена");
                    }

                    var represents = await _repositoryManager.GroupMemberRepository.GetGroupTutorsAsync(grp.Key);
                    var studyPeriod = await _repositoryManager.GroupCourseRepository.GetGroupStudyPeriodAsync(grp.Key);

                    // Tutor names are joined with ';', and dates are shown as local short dates. A
                    // missing start or end date yields null, and Replace then removes that
                    // placeholder.
                    var msgBody = body.Replace("#fio", curUser.ProfileName)
                                    .Replace("#program", $"{group.Num}. {group.Name}")
                                    .Replace("#filial", group.FilialName)
                                    .Replace("#software", software)
                                    .Replace("#represents", string.Join(';', represents))
                                    .Replace("#startdate", studyPeriod.StartDate?.ToLocalTime().ToShortDateString())
                                    .Replace("#enddate", studyPeriod.EndDate?.ToLocalTime().ToShortDateString());

                    //оповещение
                    var members_id = grp.Select(x => x.UserId).ToList();
                        
                    if (members_id.Count == 0)
                        return;

                    // Profiles are loaded for the member ids to get each user's Id and Email,
                    // since the group member DTOs carry only UserId.
                    var users = await _repositoryManager.UserRepository.GetUsersProfileBaseAsync(members_id);

                    if (users.Count == 0)
                        return;

                    //формируем список оповещений
                    var alerts = new List<UserAlert>();
                    var emails = new List<string>();

                    foreach (var user in users)
                    {
                        alerts.Add(new UserAlert(NotificationCategory.TrainingProgramUpdate, alertEvent, msgBody, user.Id, group.FilialId, curUser.ProfileName));

                        if (!string.IsNullOrEmpty(user.Email))
                        {
                            emails.Add(user.Email);
                        }
                    }

                    if (alerts.Count > 0)
                    {
                        //отправляем оповещния
                        await _repositoryManager.UserAlertRepository.AddAsync(alerts);
                    }

                    //отправляем электронное письмо с номеровляением
                    await SendMail(alertEvent.Description(), msgBody, emails);
                }
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения об обновлении участников программы аттестации",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Tells members of each given group that training starts. The same filling is used as in
        /// AddNotifyUpdateUserInGroup, but members come from GroupMemberRepository and #fio is not
        /// filled. A group with no members is skipped and the loop goes on.
        /// </summary>
        public async Task AddNotifyUserInGroupAboutTrainingStart(IReadOnlyList<GroupDto> groups, string curUserName)
        {
            try
            {
                var alertEvent = NotificationEvent.ClassStartNotifications;
                var body = await GetAlertTemplate(alertEvent);
                //получаем информацию о текущем пользователе
                var curUser = await _repositoryManager.UserRepository.GetUserProfileBaseAsync(curUserName);
                var software = await _repositoryManager.SystemSettingRepository.GetSoftwareNameAsync();

                foreach (var group in groups)
                {
                    var represents = await _repositoryManager.GroupMemberRepository.GetGroupTutorsAsync(group.Id);
                    var studyPeriod = await _repositoryManager.GroupCourseRepository.GetGroupStudyPeriodAsync(group.Id);

                    var msgBody = body.Replace("#program", $"{group.Num}. {group.Name}")
                                    .Replace("#filial", group.FilialName)
                                    .Replace("#software", software)
                                    .Replace("#represents", string.Join(';', represents))
                                    .Replace("#startdate", studyPeriod.StartDate?.ToLocalTime().ToShortDateString())
                                    .Replace("#enddate", studyPeriod.EndDate?.ToLocalTime().ToShortDateString());

                    //оповещение
                    var users = await _repositoryManager.GroupMemberRepository.GetGroupMembersAsync(group.Id);
                    
                    if (users.Count == 0)
                        continue;

                    //формируем список оповещений
                    var alerts = new List<UserAlert>();
                    var emails = new List<string>();

                    foreach (var user in users)
                    {
                        alerts.Add(new UserAlert(NotificationCategory.TrainingProgramUpdate, alertEvent, msgBody, user.Id, group.FilialId, curUser.ProfileName));

                        if (!string.IsNullOrWhiteSpace(user.Email))
                        {
                            emails.Add(user.Email);
                        }
                    }

                    if (alerts.Count > 0)
                    {
                        //отправляем оповещния
                        await _repositoryManager.UserAlertRepository.AddAsync(alerts);
                    }

                    //отправляем электронное письмо с номеровляением
                    await SendMail(alertEvent.Description(), msgBody, emails);
                }
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения участников программы аттестации о начале/окончании занятий",
                                        exc, curUserName);
                throw;
            }
        }

        /// <summary>
        /// Takes no user and sends the end-of-training notice to members of each group whose notice
        /// day is the current UTC date. The editor is stored as a fixed service name.
        /// </summary>
        public async Task AddNotifyUserInGroupAboutTrainingEnd()
        {
            try
            {
                DateTime dateNow = DateTime.UtcNow.Date;
                var alertEvent = NotificationEvent.CompletionTrainingTime;
                var body = await GetAlertTemplate(alertEvent);
                var software = await _repositoryManager.SystemSettingRepository.GetSoftwareNameAsync();

                var trainingEndData = await _repositoryManager.GroupRepository.GetGroupsTrainingEndDataAsync();

                // A group with a set EndDate is processed only when EndDate minus AlertAboutEnd
                // days falls on today's UTC date. With AlertAboutEnd = 3, a group ending on day D
                // is handled only on the run made on day D − 3, and runs on other days skip it.
                foreach (var group in trainingEndData)
                {
                    //Если дата окончания обучения не определена или день оповещения не настал
                    if (group.EndDate == null || group.EndDate.Value.AddDays(-group.AlertAboutEnd.Value).Date != dateNow)
                        continue;

                    var represents = await _repositoryManager.GroupMemberRepository.GetGroupTutorsAsync(group.Id);

                    var studyPeriod = await _repositoryManager.GroupCourseRepository.GetGroupStudyPeriodAsync(group.Id);

                    var msgBody = body.Replace("#program", $"{group.Num}. {group.Name}")
                                    .Replace("#filial", group.FilialName)
                                    .Replace("#software", software)
                                    .Replace("#represents", string.Join(';', represents))
                                    .Replace("#startdate", studyPeriod.StartDate?.ToLocalTime().ToShortDateString())
                                    .Replace("#enddate", studyPeriod.EndDate?.ToLocalTime().ToShortDateString());

                    //оповещение
                    var users = await _repositoryManager.GroupMemberRepository.GetGroupMembersAsync(group.Id);

                    if (users.Count == 0)
                        continue;

                    //формируем список оповещений
                    var alerts = new List<UserAlert>();
                    var emails = new List<string>();

                    foreach (var user in users)
                    {
                        // With no current user, every alert records the same fixed service name as
                        // its editor.
                        alerts.Add(new UserAlert(NotificationCategory.TrainingProgramUpdate, alertEvent, msgBody, user.Id, group.FilialId, "Сервис рассылки оповещений"));

                        if(!string.IsNullOrWhiteSpace(user.Email))
                        {
                            emails.Add(user.Email);
                        }
                    }

                    if (alerts.Count > 0)
                    {
                        //отправляем оповещния
                        await _repositoryManager.UserAlertRepository.AddAsync(alerts);
                    }

                    //отправляем электронное письмо с номеровляением
                    await SendMail(alertEvent.Description(), msgBody, emails);
                }
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Create, DebugLevel.ERROR,
                                        "Создание оповещения участников программы аттестации об окончании занятий",
                                        exc).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Returns the subscription categories available to the user, resolved by user id and role
        /// flags. An unknown login throws with the login in the message.
        /// </summary>
        public async Task<EntitysResponseDto<UserSubscriptionCategoryDto>> GetUserSubscriptionsAsync(string curUserName)
        {
            try
            {
                var user = await _repositoryManager.UserRepository.GetRolesAsync(curUserName);

                if (user == null)
                    throw new Exception("Пользователь " + curUserName + " не найден");

                // Users whose Roles equals Roles.User get an empty list without the subscription
                // query.
                if (user.Roles == Roles.User)
                {
                    return new EntitysResponseDto<UserSubscriptionCategoryDto>(new List<UserSubscriptionCategoryDto>());
                }

                var subscribes = await _repositoryManager.AlertTemplateRepository
                                            .GetUserSubscriptionsAsync(user.Id, user.Roles);

                return new EntitysResponseDto<UserSubscriptionCategoryDto>(
                                        ServiceMapper.Mapper.Map<IReadOnlyList<UserSubscriptionCategoryDto>>(subscribes));
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Read, DebugLevel.ERROR,
                                        "Получение подписок пользователя " + curUserName,
                                        exc).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Replaces the user's subscriptions with the given template ids: every existing
        /// subscription is deleted first, then the new set is added.
        /// </summary>
        public async Task UpdateUserSubscriptionsAsync(IEnumerable<Guid> ids, string curUserName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(curUserName))
                {
                    throw new Exception("Не удалось определить имя пользователя");
                }

                var userId = await _repositoryManager.UserRepository.GetIdByLoginAsync(curUserName);

                if (userId == Guid.Empty)
                {
                    throw new Exception("Пользователь не найден");
                }
                
                // The delete runs before the new ids are checked, so passing an empty list removes
                // all of the user's subscriptions.
                await _repositoryManager.UserSubscriptionRepository.DeleteAsync(await _repositoryManager.UserSubscriptionRepository.GetUserSubscriptionIdsAsync(userId));

                if (ids.Count() == 0)
                    return;

                var subscribes = new List<UserSubscription>();

                // Every id, repeats included, becomes one UserSubscription, and all of them are
                // added in one batch.
                foreach (var id in ids)
                {
                    subscribes.Add(new UserSubscription(userId, id));
                }

                await _repositoryManager.UserSubscriptionRepository.AddAsync(subscribes);
            }
            catch (Exception exc)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Subscribers, OperationType.Update, DebugLevel.ERROR,
                                        "Обновление подписок пользователя " + curUserName,
                                        exc).ConfigureAwait(false);
                throw;
            }
        }
    }
}
