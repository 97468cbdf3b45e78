/*
 * Synchronises a filial's local department directory with a corporate HR reference service, and
 * serves search, paging, autocomplete and create/update/delete for posts. Each public method wraps
 * its work in a try/catch that writes a WARN entry to the system log through the repository
 * manager and then rethrows, so callers still get the original exception. The sync path checks
 * edit rights, loads the CS_ZUP connection settings and the filial's global id, and opens an
 * interaction-log task. It then fetches corporate departments, matches them to local ones and
 * saves only those that changed, and finally marks the task completed or failed. For the post
 * table, two private helpers build a filter expression and an ordering function, which
 * GetPostsAsync(SearchTableDto) hands to the repository for counting and paging; add, update and
 * delete block the root data area and check rights per filial.
 */
using AutoMapper;
using System.Linq.Expressions;
using WE.Common.Extensions;
using WE.Domain.Core;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.ICorporateReferenceInteraction.Models;
using WE.Services.Interfaces.Business;
using WE.Services.IProtocolStorageInteraction;
using WE.Services.Mapper;

namespace WE.Services;

/// <summary>
/// Реализация бизнес логики для административного модуля
/// </summary>
internal sealed partial class AdminService : IAdminService
{
    /// <summary>
    /// Предоставление информации о синхронизации справочника подразделений с корпоративными данными
    /// </summary>
    /// <param name="filialId">Уникальный идентификатор филиала</param>
    /// <param name="userName">Имя пользователя</param>
    public async Task SyncDepartmentsWithCorporateDataAsync(Guid filialId, string userName)
    {
        // Stays Guid.Empty until the interaction-log entry is about to be written; the catch block
        // uses this to tell whether a log task exists that must be marked as failed.
        Guid taskId = Guid.Empty;
        Filial filial;

        try
        {
            // Rights are checked before any settings lookup or external call; a null result and
            // Allowed == false are both treated as a refusal.
            QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);

            if (user is null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            QmInteractionSetting? interactionSetting = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.CS_ZUP);

            if (interactionSetting is null)
                throw new Exception("Не заданы параметры подключения к API ЦС «ЗУП»");

            filial = await _repositoryManager.FilialRepository.GetAsync(filialId);

            // A global id is required because corporate departments are matched to this filial by
            // comparing their FilialId with it.
            if (string.IsNullOrWhiteSpace(filial.GlobalId))
                throw new Exception("Выбранный филиал не синхронизирован с ЦС «ЗУП»");

            taskId = Guid.NewGuid();
            // The stored interaction settings become the connection DTO passed to the corporate
            // service; a null Endpoint is logged as an empty string.
            CsZupConfigDto? connection = ServiceMapper.Mapper.Map<CsZupConfigDto>(interactionSetting);
            // The task is logged in the Run state here; it later moves to Completed, or to an
            // exception state in the catch block.
            await _repositoryManager.InteractionLogRepository.AddAsync(new InteractionLog(
                    taskId,
                    ExternalSystemType.CS_ZUP.Description(),
                    InteractionResultType.Run.Description(),
                    connection.Endpoint ?? "",
                    $"Синхронизация справочника подразделений с корпоративными данными",
                    user.ProfileName));

            // All corporate departments are fetched in one call; filtering by filial happens in
            // memory for each local department below.
            IEnumerable<IDepartment>? corporateData = await _corporateReferenceInteractionService.GetDepartmentsAsync(connection);

            // When the corporate list is empty, no local department is touched, not even to clear
            // global ids, and the task is still marked Completed.
            if (corporateData.Any())
            {
                List<Department> syncedDepartments = [];

                // Only existing local departments of this filial are walked; corporate departments
                // with no local counterpart are not created here.
                foreach (Department localDepartment in await _repositoryManager.DepartmentRepository.GetByFilialIdAsync(filialId))
                {
                    bool isChanged = false;

                    // A corporate record of the same filial matches if its Id equals the local
                    // GlobalId or its name equals the local name ignoring case; the first match
                    // wins. Example: a local "Sales" with no GlobalId matches a corporate "SALES"
                    // with Id "A1", so it gets GlobalId "A1" and the name "SALES".
                    IDepartment? corporateDepartment = corporateData.Where(x => x.FilialId == filial.GlobalId && (x.Id == localDepartment.GlobalId || x.Name.ToUpper() == localDepartment.Name.ToUpper())).FirstOrDefault();

                    if (corporateDepartment is not null)
                    {
                        // Differs when the match was made by name, so the local record is linked
                        // to the corporate id.
                        if (corporateDepartment.Id != localDepartment.GlobalId)
                        {
                            localDepartment.UpdateGlobalId(corporateDepartment.Id, user.ProfileName);
                            isChanged = true;
                        }

                        // This comparison is case-sensitive, so a difference only in letter case
                        // still copies the corporate spelling into the local record.
                        if (corporateDepartment.Name != localDepartment.Name)
                        {
                            localDepartment.Update(corporateDepartment.Name, user.ProfileName);
                            isChanged = true;
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(localDepartment.GlobalId))
                    {
                        // A previously linked department with no corporate match is unlinked by
                        // clearing its global id; unmatched departments that were never linked
                        // stay unchanged.
                        localDepartment.UpdateGlobalId(null, user.ProfileName);
                        isChanged = true;
                    }

                    // Only changed departments are collected, so untouched records are not
                    // rewritten.
                    if (isChanged)
                        syncedDepartments.Add(localDepartment);
                }

                // One batch update for all changes; the list may be empty when nothing differed.
                await _repositoryManager.DepartmentRepository.UpdateAsync(syncedDepartments);
            }

            await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId, InteractionResultType.Completed);
        }
        catch (Exception exp)
        {
            // Failures in the rights, settings or filial checks happen before a task exists, so
            // they reach only the system log.
            if (taskId != Guid.Empty)
                await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, exp);
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Api, OperationType.Update, DebugLevel.WARN, $"Синхронизация справочника подразделений с корпоративными данными", exp);

            // A bare throw keeps the original stack trace for the caller.
            throw;
        }
    }
    #region Должности

	/// <summary>
	/// Получение данных должностей (идентификатор/наименование)
	/// </summary>
	/// <param name="filialId">Уникальный идентификатор филиала</param>
	/// <param name="term">Строка поиска</param>
	public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetPostsAsync(Guid? filialId, string term = "")
    {
        try
		{
			// Filtering by filial and search term is done by the repository; the result is mapped
			// to id/name pairs.
			IReadOnlyList<QmName> namedEntities = await _repositoryManager.PostRepository.GetKeyNamesAsync(filialId, term);

			return new EntityResponseDto<IReadOnlyList<TextDto>>(ServiceMapper.Mapper.Map<List<TextDto>>(namedEntities));
		}
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Api, OperationType.Read, DebugLevel.WARN, $"Получение списка должностей", exp);
            throw;
        }
    }

	/// <summary>
	/// Получение предиката поиска для записей справочника Должности
	/// </summary>
	/// <param name="search">Модель поиска на странице клиента</param>
	private Expression<Func<Post, bool>> GetPostSearchPredicate(SearchTableDto search)
    {
        try
        {
            // Starts from an always-true predicate so that each optional condition below can
            // simply be appended with And.
            Expression<Func<Post, bool>> predicate = PredicateBuilder.True<Post>();

            if (!string.IsNullOrEmpty(search.search_data))
            {
                // Overwrites search_data on the caller's object with its lowercased, trimmed form,
                // and later conditions compare against that form.
                search.search_data = search.search_data.ToLower().Trim();
                // search_param selects the text filter: 0 matches name or number text, 1 an exact
                // number, 2 the name, 3 the name of the last editor; any other value adds no text
                // condition.
                switch (search.search_param)
                {
                    case 0:
                        // The number is matched as a substring of its text, so "2" finds posts
                        // numbered 2, 12 and 25.
                        predicate = predicate.And(m => (m.Name.ToLower().Contains(search.search_data) || (m.Num.HasValue && m.Num.ToString()!.Contains(search.search_data))));
                        break;
                    case 1:
                        // Input that is not an integer, such as "12a", adds no condition here, so
                        // the text search then does not narrow the result.
                        if (int.TryParse(search.search_data, out int num))
                            predicate = predicate.And(m => (m.Num.HasValue && m.Num == num));
                        break;
                    case 2:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
                        break;
                    case 3:
                        predicate = predicate.And(m => (!string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data)));
                        break;
                }
            }

            // The filial condition is added only when a filial is given; otherwise posts of all
            // filials qualify.
            if (search.filialid.HasValue)
                predicate = predicate.And(m => m.FilialId == search.filialid);

            // Учёт дат начальной/конечной выборки изменения записи
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            return predicate;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Получение структуры порядка сортировки для записей справочника Должности
    /// </summary>
    /// <param name="search">Модель поиска на странице клиента</param>
    private Func<IQueryable<Post>, IOrderedQueryable<Post>>? GetPostOrderPredicate(SearchTableDto search)
    {
        try
        {
            Func<IQueryable<Post>, IOrderedQueryable<Post>>? orderBy = null;

            // Any sord other than exactly "asc", including null or "ASC", gives descending order.
            switch (search.sord == "asc")
            {
                case true:
                    // sidx holds the client column key; an unknown or null key falls back to the
                    // change date. Every branch assigns orderBy, so the result is never null.
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = x => x.OrderBy(m => m.Num);
                            break;
                        case "name":
                            orderBy = x => x.OrderBy(m => m.Name);
                            break;
                        case "filialName":
                            orderBy = x => x.OrderBy(m => m.Filial!.Name);
                            break;
                        case "userHasChanged":
                            orderBy = x => x.OrderBy(m => m.UserHasChanged);
                            break;
                        case "userCount":
                            // Orders by the number of users linked to each post.
                            orderBy = x => x.OrderBy(m => m.Users.Count());
                            break;
                        default:
                            orderBy = x => x.OrderBy(m => m.DateOfChange);
                            break;
                    }
                    break;
                case false:
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = x => x.OrderByDescending(m => m.Num);
                            break;
                        case "name":
                            orderBy = x => x.OrderByDescending(m => m.Name);
                            break;
                        case "filialName":
                            orderBy = x => x.OrderByDescending(m => m.Filial!.Name);
                            break;
                        case "userHasChanged":
                            orderBy = x => x.OrderByDescending(m => m.UserHasChanged);
                            break;
                        case "userCount":
                            orderBy = x => x.OrderByDescending(m => m.Users.Count());
                            break;
                        default:
                            orderBy = x => x.OrderByDescending(m => m.DateOfChange);
                            break;
                    }
                    break;
            }

            return orderBy;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Получение постранично данных должностей
    /// </summary>
    /// <param name="search">Модель поиска на странице клиента</param>
    public async Task<DataTableResponseDto<PostTableDto>> GetPostsAsync(SearchTableDto search)
    {
        try
        {
            // Both helpers read the same search object; the predicate helper normalises
            // search_data as it builds.
            Expression<Func<Post, bool>> predicate = GetPostSearchPredicate(search);
            Func<IQueryable<Post>, IOrderedQueryable<Post>>? orderBy = GetPostOrderPredicate(search);

            // Общее количество записей в БД, удовлетворяющих условию выборки
            int totalRecords = await _repositoryManager.PostRepository.CountAsync(predicate);

            // Количество страниц для отображения
            int totalPages = totalRecords != 0 ? (int)Math.Ceiling(totalRecords / (double)search.rows) : 0;

            // page is treated as 1-based: page 3 with 20 rows skips 40 records and takes the next
            // 20.
            IReadOnlyList<QmPostTable> data = await _repositoryManager.PostRepository.GetPostsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

            return new DataTableResponseDto<PostTableDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<PostTableDto>>(data));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Api, OperationType.Read, DebugLevel.WARN, $"Получение списка должностей", exp);
            throw;
        }
    }

    /// <summary>
    /// Получение записей автозавершения при поиске данных должностей
    /// </summary>
    /// <param name="search">Модель поиска на странице клиента</param>
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetPostAutocompleteRecordsAsync(SearchTableDto search)
    {
        try
        {
            // The projection whose distinct values are offered as suggestions; it is the post name
            // unless the branch below changes it.
            Expression<Func<Post, string>> filter = x => x.Name;
            Expression<Func<Post, bool>> predicate = PredicateBuilder.True<Post>();
            Func<IQueryable<Post>, IOrderedQueryable<Post>>? orderBy = x => x.OrderBy(m => m.Name);

            // A blank input leaves term empty, and Contains("") is true for every row, so all
            // values remain candidates.
            string term = "";
            if (!string.IsNullOrWhiteSpace(search.search_data))
                term = search.search_data.ToLower().Trim();

            // Unlike the table search, param 1 does a substring match on the number text, and
            // params 1 and 3 switch both the projected column and the ordering to the searched
            // field.
            switch (search.search_param)
            {
                case 0:
                    predicate = predicate.And(m => (m.Name.ToLower().Contains(term) || (m.Num.HasValue && m.Num.ToString()!.Contains(term))));
                    break;
                case 1:
                    filter = x => x.Num.ToString()!;
                    orderBy = x => x.OrderBy(m => m.Num);
                    predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString()!.Contains(term));
                    break;
                case 2:
                    predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                    break;
                case 3:
                    filter = x => x.UserHasChanged!;
                    orderBy = x => x.OrderBy(m => m.UserHasChanged);
                    predicate = predicate.And(m => (!string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term)));
                    break;
            }

            if (search.filialid.HasValue)
                predicate = predicate.And(m => m.FilialId == search.filialid);

            // Учёт дат начальной/конечной выборки изменения записи
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            // At most 15 distinct values are returned, in the order chosen above.
            return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.PostRepository.GetUniqueElementsAsync(predicate, orderBy, filter, 15));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Api, OperationType.Read, DebugLevel.WARN, $"Получение записей автозавершения при поиске должностей", exp);
            throw;
        }
    }

    /// <summary>
    /// Получение данных для заполнения карточки должности
    /// </summary>
    /// <param name="id">Уникальный идентификатор должности</param>
    public async Task<EntityResponseDto<PostDto>> GetPostAsync(Guid id)
    {
        try
        {
            QmPost? data = await _repositoryManager.PostRepository.GetPostAsync(id);

            // A missing record becomes an exception so that it is logged and rethrown like any
            // other failure.
            if (data is null)
                throw new Exception("Запись не найдена");

            return new EntityResponseDto<PostDto>(ServiceMapper.Mapper.Map<PostDto>(data));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Api, OperationType.Read, DebugLevel.WARN, $"Получение должности {id}", exp);
            throw;
        }
    }

    /// <summary>
    /// Удаление должностей с заданными идентификаторами
    /// </summary>
    /// <param name="ids">Массив уникальных идентификаторов должностей</param>
    /// <param name="userName">Имя пользователя, выполнившего операцию</param>
    public async Task DeletePostsAsync(Guid[] ids, string userName)
    {
        try
        {
            // An empty key array is rejected before any database query.
            if(ids.Length == 0)
                throw new Exception("Полученный список ключей пуст");

            // Exactly one filial value must come back, so ids whose posts span several filials are
            // rejected, as is an empty result.
            IEnumerable<Guid?> filialIds = await _repositoryManager.PostRepository.GetFilialIdsByEntityIdsAsync(ids);

            // Операция множественного удаления недоступна для записей, относящихся к разным структурным единицам
            if(filialIds.Count() != 1)
                throw new Exception("Операция множественного удаления доступна для записей, относящихся к одной структурной единице");

            // The value may be null for posts without a filial; the rights check below then runs
            // with a null filial.
            Guid? filialId = filialIds.ElementAt(0);
            // Операция выполняется в любом случае для записей с неопределённой структурной единицей
            if (filialId.HasValue && filialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Удаление должностей корневой области данных запрещено");

            // Rights are checked against the filial the posts belong to, not against anything
            // supplied by the caller.
            QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);

            if (user is null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            await _repositoryManager.PostRepository.DeleteAsync(ids);
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Api, OperationType.Delete, DebugLevel.WARN, $"Удаление должностей", exp, userName);
            throw;
        }
    }

    /// <summary>
    /// Создание новой записи о должности
    /// </summary>
    /// <param name="data">Модель создаваемой должности</param>
    /// <param name="userName">Имя пользователя, выполнявшего операцию</param>
    public async Task AddPostAsync(PostDto data, string userName)
    {
        try
        {
            // Only the name is required; Num may be absent.
            if (data is null || string.IsNullOrEmpty(data.Name))
                throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

            // Операция недоступна для структурной единицы Корневой области
            if (data.FilialId.HasValue && data.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Создание новой должности в корневой области данных запрещено");

            // Rights are checked against the filial in the request, which may be null at this
            // point.
            QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, data.FilialId);

            if (user is null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // The default filial is applied only after the rights check, which was made against
            // the null filial. The resulting filial is then checked against the root area.
            if (!data.FilialId.HasValue)
                data.FilialId = user.FilialId;

            // Second root check, needed because the default filial taken from the user can itself
            // be the root area.
            if (data.FilialId.HasValue && data.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Создание новой должности в корневой области данных запрещено");

            // The user's profile name is stored as the author of the new record.
            await _repositoryManager.PostRepository.AddAsync(new Post(data.Num, data.Name, data.FilialId, user.ProfileName));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Api, OperationType.Create, DebugLevel.WARN, $"Создание новой должности", exp, userName);
            throw;
        }
    }

    /// <summary>
    /// Обновление существующей записи о должности
    /// </summary>
    /// <param name="data">Модель обновляемой должности</param>
    /// <param name="userName">Имя пользователя, выполнявшего операцию</param>
    public async Task UpdatePostAsync(PostDto data, string userName)
    {
        try
        {
            if (data is null || string.IsNullOrEmpty(data.Name))
                throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

            // Операция недоступна для структурной единицы Корневой области
            if (data.FilialId.HasValue && data.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Редактирование параметров должности корневой области данных запрещено");

            // The root check and the rights check below use the stored post's filial, not the
            // filial sent in the request.
            Post? dbPost = await _repositoryManager.PostRepository.GetAsync(data.Id);

            if (dbPost is null)
                throw new Exception("Запись не найдена");

            if (dbPost.FilialId.HasValue && dbPost.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Редактирование параметров должности корневой области данных запрещено");

            QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbPost.FilialId);

            if (user is null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // Only number and name are updated, so this method cannot move a post to another
            // filial.
            dbPost.Update(data.Num, data.Name, user.ProfileName);
            await _repositoryManager.PostRepository.UpdateAsync(dbPost);
        }
        catch (Exception exp)
        {
            // data?.Id is needed because data may be null when the first validation threw.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Api, OperationType.Update, DebugLevel.WARN, $"Обновление должности {data?.Id}", exp, userName);
            throw;
        }
    }

    /// <summary>
    /// Получение следующего значения номера должности
    /// </summary>
    /// <param name="filialId">Уникальный идентификатор филиала</param>
    public async Task<SimpleResponseDto<int>> GetNextPostNumberAsync(Guid? filialId)
    {
        try
        {
            // The repository works out the next number for the given filial; a null filial is
            // passed through as is.
            return new SimpleResponseDto<int>(await _repositoryManager.PostRepository.GetNextNumberAsync(filialId));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Api, OperationType.Read, DebugLevel.WARN, $"Получение следующего номера должности", exp);
            throw;
        }
    }
    #endregion
}
