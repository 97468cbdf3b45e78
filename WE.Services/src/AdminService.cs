/*
 * Administers structural units and their departments: it builds the numbered unit tree, checks
 * edit rights, creates, updates and deletes units under guard rules, exports a report, and
 * reconciles units with a corporate reference source. All data access goes through the repository
 * manager, and most public methods catch any exception, write an error entry to the system log,
 * and rethrow it so callers still see the failure. Write operations first load the caller's
 * system-data edit rights by user name and stamp changes with that user's profile name.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.ICorporateReferenceInteraction.Models;
using WE.Services.IProtocolStorageInteraction;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.License;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;

namespace WE.Services;

internal sealed partial class AdminService : IAdminService
{
    /// <summary>
    /// Single entry point to every repository used here, including the system and interaction logs
    /// that the catch blocks write to.
    /// </summary>
    private readonly IRepositoryManager _repositoryManager;
    private readonly IReportGenerator _reportGenerator;
    private readonly ILicenseService _licenseService;
    /// <summary>
    /// Used only by the corporate synchronisation to fetch the external unit list.
    /// </summary>
    private readonly ICorporateReferenceInteractionService _corporateReferenceInteractionService;

    public AdminService(
        IRepositoryManager repositoryManager,
        IReportGenerator reportGenerator,
        ILicenseService licenseService,
        ICorporateReferenceInteractionService corporateReferenceInteractionService)
    {
        // Null dependencies are rejected at construction, so the methods can use the fields
        // without checks.
        _repositoryManager = repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));
        _reportGenerator = reportGenerator ?? throw new ArgumentNullException(nameof(reportGenerator));
        _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
        _corporateReferenceInteractionService =
            corporateReferenceInteractionService ?? throw new ArgumentNullException(nameof(corporateReferenceInteractionService));
    }

    /// <inheritdoc />
    public async Task<DataTableResponseDto<FilialTreeDto>> GetFilialTreeAsync()
    {
        // Units in depth-first order with dotted numbering; the top units are those whose parent is
        // not in the list (the root data area is left out of it).
        var rows = await _repositoryManager.FilialRepository.GetFilialsAsync(o => o.OrderBy(m => m.Num).ThenBy(x => x.Name));
        // Filled in depth-first visiting order, so each unit is immediately followed by its whole
        // subtree.
        var records = new List<FilialTreeDto>();
        // Recursive walk: parentId null selects the top units, otherwise the direct children of
        // parentId; path carries the parent's dotted number and level the depth.
        void AddChildren(Guid? parentId, string path, int level)
        {
            // Rows keep the Num-then-Name order from the query, so siblings come out in that
            // order; a unit whose parent id matches no row is treated as top level.
            foreach (var m in rows.Where(m => parentId is null ? rows.All(p => p.Id != m.FilialId) : m.FilialId == parentId))
            {
                // Example: a unit with Num 3 under a parent numbered "1.2" gets "1.2.3"; a top
                // unit with Num 4 gets "4".
                var fullNum = string.IsNullOrEmpty(path) ? $"{m.Num}" : $"{path}.{m.Num}";
                // IsLeaf is true when no row names this unit as its parent.
                records.Add(new FilialTreeDto(m.Id, fullNum, m.Name, parentId, m.IsCurrent, m.UserCount, m.DepartmentCount, m.PostCount, level, m.GlobalId)
                    { IsLeaf = rows.All(c => c.FilialId != m.Id) });
                AddChildren(m.Id, fullNum, level + 1);
            }
        }
        // Start at the top level with an empty prefix and depth 0.
        AddChildren(null, "", 0);
        return new DataTableResponseDto<FilialTreeDto>(records);
    }

    /// <inheritdoc />
    public async Task<bool> IsUserHasEditRightsOnFilialAsync(Guid id, string userName)
    {
        try
        {
            // The root data area is never editable, whatever rights the user holds.
            if (id == ReferenceKeys.DataArea.Root)
                return false;

            var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, id);
            // A missing rights record counts as a refusal, the same as Allowed being false.
            if (rights is null || !rights.Allowed)
                return false;

            return true;
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.SSYS, OperationType.Read, DebugLevel.ERROR
                , $"Проверка прав пользователя на редактирование структурной единицы {id}"
                , exp, userName);

            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Guid> GetFilialId(string name)
    {
        try
        {
            return await _repositoryManager.FilialRepository.GetIdAsync(name);
        }
        catch
        {
            // The exception is rethrown unchanged, so unlike the other methods nothing is written
            // to the system log here.
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<EntityResponseDto<NameDto?>> GetFilialHavingAccessSystemDataAsync()
    {
        try
        {
            var rec = await _repositoryManager.FilialRepository.GetFilialHavingAccessSystemDataAsync();
            // The "not found" exception is caught by this method's own catch, logged and rethrown.
            if (rec is null)
                throw new Exception("Запись не найдена");

            return new EntityResponseDto<NameDto?>(ServiceMapper.Mapper.Map<NameDto>(rec));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                 SubSystemType.SSYS, OperationType.Read, DebugLevel.ERROR
                 , "Получение структурной единицы со статусом «Доступ к системным данным»"
                 , exp);

            throw;
        }
    }

    /// <inheritdoc />
    public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetFilialsAsync(string term = "")
    {
        try
        {
            var data = await _repositoryManager.FilialRepository.GetFilialKeyNamesAsync(term);

            return new EntityResponseDto<IReadOnlyList<TextDto>>(ServiceMapper.Mapper.Map<List<TextDto>>(data));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.SSYS, OperationType.Read, DebugLevel.ERROR
                , "Получение списка структурных единиц"
                , exp);

            throw;
        }
    }

    /// <inheritdoc />
    public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetDataAreasAsync(string term = "")
    {
        try
        {
            // The first argument is passed as null here, while GetDepartmentsAsync passes the
            // caller's unit id in the same position.
            var data = await _repositoryManager.FilialRepository.GetKeyNamesAsync(null, term);

            return new EntityResponseDto<IReadOnlyList<TextDto>>(
                ServiceMapper.Mapper.Map<List<TextDto>>(data));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                 SubSystemType.SSYS, OperationType.Read, DebugLevel.ERROR
                 , "Получение списка областей данных"
                 , exp);

            throw;
        }
    }

    /// <inheritdoc />
    public async Task<EntityResponseDto<FilialDto?>> GetFilialAsync(Guid id)
    {
        try
        {
            var rec = await _repositoryManager.FilialRepository.GetFilialAsync(id);
            if (rec is null)
                throw new Exception("Запись не найдена");

            return new EntityResponseDto<FilialDto?>(ServiceMapper.Mapper.Map<FilialDto>(rec));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                 SubSystemType.SSYS, OperationType.Read, DebugLevel.ERROR
                 , $"Получение структурной единицы {id}"
                 , exp);

            throw;
        }
    }

    /// <inheritdoc />
    public async Task DeleteFilialAsync(Guid id, string userName)
    {
        try
        {
            // Fixed-key checks run first and need no database access; the root area and the
            // executive unit can never be deleted.
            if (id == ReferenceKeys.DataArea.Root)
                throw new Exception("Удаление корневой области данных запрещено");

            if (id == ReferenceKeys.DataArea.Ia)
                throw new Exception("Удаление структурной единицы типа «Исполнительный аппарат» запрещено");

            var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
            if (user is null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // Refuses when any unit names this one as its parent, so only childless units can be
            // removed.
            if (await _repositoryManager.FilialRepository.CountAsync(m => m.ParentId == id) != 0)
                throw new Exception("Удаление структурной единицы, имеющей дочерние единицы, запрещено");

            var rec = await _repositoryManager.FilialRepository.GetAsync(id);
            if (rec is null)
                throw new Exception("Структурная единица не найдена");

            // The unit holding the system-data access status cannot be removed.
            if (rec.IsCurrent)
                throw new Exception("Удаление структурной единицы со статусом «Доступ к системным данным» запрещено");

            // Prevents users from deleting the unit they belong to; users with no unit skip this
            // check.
            if (user.FilialId.HasValue && rec.Id == user.FilialId)
                throw new Exception("Удаление структурной единицы, к которой относится текущий пользователь, запрещено");

            // Dependent records are removed before the unit row; the calls run in sequence, so if
            // one throws, the later deletes and the unit removal are skipped while earlier ones
            // have already run.
            await _repositoryManager.GroupRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.ModuleRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.CourseRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.TestingRegulationRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.SectionRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.QuestionRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.SequenceTaskRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.ProgrammableTaskRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.TrainingRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.UserRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.PostRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.DepartmentRepository.DeleteByFilialIdAsync(id);
            await _repositoryManager.ProtocolRepository.DeleteByFilialIdAsync(id);
            // The unit itself is removed last, after everything that refers to it.
            await _repositoryManager.FilialRepository.DeleteAsync(rec);
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                 SubSystemType.SSYS, OperationType.Delete, DebugLevel.ERROR
                 , "Удаление структурной единицы"
                 , exp, userName);

            throw;
        }
    }

    /// <inheritdoc />
    public async Task AddFilialAsync(FilialDto? data, string userName)
    {
        try
        {
            // On creation the parent unit is required, unlike on update.
            if (data is null || string.IsNullOrEmpty(data.Name) || data.FilialId is null)
                throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

            // New units cannot be placed directly under the root data area.
            if (data.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception("Невозможно создать структурную единицу для вышестоящей структурной единицы типа «Корневая область данных»");

            var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
            if (user is null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // At most one unit may carry the system-data access status; the lookup only runs when
            // the new unit asks for it.
            if (data.IsCurrent && (await _repositoryManager.FilialRepository.GetFilialsHavingAccessSystemDataAsync()).Count > 0)
                throw new Exception("Создание нескольких структурных единиц со статусом «Доступ к системным данным» запрещено");

            // The rights record's profile name is stored as the author of the change.
            await _repositoryManager.FilialRepository.AddAsync(new Filial(
                data.Num
                , data.Name
                , data.City
                , data.FilialId
                , data.IPAccessToTesting
                , data.IsCurrent
                , user.ProfileName));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                 SubSystemType.SSYS, OperationType.Create, DebugLevel.ERROR
                 , "Создание структурной единицы"
                 , exp, userName);

            throw;
        }
    }

    /// <inheritdoc />
    public async Task UpdateFilialAsync(FilialDto? data, string userName)
    {
        try
        {
            if (data is null || string.IsNullOrEmpty(data.Name))
                throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

            if (data.Id == ReferenceKeys.DataArea.Root)
                throw new Exception("Редактирование корневой области данных запрещено");

            // The executive unit must stay without a parent.
            if (data.Id == ReferenceKeys.DataArea.Ia && data.FilialId.HasValue)
                throw new Exception("Невозможно изменить вышестоящую структурную единицу для структурной единицы типа «Исполнительный аппарат»");

            // A unit cannot be its own parent.
            if (data.FilialId.HasValue && data.FilialId.Value == data.Id)
                throw new Exception("Некорректно указана вышестоящая структурная единица");

            var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
            if (user is null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            var dbFilial = await _repositoryManager.FilialRepository.GetAsync(data.Id);
            if (dbFilial is null)
                throw new Exception("Запись не найдена");

            // Setting the status on this unit first clears it from whichever unit held it, keeping
            // it unique; removing it from the current holder is refused, so the status can only
            // move by setting it on another unit.
            if (data.IsCurrent && !dbFilial.IsCurrent)
                await _repositoryManager.FilialRepository.DeleteAccessSystemDataAttributeAsync();
            else if (!data.IsCurrent && dbFilial.IsCurrent)
                throw new Exception("Невозможно удалить статус «Доступ к системным данным»");

            // All editable fields are overwritten from the DTO, including the parent and the
            // status flag.
            dbFilial.Update(
                data.Num
                , data.Name
                , data.City
                , data.FilialId
                , data.IPAccessToTesting
                , data.IsCurrent
                , user.ProfileName);

            await _repositoryManager.FilialRepository.UpdateAsync(dbFilial);
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                 SubSystemType.SSYS, OperationType.Update, DebugLevel.ERROR
                 , $"Обновление структурной единицы  {data?.Id}"
                 , exp, userName);

            throw;
        }
    }

    /// <inheritdoc />
    public async Task<SimpleResponseDto<int>> GetNextFilialNumberAsync()
    {
        try
        {
            // The repository computes the number; it is returned without reserving it.
            return new SimpleResponseDto<int>(await _repositoryManager.FilialRepository.GetNextNumberAsync());
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                 SubSystemType.SSYS, OperationType.Read, DebugLevel.ERROR
                 , "Получение следующего номера структурной единицы"
                 , exp);

            throw;
        }
    }

    /// <inheritdoc />
    public async Task<FileDto> GetFilialReportAsync(string format, string template)
    {
        try
        {
            // Same Num-then-Name order as the tree view, so the report lists units in that order.
            var data = await _repositoryManager.FilialRepository.GetFilialsAsync(o => o.OrderBy(m => m.Num).ThenBy(x => x.Name));

            // Entities are mapped to DTOs; the generator builds the file content in the requested
            // format from the given template.
            var buffer = _reportGenerator.BuildFilialReport(ServiceMapper.Mapper.Map<IReadOnlyList<FilialDto>>(data), format, template);

            // The file name is fixed; the format string is passed along as given.
            return new FileDto("Структурные единицы", format, buffer);
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                 SubSystemType.SSYS, OperationType.Read, DebugLevel.ERROR
                 , "Экспорт справочника структурных единиц", exp);

            throw;
        }
    }

    /// <inheritdoc />
    public async Task SyncFilialsWithCorporateDataAsync(string userName)
    {
        // Stays empty until the run is registered, so the catch only marks an interaction log
        // entry as failed once a task id exists.
        var taskId = Guid.Empty;
        try
        {
            var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
            if (user is null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // Параметры подключения к корпоративному API по справочнику структурных единиц
            var iSetting = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.CS_ZUP);
            if (iSetting is null)
                throw new Exception("Не заданы параметры подключения к API ЦС «ЗУП»");

            taskId = Guid.NewGuid();

            // Connection parameters are taken from the stored interaction settings; a missing
            // endpoint is logged as an empty string.
            var connection = ServiceMapper.Mapper.Map<CsZupConfigDto>(iSetting);

            // Создание записи в журнале взаимодействия с корпоративными системами
            await _repositoryManager.InteractionLogRepository.AddAsync(new InteractionLog(
                taskId
                , ExternalSystemType.CS_ZUP.Description()
                , InteractionResultType.Run.Description()
                , connection.Endpoint ?? ""
                , "Синхронизация справочника структурных единиц с корпоративными данными"
                , user.ProfileName));

            // Получение данных из корпоративных систем
            var corporateData = await _corporateReferenceInteractionService.GetFilialsAsync(connection);
            // An empty corporate list changes no local unit, yet the run is still marked
            // completed.
            if (corporateData.Any())
            {
                var syncedFilials = new List<Filial>();
                var repo = await _repositoryManager.FilialRepository.GetAllAsync();
                foreach (var localFilial in repo)
                {
                    var updated = false;
                    // A local unit matches by corporate id or by name compared in upper case, and
                    // the first match wins; for example a local "Отдел кадров" with no id matches
                    // a corporate "ОТДЕЛ КАДРОВ".
                    var corpFilial = corporateData
                        .Where(x => x.Id == localFilial.GlobalId || x.Name.ToUpper() == localFilial.Name.ToUpper())
                        .FirstOrDefault();

                    if (corpFilial is not null)
                    {
                        // Links the local unit to the corporate id when it was matched only by
                        // name or carried a different id.
                        if (corpFilial.Id != localFilial.GlobalId)
                        {
                            localFilial.UpdateGlobalId(corpFilial.Id, user.ProfileName);
                            updated = true;
                        }

                        // Names are compared case-sensitively here, so in the example above the
                        // local name is replaced by the corporate spelling "ОТДЕЛ КАДРОВ".
                        if (corpFilial.Name != localFilial.Name)
                        {
                            localFilial.Update(corpFilial.Name, user.ProfileName);
                            updated = true;
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(localFilial.GlobalId))
                    {
                        localFilial.UpdateGlobalId(null, user.ProfileName);
                        updated = true;
                    }

                    if (updated)
                    {
                        syncedFilials.Add(localFilial);
                    }
                }

                // Only units that actually changed are written, in one batch call.
                await _repositoryManager.FilialRepository.UpdateAsync(syncedFilials);
            }

            // Reached only when every step succeeded.
            await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId, InteractionResultType.Completed);
        }
        catch (Exception exp)
        {
            // Records the failure on the interaction log entry before the general system-log
            // entry.
            if (taskId != Guid.Empty)
                await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, exp);

            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.SSYS, OperationType.Update, DebugLevel.ERROR
                , "Синхронизация справочника структурных единиц с корпоративными данными"
                , exp);

            throw;
        }
    }

    /// <inheritdoc />
    public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetDepartmentsAsync(Guid? filialId, string term = "")
    {
        try
        {
            // The unit id narrows the departments; the repository decides how null and the term
            // are applied.
            var data = await _repositoryManager.DepartmentRepository.GetKeyNamesAsync(filialId, term);

            return new EntityResponseDto<IReadOnlyList<TextDto>>(ServiceMapper.Mapper.Map<List<TextDto>>(data));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.SSYS, OperationType.Read, DebugLevel.ERROR
                , "Получение списка подразделений"
                , exp);

            throw;
        }
    }

    /// <summary>
    /// Builds the department filter from table search settings: a text condition chosen by
    /// search_param, an optional unit filter and a change-date range, all combined with And
    /// starting from an always-true predicate.
    /// </summary>
    private System.Linq.Expressions.Expression<Func<Department, bool>> GetDepartmentSearchPredicate(SearchTableDto search)
    {
        try
        {
            var predicate = PredicateBuilder.True<Department>();
            if (!string.IsNullOrEmpty(search.search_data))
            {
                // The search text is lowercased and trimmed in place, so the caller's search
                // object keeps the normalised value; the lambdas below read it through that object
                // when the query runs.
                search.search_data = search.search_data.ToLower().Trim();
                switch (search.search_param)
                {
                    // Mode 0 matches the text in the name or in the number's text form, so "12"
                    // also matches number 112.
                    case 0:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data)
                                                       || (m.Num.HasValue && m.Num.ToString()!.Contains(search.search_data)));
                        break;
                    case 1:
                        // Mode 1 needs an exact number; text that does not parse adds no condition
                        // at all, leaving the other filters to decide.
                        var num = 0;
                        if (!int.TryParse(search.search_data, out num))
                            break;

                        predicate = predicate.And(m => m.Num.HasValue && m.Num == num);
                        break;
                    case 2:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
                        break;
                    // Mode 3 searches the name of the user who last changed the record, skipping
                    // records without one; any other mode value adds no text condition.
                    case 3:
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged)
                                                       && m.UserHasChanged.ToLower().Contains(search.search_data));
                        break;

                }
            }

            // Applied regardless of whether search text was given.
            if (search.filialid.HasValue)
            {
                predicate = predicate.And(m => m.FilialId == search.filialid.Value);
            }

            // The date range on DateOfChange is added last, after the text and unit conditions.
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            return predicate;
        }
        catch
        {
            throw;
        }
    }
}
