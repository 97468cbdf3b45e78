using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;
using System.Linq.Expressions;

namespace WE.Services
{
    /// <summary>
    /// Класс, реализующий интерфейс сервиса для работы с группами
    /// </summary>
    /// <remarks>
    /// Конструктор
    /// </remarks>
    /// <exception cref="ArgumentNullException"/>
    /// <param name="repositoryManager">Менеджер репозиториев</param>
    /// <param name="reportGenerator">Генератор отчетов</param>
    internal sealed partial class TutoringService(
        IRepositoryManager repositoryManager,
        IReportGenerator reportGenerator) : ITutoringService
    {
        #region Поля

        /// <summary>
        /// Менеджер репозиториев
        /// </summary>
        private readonly IRepositoryManager _repositoryManager =
            repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));

        /// <summary>
        /// Генератор отчетов
        /// </summary>
        private readonly IReportGenerator _reportGenerator =
            reportGenerator ?? throw new ArgumentNullException(nameof(reportGenerator));

        #endregion

        #region Получение

        /// <summary>
        /// Получить предикат для поиска для таблицы программ аттестации
        /// </summary>
        /// <param name="search">Объект запроса структуры списка с данными для поиска</param>
        /// <returns>
        /// Предикат для поиска для таблицы программ аттестации
        /// </returns>
        private Expression<Func<Group, bool>> GetGroupSearchPredicate(SearchTableDto search)
        {
            // The catch only rethrows, so exceptions reach the calling method unchanged and are
            // logged there.
            try
            {
                // Starts from an always-true predicate, so every condition below only narrows the
                // result with And. With no search text and no filial, only the date range limits
                // the groups.
                var searchPredicate = PredicateBuilder.True<Group>();

                // Если строка поиска не пустая
                if (!string.IsNullOrEmpty(search.search_data))
                {
                    #region Часть предиката для таблицы отчетов

                    // Обрезаем и приводим строку поиска к нижнему регистру
                    search.search_data = search.search_data.ToLower().Trim();

                    // Проверяем значение поля поиска
                    switch (search.search_param)
                    {
                        // Поиск по номеру и названию
                        case 0:
                            // Добавляем предикат разделами: название и номер
                            searchPredicate = searchPredicate.And(
                                m => (m.Num.HasValue && m.Num.ToString()!.Contains(search.search_data)) ||
                                    m.Name.ToLower().Contains(search.search_data));
                            // The search text was lowercased and trimmed above, so names are
                            // compared lowercased. The number is compared as text: "2" matches 2,
                            // 12 and 20. Groups without a number can still match by name.
                            break;

                        // Поиск по номеру
                        case 1:
                            // Text that is not an integer, such as "12a", adds no number
                            // condition, so only the filial and date filters apply.
                            if (int.TryParse(search.search_data, out var num))
                            {
                                // This is an exact match, while case 0 matches digits as text. For
                                // "12" this case finds only number 12, whereas case 0 also finds
                                // 112 and 120.
                                searchPredicate = searchPredicate.And(m => m.Num.HasValue && m.Num == num);
                            }
                            break;

                        // Поиск по названию
                        case 2:
                            // Добавляем предикат по названию
                            searchPredicate = searchPredicate.And(m => m.Name.ToLower().Contains(search.search_data));
                            break;

                        // Поиск по логину пользователя, в последний раз изменившего запись
                        case 3:
                            // Добавляем предикат по логину пользователя, в последний раз изменившего запись
                            searchPredicate = searchPredicate.And(
                                m => (!string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data)));
                            // Groups with an empty UserHasChanged never match. A search_param
                            // outside 0–3 leaves the switch without any text condition.
                            break;
                    }

                    #endregion
                }

                // Описываем фильтр поиска по структурной единице, в случае ее выбора в выпадающем списке
                if (search.filialid is not null)
                {
                    // The filial filter does not depend on the search text, so it also applies
                    // when search_data is empty.
                    searchPredicate = searchPredicate.And(m => m.FilialId == search.filialid.Value);
                }

                // Добавляем предикат по датам
                searchPredicate = searchPredicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // Возвращаем предикат для данного запроса
                return searchPredicate;
            }
            // Для вызывающего метода
            catch
            {
                // Пробрасываем исключение
                throw;
            }
        }

        /// <summary>
        /// Получить предикат для сортировки для таблицы программ аттестации
        /// </summary>
        /// <param name="search">Объект запроса структуры списка с данными для поиска</param>
        /// <returns>
        /// Предикат для сортировки для таблицы программ аттестации
        /// </returns>
        private Func<IQueryable<Group>, IOrderedQueryable<Group>>? GetGroupOrderPredicate(SearchTableDto search)
        {
            // Only the exact string "asc" gives ascending order. Any other value, including null
            // or "ASC", falls into the descending branch. An unknown or null sidx sorts by
            // DateOfChange. Every branch assigns the predicate, so the shown code never returns
            // null despite the nullable return type.
            try
            {
                // Объявляем предикат по которому будет происходить сортировка
                Func<IQueryable<Group>, IOrderedQueryable<Group>>? orderByPredicate = null;

                // Если выбрана сортировка по возрастанию
                if (search.sord == "asc")
                {
                    // Проверяем столбец, по которому нужно выполнить сортировку
                    switch (search.sidx)
                    {
                        // Выбрана сортировка по столбцу "Номер"
                        case "num":
                            // Описываем предикат сортировки по полю "Номер"
                            orderByPredicate = x => x.OrderBy(m => m.Num);
                            break;

                        // Выбрана сортировка по столбцу "Название"
                        case "name":
                            // Описываем предикат сортировки по полю "Название"
                            orderByPredicate = x => x.OrderBy(m => m.Name);
                            break;

                        // Выбрана сортировка по столбцу "Предупредить об окончании"
                        case "alertAboutEnd":
                            // Описываем предикат сортировки по полю "Предупредить об окончании"
                            orderByPredicate = x => x.OrderBy(m => m.AlertAboutEnd);
                            break;

                        // Выбрана сортировка по столбцу "Структурная единица"
                        case "filialName":
                            // Описываем предикат сортировки по полю "Структурная единица"
                            orderByPredicate = x => x.OrderBy(m => m.Filial!.Name);
                            break;

                        // Выбрана сортировка по столбцу "Кол-во курсов"
                        case "courseCount":
                            // Описываем предикат сортировки по полю "Кол-во курсов"
                            orderByPredicate = x => x.OrderBy(m => !m.Programs.Any() ? 0 : m.Programs.Count);
                            break;

                        // Выбрана сортировка по столбцу "Кол-во экзаменующихся"
                        case "userCount":
                            // Описываем предикат сортировки по полю "Кол-во экзаменующихся"
                            orderByPredicate = x => x.OrderBy(m => !m.Members.Any() ? 0 : m.Members.Count);
                            break;

                        // Выбрана сортировка по столбцу "Кол-во представителей"
                        case "representCount":
                            // Описываем предикат сортировки по полю "Кол-во представителей"
                            orderByPredicate = x => x.OrderBy(m => !m.Members.Any() ? 0 : m.Members.Count(u => u.Represent));
                            break;

                        // Выбрана сортировка по столбцу "Пользователь, в последний раз изменивший запись"
                        case "userHasChanged":
                            // Описываем предикат сортировки по полю "Пользователь, в последний раз изменивший запись"
                            orderByPredicate = x => x.OrderBy(m => m.UserHasChanged);
                            break;

                        // Сортировка по умолчанию
                        default:
                            // Описываем предикат сортировки по полю "Дата последнего изменения"
                            orderByPredicate = x => x.OrderBy(m => m.DateOfChange);
                            break;
                    }
                }

                // Если выбрана сортировка по убыванию
                else
                {
                    // Проверяем столбец, по которому нужно выполнить сортировку
                    switch (search.sidx)
                    {
                        // Выбрана сортировка по столбцу "Номер"
                        case "num":
                            // Описываем предикат сортировки по полю "Номер"
                            orderByPredicate = x => x.OrderByDescending(m => m.Num);
                            break;

                        // Выбрана сортировка по столбцу "Название"
                        case "name":
                            // Описываем предикат сортировки по полю "Название"
                            orderByPredicate = x => x.OrderByDescending(m => m.Name);
                            break;

                        // Выбрана сортировка по столбцу "Предупредить об окончании"
                        case "alertAboutEnd":
                            // Описываем предикат сортировки по полю "Предупредить об окончании"
                            orderByPredicate = x => x.OrderByDescending(m => m.AlertAboutEnd);
                            break;

                        // Выбрана сортировка по столбцу "Структурная единица"
                        case "filialName":
                            // Описываем предикат сортировки по полю "Структурная единица"
                            orderByPredicate = x => x.OrderByDescending(m => m.Filial!.Name);
                            break;

                        // Выбрана сортировка по столбцу "Кол-во курсов"
                        case "courseCount":
                            // Описываем предикат сортировки по полю "Кол-во курсов"
                            orderByPredicate = x => x.OrderByDescending(m => m.Programs.Count);
                            break;

                        // Выбрана сортировка по столбцу "Кол-во экзаменующихся"
                        case "userCount":
                            // Описываем предикат сортировки по полю "Кол-во экзаменующихся"
                            orderByPredicate = x => x.OrderByDescending(m => m.Members.Count);
                            break;

                        // Выбрана сортировка по столбцу "Кол-во представителей"
                        case "representCount":
                            // Описываем предикат сортировки по полю "Кол-во представителей"
                            orderByPredicate = x => x.OrderByDescending(m => m.Members.Count(u => u.Represent));
                            break;

                        // Выбрана сортировка по столбцу "Пользователь, в последний раз изменивший запись"
                        case "userHasChanged":
                            // Описываем предикат сортировки по полю "Пользователь, в последний раз изменивший запись"
                            orderByPredicate = x => x.OrderByDescending(m => m.UserHasChanged);
                            break;

                        // Сортировка по умолчанию
                        default:
                            // Описываем предикат сортировки по полю "Дата последнего изменения"
                            orderByPredicate = x => x.OrderByDescending(m => m.DateOfChange);
                            break;
                    }
                }

                // Возвращаем предикат
                return orderByPredicate;
            }
            // Для вызывающего метода
            catch
            {
                // Пробрасываем исключение
                throw;
            }
        }

        /// <summary>
        /// Получить список программ аттестации
        /// </summary>
        /// <param name="filialId">Идентификатор структурной единицы</param>
        /// <param name="term">Строка поиска</param>
        /// <returns>
        /// Список программ аттестации
        /// </returns>
        public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetGroupsAsync(Guid? filialId, string term = "")
        {
            // A null filialId and an empty term are passed to the repository unchanged. A failure
            // is logged as an Extract warning and rethrown, so the caller still gets the original
            // exception.
            try
            {
                // Получаем список записей
                var entries = await _repositoryManager.GroupRepository.GetKeyNamesAsync(filialId, term);

                // Возвращаем результат
                return new EntityResponseDto<IReadOnlyList<TextDto>>(ServiceMapper.Mapper.Map<List<TextDto>>(entries));
            }
            // Перехватываем все исключения
            catch (Exception exception)
            {
                // Записываем информацию в лог
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Business, OperationType.Read, DebugLevel.WARN, "Получение списка программ аттестации", exception);

                // Пробрасываем исключение
                throw;
            }
        }

        /// <summary>
        /// Получить структуру списка программ аттестации для таблицы
        /// </summary>
        /// <param name="search">Модель отправки параметров фильтрации структуры списка</param>
        /// <returns>
        /// Структура списка программ аттестации
        /// </returns>
        public async Task<DataTableResponseDto<GroupTableDto>> GetGroupsAsync(SearchTableDto search)
        {
            // The count and the page query use the same predicate, so totalRecords always matches
            // the rows that can be paged. Pages are 1-based: with 45 records and rows = 20,
            // totalPages = ceil(45 / 20.0) = 3, and page 3 skips (3 - 1) * 20 = 40 records and
            // returns the last 5. Building the search predicate also leaves search.search_data
            // lowercased and trimmed on the caller's object.
            try
            {
                // Описываем фильтр поиска
                var searchPredicate = GetGroupSearchPredicate(search);

                // Описываем фильтр сортировки
                var orderPredicate = GetGroupOrderPredicate(search);

                // Получаем количество выбранных записей
                var totalRecords = await _repositoryManager.GroupRepository.CountAsync(searchPredicate);

                // Вычисляем количество страниц
                var totalPages = totalRecords != 0
                    ? (int)Math.Ceiling(totalRecords / (double)search.rows)
                    : 0;

                // Получаем список записей
                var entries = await _repositoryManager.GroupRepository.GetGroupsAsync(
                    searchPredicate, orderPredicate, (search.page - 1) * search.rows, search.rows);

                // Выполняем маппинг
                var dto = ServiceMapper.Mapper.Map<IReadOnlyList<GroupTableDto>>(entries);

                // Возвращаем модель данных
                return new DataTableResponseDto<GroupTableDto>(totalPages, search.page, totalRecords, dto);
            }
            // Перехватываем все исключения
            catch (Exception exception)
            {
                // Записываем информацию в лог
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Business, OperationType.Read, DebugLevel.WARN, "Получение списка программ аттестации", exception);

                // Пробрасываем исключение
                throw;
            }
        }

        /// <summary>
        /// Получить записи автозавершения при поиске для структуры списка программ аттестации
        /// </summary>
        /// <param name="search">Модель отправки параметров фильтрации структуры списка</param>
        /// <returns>
        /// Записи автозавершения при поиске для структуры списка программ аттестации
        /// </returns>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetGroupAutocompleteRecordsAsync(SearchTableDto search)
        {
            // Suggestions return at most 15 unique values. The selector and the sort always change
            // together in the switch, so values come back ordered by the same field they show. For
            // search_param 0 the suggestions are names even when the match came from the number. A
            // value outside 0–3 adds no text condition, so the first names in the filial and date
            // range are returned.
            try
            {
                // Обрезаем и приводим строку поиска к нижнему регистру
                var term = "";
                // Blank or whitespace input leaves term empty. Contains("") is true for every
                // non-null value, so the first 15 values by the chosen order are suggested.
                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    // Lowercased and trimmed so it can be compared with the lowercased columns;
                    // spaces around the input are ignored.
                    term = search.search_data.ToLower().Trim();
                }

                // Описываем выборку данных
                Expression<Func<Group, string?>> selector = x => x.Name;

                // Описываем фильтр поиска
                Expression<Func<Group, bool>> predicate = PredicateBuilder.True<Group>();

                // Если пришел идентификатор структурной единицы
                if (search.filialid != null)
                {
                    // Добавляем предикат
                    predicate = predicate.And(m => m.FilialId == search.filialid.Value);
                }

                // Описываем список полей для упорядочивания
                Func<IQueryable<Group>, IOrderedQueryable<Group>> by = x => x.OrderBy(m => m.Name);

                // Проверяем значения
                switch (search.search_param)
                {
                    // Поиск по номеру или названию
                    case 0:
                        // Добавляем предикат
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term) ||
                            (m.Num.HasValue && m.Num.ToString()!.Contains(term)));
                        break;

                    // Поиск по номеру
                    case 1:
                        // Описываем выборку данных
                        selector = x => x.Num.ToString();

                        // Описываем список полей для упорядочивания
                        by = x => x.OrderBy(m => m.Num);

                        // Добавляем предикат
                        predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString()!.Contains(term));
                        // Groups without a number are excluded by the HasValue check, so the
                        // number selector yields only filled values.
                        break;

                    // Поиск по названию
                    case 2:
                        // Добавляем предикат
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                        break;

                    // Поиск по имени пользователя последний раз изменившего запись
                    case 3:
                        // Описываем выборку данных
                        selector = x => x.UserHasChanged;

                        // Описываем список полей для упорядочивания
                        by = x => x.OrderBy(m => m.UserHasChanged);

                        // Добавляем предикат
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) &&
                            m.UserHasChanged.ToLower().Contains(term));
                        // Groups with an empty UserHasChanged are excluded, so that selector
                        // yields only filled logins.
                        break;
                }

                // Добавляем предикат по датам
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // Возвращаем результат
                return new EntityResponseDto<IReadOnlyList<string>>(
                    await _repositoryManager.GroupRepository.GetUniqueElementsAsync(predicate, by, selector, 15));
            }
            // Перехватываем все исключения
            catch (Exception exception)
            {
                // Записываем информацию в лог
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Business, OperationType.Read, DebugLevel.WARN,
                    "Получение записей автозавершения при поиске программ аттестации", exception);

                // Пробрасываем исключение
                throw;
            }
        }

        /// <summary>
        /// Получить структуру списка программ аттестации пользователя для таблицы
        /// </summary>
        /// <param name="search">Модель отправки параметров фильтрации структуры списка</param>
        /// <param name="userName">Имя пользователя</param>
        /// <returns>
        /// Структура списка программ аттестации пользователя
        /// </returns>
        public async Task<DataTableResponseDto<UserGroupTableDto>> GetUserGroupsAsync(SearchTableDto search, string userName)
        {
            // An unresolved login, where GetIdByLoginAsync returns Guid.Empty, yields an empty
            // table with page 0 and no group query. A member filter with an empty id is never
            // built here.
            try
            {
                // Получаем идентификатор пользователя
                var userId = await _repositoryManager.UserRepository.GetIdByLoginAsync(userName);

                // Если идентификатор пользователя не определен
                if (userId == Guid.Empty)
                {
                    // Возвращаем пустой список
                    return new DataTableResponseDto<UserGroupTableDto>(0, 0, 0, []);
                }

                // Описываем фильтр поиска
                var searchPredicate = GetGroupSearchPredicate(search);

                // Добавляем фильтр по идентификатору пользователя
                searchPredicate = searchPredicate.And(x => x.Members.Where(g => g.UserId == userId).Count() != 0);

                // Описываем фильтр сортировки
                var orderPredicate = GetGroupOrderPredicate(search);

                // Получаем количество выбранных записей
                var totalRecords = await _repositoryManager.GroupRepository.CountAsync(searchPredicate);

                // Вычисляем количество страниц
                var totalPages = totalRecords != 0
                    ? (int)Math.Ceiling(totalRecords / (double)search.rows)
                    : 0;

                // Получаем список записей
                var entries = await _repositoryManager.GroupRepository.GetUserGroupsAsync(
                    searchPredicate, orderPredicate, (search.page - 1) * search.rows, search.rows);

                // Выполняем маппинг
                var dto = ServiceMapper.Mapper.Map<IReadOnlyList<UserGroupTableDto>>(entries);

                // Возвращаем модель данных
                return new DataTableResponseDto<UserGroupTableDto>(totalPages, search.page, totalRecords, dto);
            }
            // Перехватываем все исключения
            catch (Exception exception)
            {
                // Записываем информацию в лог
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Business, OperationType.Read, DebugLevel.WARN, "Получение списка программ аттестации", exception);

                // Пробрасываем исключение
                throw;
            }
        }

        /// <summary>
        /// Получить записи автозавершения при поиске для структуры списка программ аттестации пользователя
        /// </summary>
        /// <param name="search">Модель отправки параметров фильтрации структуры списка</param>
        /// <param name="userName">Имя пользователя</param>
        /// <returns>
        /// Записи автозавершения при поиске для структуры списка программ аттестации пользователя
        /// </returns>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetUserGroupAutocompleteRecordsAsync(SearchTableDto search, string userName)
        {
            // Here search_param 3 means the filial name, not the user who last changed the record,
            // and no date range is applied. The membership filter uses whatever id
            // GetIdByLoginAsync returns.
            try
            {
                // Обрезаем и приводим строку поиска к нижнему регистру
                var term = "";
                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                // Описываем выборку данных
                Expression<Func<Group, string?>> selector = x => x.Name;

                // Описываем фильтр поиска
                Expression<Func<Group, bool>> predicate = PredicateBuilder.True<Group>();

                // Если пришел идентификатор структурной единицы
                if (search.filialid != null)
                {
                    // Добавляем предикат
                    predicate = predicate.And(m => m.FilialId == search.filialid.Value);
                }

                // Получаем идентификатор пользователя
                var userId = await _repositoryManager.UserRepository.GetIdByLoginAsync(userName);

                // Добавляем фильтр по идентификатору пользователя
                predicate = predicate.And(x => x.Members.Where(g => g.UserId == userId).Count() != 0);

                // Описываем список полей для упорядочивания
                Func<IQueryable<Group>, IOrderedQueryable<Group>> by = x => x.OrderBy(m => m.Name);

                // Проверяем значения
                switch (search.search_param)
                {
                    // Поиск по номеру или названию
                    case 0:
                        // Добавляем предикат
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term) ||
                            (m.Num.HasValue && m.Num.ToString()!.Contains(term)));
                        break;

                    // Поиск по номеру
                    case 1:
                        // Описываем выборку данных
                        selector = x => x.Num.ToString();

                        // Описываем список полей для упорядочивания
                        by = x => x.OrderBy(m => m.Num);

                        // Добавляем предикат
                        predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString()!.Contains(term));
                        break;

                    // Поиск по названию
                    case 2:
                        // Добавляем предикат
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                        break;

                    // Поиск по структурной единице
                    case 3:
                        // Описываем выборку данных
                        selector = x => x.Filial!.Name;

                        // Описываем список полей для упорядочивания
                        by = x => x.OrderBy(m => m.Filial!.Name);

                        // Добавляем предикат
                        predicate = predicate.And(m => m.FilialId != null && m.Filial!.Name.ToLower().Contains(term));
                        // Groups without a filial are excluded, so the filial name selector is not
                        // read for them.
                        break;
                }

                // Возвращаем результат
                return new EntityResponseDto<IReadOnlyList<string>>(
                    await _repositoryManager.GroupRepository.GetUniqueElementsAsync(predicate, by, selector, 15));
            }
            // Перехватываем все исключения
            catch (Exception exception)
            {
                // Записываем информацию в лог
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Business, OperationType.Read, DebugLevel.WARN,
                    "Получение записей автозавершения при поиске программ аттестации пользователя", exception);

                // Пробрасываем исключение
                throw;
            }
        }

        /// <summary>
        /// Получить программу аттестации
        /// </summary>
        /// <param name="id">Идентификатор программы аттестации</param>
        /// <returns>
        /// Программа аттестации
        /// </returns>
        public async Task<EntityResponseDto<GroupDto>> GetGroupAsync(Guid id)
        {
            // A missing record throws a plain Exception. The catch below logs it together with the
            // id and rethrows it to the caller.
            try
            {
                // Получаем запись
                var entry = await _repositoryManager.GroupRepository.GetGroupAsync(id);

                // Если запись не определена
                if (entry is null)
                {
                    // Формируем текст исключения
                    throw new Exception("Запись не найдена");
                }

                // Возвращаем результат
                return new EntityResponseDto<GroupDto>(ServiceMapper.Mapper.Map<GroupDto>(entry));
            }
            // Перехватываем все исключения
            catch (Exception exception)
            {
                // Записываем информацию в лог
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Business, OperationType.Read,
                    DebugLevel.WARN, $"Получение программы аттестации {id}", exception);

                // Пробрасываем исключение
                throw;
            }
        }

        #endregion

        #region Удаление

        /// <summary>
        /// Удалить программы аттестации
        /// </summary>
        /// <remarks>
        /// Удаление запрещено корневой области данных
        /// </remarks>
        /// <param name="ids">Идентификаторы программ аттестации</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task DeleteGroupsAsync(Guid[] ids, string userName)
        {
            // Checks run cheapest first and the delete comes last, so nothing is removed when any
            // check fails. An empty array is rejected before any database call. All ids must map
            // to exactly one filial: ids from two filials give two entries, and ids that match no
            // record give zero, and both are rejected. The root data area is refused whatever
            // rights the user has, and rights are checked only for that single filial, which is
            // why the one-filial rule comes first. Any failure, including these rule violations,
            // is logged as a Delete operation with the user name and then rethrown.
            try
            {
                // Если список ключей пуст
                if (ids.Length == 0)
                {
                    // Формируем текст исключения
                    throw new Exception("Полученный список ключей пуст");
                }

                // Получаем идентификаторы струтурных единиц
                var filialIds = await _repositoryManager.GroupRepository.GetFilialIdsByEntityIdsAsync(ids);

                // Если полученная коллекция не содержит одну запись
                if (filialIds.Count() != 1)
                {
                    // Формируем текст исключения
                    throw new Exception("Операция множественного удаления доступна для записей, относящихся к одной структурной единице");
                }

                // Идентификатор структурной единицы
                var filialId = filialIds.ElementAt(0);

                // Если пришен корневой каталог уровня обслуживания
                if (filialId == ReferenceKeys.DataArea.Root)
                {
                    // Формируем текст исключения
                    throw new Exception("Удаление программ аттестации корневой области данных запрещено");
                }

                // Получаем права пользователя на изменение записей структурной единицы
                var rightEdit = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);

                // Если права не определены или пользователь имеет права только на просмотр записей
                if (rightEdit is null || rightEdit.Allowed is false)
                {
                    // Формируем текст исключения
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Удаляем записи
                await _repositoryManager.GroupRepository.DeleteAsync(ids);
            }
            // Перехватываем все исключения
            catch (Exception exception)
            {
                // Записываем информацию в лог
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Business, OperationType.Delete,
                    DebugLevel.WARN, "Удаление программ аттестации", exception, userName);

                // Пробрасываем исключение
                throw;
            }
        }

        #endregion
    }
}
