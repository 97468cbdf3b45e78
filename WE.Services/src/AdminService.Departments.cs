/*
 * Handles the department reference book for the admin service: paged listing, autocomplete,
 * reading one record, create, update, bulk delete, next-number lookup, report export, the import
 * template and import from a file. Listing and export both pair a filter from
 * GetDepartmentSearchPredicate with the ordering function from GetDepartmentOrderPredicate. They
 * pass these with a skip/take window to the department repository and map the entities to table
 * DTOs. Write operations share one guard order: refuse the root data area, ask the user repository
 * whether the user may edit data of the target filial, and only then change records. Every public
 * method writes failures to the system log under the reference-books subsystem and rethrows the
 * same exception.
 */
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

namespace WE.Services;

internal sealed partial class AdminService : IAdminService
{
    #region ---=== Область подразделений ===---

    /// <summary>
    /// Функция, отвечающая за выбор сортировки, относительно запроса
    /// </summary>
    /// <param name="search">Параметры поиска</param>
    /// <returns>Функция, отвечающая за выбор сортировки</returns>
    private Func<IQueryable<Department>, IOrderedQueryable<Department>> GetDepartmentOrderPredicate(SearchTableDto search)
    {
        try
        {
            Func<IQueryable<Department>, IOrderedQueryable<Department>> by;
            // Only the exact string "asc" gives ascending order; any other value, including null
            // or "ASC", falls to the descending branch.
            switch (search.sord)
            {
                // Each case returns a lambda that wraps an OrderBy call around whatever query it
                // is given, so no sorting runs here. Example: sidx "userCount" sorts by the number
                // of linked users, and an unknown or null sidx sorts by DateOfChange.
                case "asc":
                    {
                        by = search.sidx switch
                        {
                            "num" => x => x.OrderBy(m => m.Num),
                            "name" => x => x.OrderBy(m => m.Name),
                            "filialName" => x => x.OrderBy(m => m.Filial.Name),
                            "userHasChanged" => x => x.OrderBy(m => m.UserHasChanged),
                            "userCount" => x => x.OrderBy(m => m.Users.Count()),
                            "curatorCount" => x => x.OrderBy(m => m.Users.Count(u => u.DepartmentCurator)),
                            _ => x => x.OrderBy(m => m.DateOfChange),
                        };
                        break;
                    }

                // Mirrors the ascending table column for column, so a column added above must also
                // be added here or it will silently sort by DateOfChange when descending.
                default:
                    {
                        by = search.sidx switch
                        {
                            "num" => x => x.OrderByDescending(m => m.Num),
                            "name" => x => x.OrderByDescending(m => m.Name),
                            "filialName" => x => x.OrderByDescending(m => m.Filial.Name),
                            "userHasChanged" => x => x.OrderByDescending(m => m.UserHasChanged),
                            "userCount" => x => x.OrderByDescending(m => m.Users.Count()),
                            "curatorCount" => x => x.OrderByDescending(m => m.Users.Count(u => u.DepartmentCurator)),
                            _ => x => x.OrderByDescending(m => m.DateOfChange),
                        };
                        break;
                    }
            }

            // The caller applies this function to the filtered query, after the filter and before
            // skip/take.
            return by;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Получение записей из справочника "Подразделения"
    /// </summary>
    /// <param name="search">Критерии фильтрации</param>
    /// <returns>Набор запрошенных записей справочника</returns>
    public async Task<DataTableResponseDto<DepartmentTableDto>> GetDepartmentsAsync(SearchTableDto search)
    {
        try
        {
            // The same filter feeds both the count and the page query, so totalRecords describes
            // exactly the rows that the paging walks through.
            Expression<Func<Department, bool>> predicate = GetDepartmentSearchPredicate(search);
            Func<IQueryable<Department>, IOrderedQueryable<Department>> orderBy = GetDepartmentOrderPredicate(search);

            var totalRecords = await _repositoryManager.DepartmentRepository.CountAsync(predicate);
            // Pages are rounded up, so 23 records with rows = 10 give 2.3, which becomes 3 pages.
            // Zero records short-circuit to 0 without dividing.
            var totalPages = totalRecords != 0 ? (int)Math.Ceiling((double)totalRecords / search.rows) : 0;

            // page is 1-based: page 3 with rows = 10 skips 20 records and takes the next 10.
            var departments = await _repositoryManager.DepartmentRepository.GetDepartmentsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

            // The response returns the page count, the requested page echoed back, the total count
            // and the mapped rows, in that order.
            return new(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<DepartmentTableDto>>(departments));
        }
        catch (Exception ex)
        {
            // The log write is awaited before the rethrow, so an exception thrown by the logging
            // call would replace the original one.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.NormReferences, OperationType.Read, DebugLevel.ERROR, 
                "Получение списка подразделений", ex);

            throw;
        }
    }

    /// <summary>
    /// Получение записей автозавершения
    /// </summary>
    /// <param name="search">Параметры поиска</param>
    /// <returns>Записи автозавершения при поиского подразделений</returns>
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetDepartmentAutocompleteRecordsAsync(SearchTableDto search)
    {
        try
        {
            // These defaults return distinct names sorted by name with no filter; the search_param
            // branches below may replace any of the three.
            Expression<Func<Department, string>> selector = x => x.Name;                                // выбор поля в запросе
            Expression<Func<Department, bool>> predicate = PredicateBuilder.True<Department>();         // условие выборки
            Func<IQueryable<Department>, IOrderedQueryable<Department>> by = x => x.OrderBy(m => m.Name);  // предикат сортировки

            // With a blank search_data the term stays empty, and an empty term matches every value
            // under Contains, so the autocomplete then lists values without text filtering.
            string term = "";

            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                // The term is lowercased and trimmed once here, and the Name comparisons lowercase
                // the column to match. Num comparisons use its digits, so case does not matter
                // there.
                term = search.search_data.ToLower().Trim();
            }

            // search_param selects the column being searched. A value other than 0 to 3 keeps the
            // Name selector and order and adds no text condition, so only the filial and date
            // filters apply.
            switch (search.search_param)
            {
                case 0:        // раздел "Общее"
                    {
                        // The general section matches the term in either the name or the number
                        // text but still returns names. A null Num is excluded from the number
                        // test by the explicit check.
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term) ||
                            (m.Num != null && m.Num.ToString()!.Contains(term)));
                        break;
                    }
                case 1:        // раздел "Код"
                    {
                        // The code section returns numbers as text and orders them numerically, so
                        // the term "12" matches 12, 112 and 120, listed in that order.
                        selector = x => x.Num.ToString()!;
                        by = x => x.OrderBy(m => m.Num);
                        predicate = predicate.And(m => m.Num != null && m.Num.ToString()!.Contains(term));
                        break;
                    }
                case 2:       // раздел "Наименование"
                    {
                        predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                        break;
                    }
                case 3:        // раздел "Пользователь"
                    {
                        // The user section suggests editor names and skips records whose
                        // UserHasChanged is null or empty.
                        selector = x => x.UserHasChanged!;
                        by = x => x.OrderBy(m => m.UserHasChanged);
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                    }
            }

            // фильтруем по структурной единице данных
            if (search.filialid is not null)
            {
                // The filial condition is added only when filialid is supplied; without it,
                // suggestions span all filials.
                predicate = predicate.And(m => m.FilialId == search.filialid.Value);
            }

            // Добавялем данные в условие выборки для дат начала и конца интервала
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            // The repository receives the combined filter, the ordering, the selected column and
            // the constant 15.
            var dbResponse = await _repositoryManager.DepartmentRepository.GetUniqueElementsAsync(predicate, by, selector, 15);
            return new(dbResponse);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.NormReferences, OperationType.Read, DebugLevel.ERROR,
                "Получение записей автозавершения при поиске подразделений", ex);

            throw;
        }
    }

    /// <summary>
    /// Получение записи из справочника "Подразделения"
    /// </summary>
    /// <param name="id">Ключ запрашиваемой записи</param>
    /// <returns>Запись из справочника "Подразделения"</returns>
    public async Task<EntityResponseDto<DepartmentDto>> GetDepartmentAsync(Guid id)
    {
        try
        {
            var department = await _repositoryManager.DepartmentRepository.GetDepartmentAsync(id);
            // A missing record becomes a generic exception. The catch below logs it with the
            // requested id and rethrows it.
            if (department is null)
            {
                throw new Exception("Запись не найдена");
            }

            return new(ServiceMapper.Mapper.Map<DepartmentDto>(department));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.NormReferences, OperationType.Read, DebugLevel.ERROR, $"Получение подразделения {id}", ex);

            throw;
        }
    }

    /// <summary>
    /// Удаление подразделений
    /// </summary>
    /// <param name="ids">Коллекция ключей подразделений, подлежащих удалению</param>
    /// <param name="userName">Имя пользователя</param>
    public async Task DeleteDepartmentsAsync(Guid[] ids, string userName)
    {
        try
        {
            // An empty key array is refused before any database work is done.
            if (ids.Length == 0)
            {
                throw new Exception("Полученный список ключей пуст");
            }

            // смотрим, принадлежат ли удаляемые записи к одной структурной единице данных
            var corpFilials = await _repositoryManager.DepartmentRepository.GetFilialIdsByEntityIdsAsync(ids);

            // Zero or several distinct filial ids are both refused. Rights are then checked
            // against exactly one filial, which also covers every record being deleted.
            if (corpFilials.Count() != 1)
            {
                throw new Exception("Операция множественного удаления доступна для записей, относящихся к одной структурной единице");
            }

            var filialId = corpFilials.ElementAt(0);
            // The root area is checked before the rights lookup, so even a user with rights there
            // cannot delete its departments.
            if (filialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Удаление подразделений корневой области данных запрещено");
            }

            // смотрим, может ли пользователь редактировать справочник для переданной корп. структуры
            var userRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
            // A missing rights record counts the same as an explicit denial.
            if (userRights is null || !userRights.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // удаляем записи
            await _repositoryManager.DepartmentRepository.DeleteAsync(ids);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.NormReferences, OperationType.Delete, DebugLevel.ERROR, "Удаление подразделений", ex, userName);

            throw;
        }
    }

    /// <summary>
    /// Добавление нового подразделения
    /// </summary>
    /// <param name="data">Данные регистрируемого подразделения</param>
    /// <param name="userName">Имя пользователя</param>
    public async Task AddDepartmentAsync(DepartmentDto data, string userName)
    {
        try
        {
            // Name is the only required field checked here; Num may be absent.
            if (data is null || string.IsNullOrEmpty(data.Name))
            {
                throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
            }

            // создание в корневой области данных запрещено
            if (data.FilialId == ReferenceKeys.DataArea.Root)
            {
                // This first check catches an explicit root id only. A null FilialId passes and is
                // resolved after the rights lookup.
                throw new Exception("Создание нового подразделения в корневой области данных запрещено");
            }

            // смотрим, может ли пользователь редактировать справочник для переданной корп. структуры
            var userRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, data.FilialId);
            // When FilialId is null, the rights lookup runs with null, and the result supplies the
            // filial used below.
            if (userRights is null || !userRights.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // The user's own filial becomes the target, so the root check has to be repeated
            // because the earlier check only saw null.
            if (data.FilialId is null)
            {
                data.FilialId = userRights.FilialId;
                if (data.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание нового подразделения в корневой области данных запрещено");
                }
            }

            // добавляем запись
            await _repositoryManager.DepartmentRepository.AddAsync(new Department(data.Num, data.Name, data.FilialId, userRights.ProfileName));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.NormReferences, OperationType.Create, DebugLevel.ERROR, "Создание нового подразделения", ex, userName);

            throw;
        }
    }

    /// <summary>
    /// Обновление подразделения
    /// </summary>
    /// <param name="data">Данные обновляемого подразделения</param>
    /// <param name="userName">Имя пользователя</param>
    public async Task UpdateDepartmentAsync(DepartmentDto data, string userName)
    {
        try
        {
            // Same validation as in creation, so a model without a name never reaches the
            // database.
            if (data is null || string.IsNullOrEmpty(data.Name))
            {
                throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
            }

            // редактирование корня запрещено
            if (data.FilialId == ReferenceKeys.DataArea.Root)
            {
                // The incoming FilialId is checked here, and the stored one is checked again after
                // loading, because the two can differ.
                throw new Exception("Редактирование параметров подразделения корневой области данных запрещено");
            }

            // The stored record, not the DTO, decides which filial the department belongs to.
            var dbDepartment = await _repositoryManager.DepartmentRepository.GetAsync(data.Id);
            if (dbDepartment is null)
            {
                throw new Exception("Запись не найдена");
            }

            // This check guards against a request that reports a non-root filial for a department
            // actually stored in the root area.
            if (dbDepartment.FilialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Редактирование параметров подразделения корневой области данных запрещено");
            }

            // Rights are checked against the stored filial, and Update below receives only Num,
            // Name and the profile name, so an update cannot move a department to another filial.
            var userRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbDepartment.FilialId);
            if (userRights is null || !userRights.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            dbDepartment.Update(data.Num, data.Name, userRights.ProfileName);
            await _repositoryManager.DepartmentRepository.UpdateAsync(dbDepartment);
        }
        catch (Exception ex)
        {
            // data?.Id is used because this catch also runs when data was null and the first guard
            // threw.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.NormReferences, OperationType.Update, DebugLevel.ERROR, $"Обновление подразделения {data?.Id}", ex, userName);

            throw;
        }
    }

    /// <summary>
    /// Получение следующего номера подразделения
    /// </summary>
    /// <param name="filialId">Ключ корпоративной структуры</param>
    /// <returns>Следующий элемент нумерации</returns>
    public async Task<SimpleResponseDto<int>> GetNextDepartmentNumberAsync(Guid? filialId)
    {
        try
        {
            // filialId is passed through as is, including null.
            return new(await _repositoryManager.DepartmentRepository.GetNextNumberAsync(filialId));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.NormReferences, OperationType.Read, DebugLevel.ERROR, "Получение следующего номера подразделения", ex);

            throw;
        }
    }

    /// <summary>
    /// Получение отчета по справочнику подразделений
    /// </summary>
    /// <param name="search">Критерии фильтрации</param>
    /// <param name="format">Формат отчета</param>
    /// <param name="template">Имя шаблона отчета</param>
    /// <returns>Объект описывающий файл</returns>
    public async Task<FileDto> GetDepartmentReportAsync(SearchTableDto search, string format, string template)
    {
        try
        {
            Expression<Func<Department, bool>> predicate = GetDepartmentSearchPredicate(search);
            Func<IQueryable<Department>, IOrderedQueryable<Department>> orderBy = GetDepartmentOrderPredicate(search);

            // The export uses the same skip/take window as the table, so page 2 with rows = 50
            // exports only records 51 to 100 of the filtered, sorted set.
            var departments = await _repositoryManager.DepartmentRepository.GetDepartmentsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
            var file = _reportGenerator.BuildDepartmentReport(ServiceMapper.Mapper.Map<IReadOnlyList<DepartmentTableDto>>(departments), format, template);

            // The file always carries the fixed title and the caller's format string; the report
            // body comes from the generator.
            return new("Подразделения", format, file);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.NormReferences, OperationType.Read, DebugLevel.ERROR, "Экспорт справочника подразделений", ex);

            throw;
        }
    }

    /// <summary>
    /// Получение шаблона для импорта подразделений из файла
    /// </summary>
    /// <returns>Файл с шаблоном</returns>
    public async Task<FileDto> GetDepartmentImportTemplateAsync()
    {
        try
        {
            var file = _reportGenerator.BuildDepartmentImportTemplate();

            // The template is always labelled with the ".csv" extension, whatever the generator
            // produces.
            return new("Шаблон импорта подразделений", ".csv", file);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.NormReferences, OperationType.Read, DebugLevel.ERROR, "Формирование шаблона импорта подразделений", ex);

            throw;
        }
    }

    /// <summary>
    /// Добавление записей в справочник "Подразделения" из файла
    /// </summary>
    /// <param name="ms">Файл с импортируемыми данными</param>
    /// <param name="filialId">Корпоративная структура</param>
    /// <param name="userName">Имя пользователя</param>
    /// <returns>Количество добавленных записей</returns>
    public async Task<int> ImportDepartmentsAsync(MemoryStream ms, Guid filialId, string userName)
    {
        try
        {
            // The root check comes first, so no rights lookup is made for the root area.
            if (filialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Создание новых подразделений в корневой области данных запрещено");
            }

            var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
            if (user is null || !user.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // Из переданного потока, получаем значения для импорта
            var importData = _reportGenerator.ParseDepartImportTemplate(ms);
            // An empty parse result returns 0 without reading existing names or numbers.
            if (importData.Count == 0)
            {
                return 0;
            }

            // список импортируемых подразделений
            var addDepartments = new List<Department>();

            // получаем список подразделений из БД
            var dbDepartmentsName = await _repositoryManager.DepartmentRepository.GetNamesAsync(filialId);

            // получаем следующий номер подразделения
            var curNumber = await _repositoryManager.DepartmentRepository.GetNextNumberAsync(filialId);

            // проходим по всем значениям из файла
            foreach (var line in importData)
            {
                // Blank or whitespace-only lines are skipped and do not consume a number.
                if (string.IsNullOrWhiteSpace(line)) 
                {
                    continue; 
                }

                // проверяем, что значения из файла нет в БД
                if (dbDepartmentsName.Where(m => m == line.Trim().ToLower()).FirstOrDefault() is null
                    && addDepartments.All(d => d.Name.Trim().ToLower() != line.Trim().ToLower()))
                {
                    // A line is added only if its trimmed, lowercased form is absent from the
                    // stored names and from lines already taken. The raw line is kept as the name,
                    // and numbering continues from the next free number. Example: next number 7
                    // with lines "Sales", " sales ", "HR" adds "Sales" as 7 and "HR" as 8.
                    addDepartments.Add(new(curNumber++, line, filialId, user.ProfileName));
                }
            }

            // если нечего добавлять, выводим 0
            if (addDepartments.Count == 0)
            {
                return 0;
            }

            // All new departments go to the repository in one call, after the whole file has been
            // checked.
            await _repositoryManager.DepartmentRepository.AddAsync(addDepartments);
            return addDepartments.Count();
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.NormReferences, OperationType.Create, DebugLevel.ERROR, "Создание новых подразделений путем импорта из файла", ex);

            throw;
        }
    }

    #endregion
}
