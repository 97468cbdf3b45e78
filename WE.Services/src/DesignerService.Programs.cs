/*
 * Program operations for the designer service: autocomplete, paged listing of programs open for
 * learning, single fetch, bulk delete with data-area rights checks, next number, report export, a
 * department lookup and per-type test item counts. Most queries start from
 * GetProgramViewRightPredicate, built from the requested filial and the user's own filial, extend
 * it with And, and hand the result to CourseRepository. Every method wraps its body in try/catch,
 * writes a ComponentDesigner error entry to SystemLogRepository and rethrows, so callers still
 * receive the original exception after it is logged.
 */
using System.Linq.Expressions;

using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{

    /// <summary>
    /// Returns at most 15 distinct strings for an autocomplete box. Which column is matched,
    /// returned and sorted depends on search_param; by default it is the program Name.
    /// </summary>
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetProgramAutocompleteRecordsAsync(SearchTableDto search, string userName)
    {
        try
        {
            // A blank search_data leaves term empty. Contains("") matches every row, so the caller
            // then gets the first 15 values allowed by view rights and the date range.
            string term = "";
            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                // The term is lowercased and trimmed, and each branch lowercases the column as
                // well, so matching ignores case. For example, " ABC " becomes "abc" and matches
                // the name "Abc course".
                term = search.search_data.ToLower().Trim();
            }

            Expression<Func<Program, string>> selector = x => x.Name;
            var filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            // The user's own filial is looked up first because the visibility predicate combines
            // it with the filial requested in the search.
            Expression<Func<Program, bool>> predicate = GetProgramViewRightPredicate(search.filialid, filialId);
            Func<IQueryable<Program>, IOrderedQueryable<Program>> orderBy = x => x.OrderBy(m => m.Name);

            // A search_param value that matches no case adds no text filter. Only view rights and
            // the date range apply, and Name stays the selector.
            switch (search.search_param)
            {
                case (int)ProgramSearchParams.Name_Num:
                    // Matches on either the name or the number text. Because && binds tighter than
                    // ||, the HasValue guard only governs the number half, so programs without a
                    // number can still match by name.
                    predicate = predicate.And(m => m.Name.ToLower().Contains(term) || m.Num.HasValue && m.Num.ToString().Contains(term));
                    break;
                case (int)ProgramSearchParams.Num:
                    // The value returned is the number as text, but ordering uses the numeric Num
                    // rather than that text.
                    selector = x => x.Num.ToString();
                    orderBy = x => x.OrderBy(m => m.Num);
                    predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));
                    break;
                case (int)ProgramSearchParams.Name:
                    predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                    break;
                case (int)ProgramSearchParams.Regulation:
                    selector = x => x.TestingRegulation.Name;
                    orderBy = x => x.OrderBy(m => m.TestingRegulation.Name);
                    // Programs without a testing regulation are excluded before the regulation
                    // name is read.
                    predicate = predicate.And(m => m.TestingRegulationId.HasValue && m.TestingRegulation.Name.ToLower().Contains(term));
                    break;
                case (int)ProgramSearchParams.Username:
                    selector = x => x.UserHasChanged;
                    orderBy = x => x.OrderBy(m => m.UserHasChanged);
                    // Only this method offers search by the user who last changed the program.
                    // Rows with a null or empty UserHasChanged are dropped first.
                    predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                    break;
            }

            // The DateOfChange range from dt_start and dt_end is added after the switch, so it
            // narrows every search mode.
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            // 15 is the cap on returned values. Program entities are read through
            // CourseRepository.
            var items = await _repositoryManager.CourseRepository.GetUniqueElementsAsync(predicate, orderBy, selector, 15);

            return new EntityResponseDto<IReadOnlyList<string>>(items);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение записей автозавершения при поиске учебных курсов",
                ex);

            // Plain throw keeps the original stack trace after logging.
            throw;
        }
    }

    /// <summary>
    /// Returns one page of programs marked AvailableForLearning, together with the page count and
    /// the total record count.
    /// </summary>
    public async Task<DataTableResponseDto<CourseTableDto>> GetPublicProgramsAsync(SearchTableDto search, string userName)
    {
        try
        {
            var filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            Expression<Func<Program, bool>> predicate = GetProgramViewRightPredicate(search.filialid, filialId);
            // The search and order helpers come from the same class and are shared with the report
            // export.
            predicate = predicate.And(GetProgramSearchPredicate(search));
            predicate = predicate.And(x => x.AvailableForLearning);

            Func<IQueryable<Program>, IOrderedQueryable<Program>> orderBy = GetProgramOrderPredicate(search);

            // The total is counted with the same predicate before paging, so the page count
            // reflects every match and not just this page.
            int totalRecords = await _repositoryManager.CourseRepository.CountAsync(predicate);

            // The page count is rounded up, so 41 records at 20 rows give ceil(2.05) = 3. Zero
            // records yield 0 pages without dividing.
            int totalPages = totalRecords != 0
                ? (int)Math.Ceiling(totalRecords / (double)search.rows)
                : 0;

            // Pages are 1-based: page 3 with 20 rows skips 40 records and takes 20.
            var programs = await _repositoryManager.CourseRepository.GetCoursesAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

            // The requested page number is echoed back unchanged, even when it exceeds totalPages.
            return new DataTableResponseDto<CourseTableDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<CourseTableDto>>(programs));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение списка учебных курсов",
                ex);

            throw;
        }
    }

    /// <summary>
    /// Public variant of autocomplete. It is restricted to AvailableForLearning, has no Username
    /// mode and applies no DateOfChange filter.
    /// </summary>
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetPublicProgramAutocompleteRecordsAsync(SearchTableDto search, string userName)
    {
        try
        {
            string term = "";
            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                term = search.search_data.ToLower().Trim();
            }

            Expression<Func<Program, string>> selector = x => x.Name;
            var filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            Expression<Func<Program, bool>> predicate = GetProgramViewRightPredicate(search.filialid, filialId);
            // The availability filter is added before the switch, so every search mode keeps it.
            predicate = predicate.And(x => x.AvailableForLearning);
            Func<IQueryable<Program>, IOrderedQueryable<Program>> orderBy = x => x.OrderBy(m => m.Name);

            switch (search.search_param)
            {
                case (int)ProgramSearchParams.Name_Num:
                    predicate = predicate.And(m => m.Name.ToLower().Contains(term) || m.Num.HasValue && m.Num.ToString().Contains(term));
                    break;
                case (int)ProgramSearchParams.Num:
                    selector = x => x.Num.ToString();
                    orderBy = x => x.OrderBy(m => m.Num);
                    predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));
                    break;
                case (int)ProgramSearchParams.Name:
                    predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                    break;
                case (int)ProgramSearchParams.Regulation:
                    selector = x => x.TestingRegulation.Name;
                    orderBy = x => x.OrderBy(m => m.TestingRegulation.Name);
                    predicate = predicate.And(m => m.TestingRegulationId.HasValue && m.TestingRegulation.Name.ToLower().Contains(term));
                    break;
            }

            var items = await _repositoryManager.CourseRepository.GetUniqueElementsAsync(predicate, orderBy, selector, 15);

            return new EntityResponseDto<IReadOnlyList<string>>(items);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение записей автозавершения при поиске общедоступных учебных курсов",
                ex);

            throw;
        }
    }

    /// <summary>
    /// Loads one program by id. A missing record raises an exception that is logged with the id and
    /// rethrown.
    /// </summary>
    public async Task<EntityResponseDto<CourseTableDto>> GetProgramAsync(Guid id)
    {
        try
        {
            var program = await _repositoryManager.CourseRepository.GetCourseAsync(id);
            if (program == null)
            {
                throw new Exception("Запись не найдена");
            }

            return new EntityResponseDto<CourseTableDto>(ServiceMapper.Mapper.Map<CourseTableDto>(program));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Read,
                DebugLevel.ERROR,
                $"Получение учебного курса {id}",
                ex);

            throw;
        }
    }

    /// <summary>
    /// Deletes several programs at once, but only after checking that they all belong to one
    /// deletable data area the user may edit.
    /// </summary>
    public async Task<IReadOnlyList<CourseDto>> DeleteProgramsAsync(Guid[] ids, string userName)
    {
        try
        {
            // An empty key array is rejected before any database access.
            if (ids.Length == 0)
            {
                throw new ArgumentException("Полученный список ключей пуст");
            }

            var programs = await _repositoryManager.CourseRepository.GetCoursesAsync(ids);
            if (programs.Count == 0)
            {
                throw new Exception("Записи не найдены");
            }

            // All loaded programs must share a single FilialId, with null counting as one group,
            // so that a single rights check covers the whole batch.
            if (programs.GroupBy(m => m.FilialId).Count() != 1)
            {
                throw new Exception("Операция множественного удаления доступна для записей, относящихся к одной области данных");
            }

            //проверка доступа
            var filialId = programs[0].FilialId;
            // Programs in the root data area can never be deleted, whatever the user's rights.
            if (filialId.HasValue && filialId.Value == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Удаление учебных курсов корневой области данных запрещено");
            }

            var rightToEdit = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
            // A null rights result is treated the same as a denial.
            if (rightToEdit == null || !rightToEdit.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // Deletion runs only after every check above has passed, so a failed check deletes
            // nothing.
            await _repositoryManager.CourseRepository.DeleteAsync(ids);

            // The result is mapped from the entities loaded before deletion, so the caller
            // receives the data of the removed records.
            return ServiceMapper.Mapper.Map<IReadOnlyList<CourseDto>>(programs);
        }
        catch (Exception ex)
        {
            // Unlike the read operations, the delete log entry also records the user name.
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Delete,
                DebugLevel.ERROR,
                "Удаление учебного курса",
                ex,
                userName);

            throw;
        }
    }

    /// <summary>
    /// The next free program number is computed by the repository; filialId may be null.
    /// </summary>
    public async Task<SimpleResponseDto<int>> GetNextProgramNumberAsync(Guid? filialId)
    {
        try
        {
            int number = await _repositoryManager.CourseRepository.GetNextNumberAsync(filialId);

            return new SimpleResponseDto<int>(number);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение следующего номера учебного курса",
                ex);

            throw;
        }
    }

    /// <summary>
    /// Exports the same filter and order as the listing, but without the AvailableForLearning
    /// restriction. Only the current page (skip and take from page and rows) is included in the
    /// report.
    /// </summary>
    public async Task<FileDto> GetProgramReportAsync(SearchTableDto search, string userName, string format, string template)
    {
        try
        {
            var filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            Expression<Func<Program, bool>> predicate = GetProgramViewRightPredicate(search.filialid, filialId);
            predicate = predicate.And(GetProgramSearchPredicate(search));
            Func<IQueryable<Program>, IOrderedQueryable<Program>> orderBy = GetProgramOrderPredicate(search);
            var components = await _repositoryManager.CourseRepository.GetCoursesAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

            // The format and template are passed through to the report generator, and the file
            // gets a fixed title.
            byte[] buffer = _reportGenerator.BuildProgramReport(ServiceMapper.Mapper.Map<IReadOnlyList<CourseTableDto>>(components), format, template);

            return new FileDto("Учебные курсы", format, buffer);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Read,
                DebugLevel.ERROR,
                "Экспорт справочника учебных курсов",
                ex);

            throw;
        }
    }

    /// <summary>
    /// Maps the programs the repository returns for the given ids; no rights filter is applied
    /// here.
    /// </summary>
    public async Task<IReadOnlyList<CourseDto>> GetProgramsHaveDepartmentAsync(Guid[] ids)
    {
        try
        {
            var programs = await _repositoryManager.CourseRepository.GetCoursesHaveDepartmentAsync(ids);

            return ServiceMapper.Mapper.Map<IReadOnlyList<CourseDto>>(programs);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение списка учебных курсов, которым назначены ответственные за актуальность структурные подразделения",
                ex);

            throw;
        }
    }

    /// <summary>
    /// Sums total and in-test item counts per library component type for one program.
    /// </summary>
    public async Task<EntityResponseDto<CourseTestItemDataDto>> ProgramTestItemCountInfoAsync(Guid programid)
    {
        try
        {
            //список элементов библиотек (тесты, последовательности, программируемые задачи, ПК-тренажеры)
            List<ComponentType> types = new List<ComponentType>
            {
                ComponentType.Theory,
                ComponentType.SequenceTask,
                ComponentType.CalculationTask,
                ComponentType.Training
            };

            // Only modules of the four listed component types are loaded.
            var modules = await _repositoryManager.ModuleRepository.GetModulesTestingDataAsync(programid, types);

            var info = new CourseTestItemDataDto();

            // Modules are grouped by name and component type, and the units of all modules in a
            // group are flattened into one list.
            foreach (var group in modules.GroupBy(x => new { key = x.Name, x.ComponentType }))
            {
                var units = group.SelectMany(x => x.Components).ToList();
                // The class's grouping helper runs on the combined units before their counts are
                // read.
                _groupedModuleUnitBaseInfo(units);
                // Index 0 accumulates TotalItemCount and index 1 accumulates ItemsInTest. For
                // example, two theory units with 10/3 and 5/2 give [15, 5]. CalculationTask counts
                // go into ProgrammableTaskTestItemCount.
                switch (group.Key.ComponentType)
                {
                    case ComponentType.Theory:
                        foreach (var unit in units)
                        {
                            info.TheoryTestItemCount[0] += unit.TotalItemCount;
                            info.TheoryTestItemCount[1] += unit.ItemsInTest;
                        }
                        break;
                    case ComponentType.Training:
                        foreach (var unit in units)
                        {
                            info.TrainingTestItemCount[0] += unit.TotalItemCount;
                            info.TrainingTestItemCount[1] += unit.ItemsInTest;
                        }
                        break;
                    case ComponentType.SequenceTask:
                        foreach (var unit in units)
                        {
                            info.SequenceTaskTestItemCount[0] += unit.TotalItemCount;
                            info.SequenceTaskTestItemCount[1] += unit.ItemsInTest;
                        }
                        break;
                    case ComponentType.CalculationTask:
                        foreach (var unit in units)
                        {
                            info.ProgrammableTaskTestItemCount[0] += unit.TotalItemCount;
                            info.ProgrammableTaskTestItemCount[1] += unit.ItemsInTest;
                        }
                        break;
                }
            }

            // Types with no matching modules keep whatever initial values CourseTestItemDataDto
            // gives them.
            return new EntityResponseDto<CourseTestItemDataDto>(info);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Read,
                DebugLevel.ERROR,
                "Получение общего количества и количества элементов, выбранных в тест по учебному курсу",
                ex);

            throw;
        }
    }
}
