/*
 * Builds one page of a module's components for a data table. The module's component type decides
 * which repository is read, and the entities are mapped to one ModuleComponentDto shape. Rows that
 * share a non-empty Grp are folded into a summary row. Text search, an optional date range,
 * sorting and paging are then applied in that order to an in-memory list. Any failure, including
 * an unknown type, is written to the system log and rethrown.
 */
using AutoMapper;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {

        /// <summary>
        /// Returns totalPages, the requested page number, the row count after all filters, and only
        /// the rows of that page.
        /// </summary>
        public async Task<DataTableResponseDto<ModuleComponentDto>> GetModuleGroupedUnitsAsync(SearchTableDto search, Guid moduleId)
        {
            try
            {
                // The module's stored component type chooses the source; each case below replaces
                // the empty list with the mapped entities.
                var type = await _repositoryManager.ModuleRepository.GetComponentTypeAsync(moduleId);
                var tempLst = new List<ModuleComponentDto>();
                switch (type)
                {
                    case ComponentType.Theory:
                        {
                            var moduleDocuments = await _repositoryManager.ModuleDocumentRepository
                                .GetModuleDocumentsAsync(moduleId);
                            tempLst = ServiceMapper.Mapper.Map<List<ModuleComponentDto>>(moduleDocuments);
                            break;
                        }
                    case ComponentType.Training:
                        {
                            var moduleTraining = await _repositoryManager.ModuleTrainingRepository
                                .GetModuleTrainingsAsync(moduleId);
                            tempLst = ServiceMapper.Mapper.Map<List<ModuleComponentDto>>(moduleTraining);
                            break;
                        }
                    case ComponentType.SequenceTask:
                        {
                            var moduleSequenceTasks = await _repositoryManager.ModuleSequenceTaskRepository
                                .GetModuleSequenceTasksAsync(moduleId);
                            tempLst = ServiceMapper.Mapper.Map<List<ModuleComponentDto>>(moduleSequenceTasks);
                            break;
                        }
                    case ComponentType.CalculationTask:
                        {
                            var moduleProgrammableTasks = await _repositoryManager.ModuleProgrammableTaskRepository
                                .GetModuleProgrammableTasksAsync(moduleId);
                            tempLst = ServiceMapper.Mapper.Map<List<ModuleComponentDto>>(moduleProgrammableTasks);
                            break;
                        }
                    // Any type outside these four stops the call here; the catch block logs it
                    // before it reaches the caller.
                    default:
                        throw new Exception("Не удалось определить тип компонентов модуля");
                }

                // For each non-empty Grp, appends one summary row. Its name fields carry the group
                // name and its TotalItemCount is the sum over the group. Its ItemsInTest,
                // UserHasChanged and DateOfChange come from the group's first row. For example,
                // rows A and B in group "X" with totals 3 and 5 give a summary "X" with 8 and A's
                // other values.
                tempLst.AddRange(tempLst.Where(m => !string.IsNullOrEmpty(m.Grp)).GroupBy(m => m.Grp)
                    .Select(m => new { First = m.FirstOrDefault(), TotalItemCount = m.Sum(i => i.TotalItemCount) })
                    .Select(m => new ModuleComponentDto(Guid.NewGuid(), null, m.First.Grp, false, null, null, m.First.Grp,
                        m.First.ItemsInTest, m.TotalItemCount, m.First.UserHasChanged, m.First.DateOfChange)));
                // Keeps rows with no Grp plus rows whose ComponentId is Guid.Empty, so grouped
                // member rows carrying a real ComponentId drop out and only their summary can
                // remain.
                tempLst = tempLst.Where(m => m.ComponentId == Guid.Empty || string.IsNullOrEmpty(m.Grp)).ToList();

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // The normalized text is written back into the caller's search object, so the
                    // filters below compare against the lowered, trimmed value.
                    search.search_data = search.search_data.ToLower().Trim();
                    switch (search.search_param)
                    {
                        //Номер и наименование
                        case 0:
                            {
                                // Num is matched as a substring of its text form, so "1" matches
                                // 1, 10 and 21; Name is compared case-insensitively by lowering it
                                // against the lowered search text.
                                tempLst = tempLst.Where(m =>
                                    (m.Num is not null && m.Num.ToString()!.Contains(search.search_data!)) ||
                                    m.Name.ToLower().Contains(search.search_data!)).ToList();
                                break;
                            }
                        //Номер
                        case 1:
                            // Non-numeric text leaves the list unfiltered rather than emptying it;
                            // search_param values outside 0 to 4 also filter nothing.
                            if (int.TryParse(search.search_data, out var num))
                            {
                                tempLst = tempLst.Where(m => m.Num == num).ToList();
                            }

                            break;
                        //Наименование 
                        case 2:
                            tempLst = tempLst.Where(m => m.Name.ToLower().Contains(search.search_data!)).ToList();
                            break;
                        //Филиал  
                        case 3:
                            tempLst = tempLst.Where(m =>
                                !string.IsNullOrEmpty(m.FilialName) &&
                                m.FilialName.ToLower().Contains(search.search_data!)).ToList();
                            break;
                        //Пользователь, который изменил данные
                        case 4:
                            tempLst = tempLst.Where(m =>
                                !string.IsNullOrEmpty(m.UserHasChanged) &&
                                m.UserHasChanged.ToLower().Contains(search.search_data!)).ToList();
                            break;
                    }
                }

                DateTime? dtStart = null;
                // Missing or unparsable bounds count as absent; parsing follows DateTime.TryParse
                // with the current culture.
                if (!string.IsNullOrEmpty(search.dt_start) && DateTime.TryParse(search.dt_start, out var dtTemp))
                {
                    dtStart = dtTemp;
                }

                DateTime? dtEnd = null;
                if (!string.IsNullOrEmpty(search.dt_end) && DateTime.TryParse(search.dt_end, out dtTemp))
                {
                    dtEnd = dtTemp;
                }

                // Both bounds are inclusive; with only one bound set, only that side is checked.
                if (dtStart.HasValue && dtEnd.HasValue)
                {
                    tempLst = tempLst.Where(x => x.DateOfChange.CompareTo(dtStart.Value) >= 0 &&
                                                 x.DateOfChange.CompareTo(dtEnd.Value) <= 0).ToList();
                }
                else if (dtStart.HasValue && !dtEnd.HasValue)
                {
                    tempLst = tempLst.Where(x => x.DateOfChange.CompareTo(dtStart.Value) >= 0).ToList();
                }
                else if (dtEnd.HasValue && !dtStart.HasValue)
                {
                    tempLst = tempLst.Where(x => x.DateOfChange.CompareTo(dtEnd.Value) <= 0).ToList();
                }

                var totalRows = tempLst.Count;
                // Counted after filtering but before paging; for example 45 rows at 20 per page
                // give Ceiling(2.25) = 3 pages, and zero rows give 0 pages.
                var totalPages = totalRows > 0 ? (int)Math.Ceiling(totalRows / (double)search.rows) : 0;

                // Only the exact string "asc" sorts ascending; any other sord value, null
                // included, sorts descending.
                if (search.sord == "asc")
                {
                    // An unrecognized or null sidx falls back to ordering by DateOfChange.
                    tempLst = search.sidx switch
                    {
                        "num" => tempLst.OrderBy(m => m.Num).ToList(),
                        "name" => tempLst.OrderBy(m => m.Name).ToList(),
                        "filialName" => tempLst.OrderBy(m => m.FilialName).ToList(),
                        "internal" => tempLst.OrderBy(m => m.Internal).ToList(),
                        "totalItemCount" => tempLst.OrderBy(m => m.TotalItemCount).ToList(),
                        "itemsInTest" => tempLst.OrderBy(m => m.ItemsInTest).ToList(),
                        "userHasChanged" => tempLst.OrderBy(m => m.UserHasChanged).ToList(),
                        _ => tempLst.OrderBy(m => m.DateOfChange).ToList(),
                    };
                }
                else
                {
                    tempLst = search.sidx switch
                    {
                        "num" => tempLst.OrderByDescending(m => m.Num).ToList(),
                        "name" => tempLst.OrderByDescending(m => m.Name).ToList(),
                        "filialName" => tempLst.OrderByDescending(m => m.FilialName).ToList(),
                        "internal" => tempLst.OrderByDescending(m => m.Internal).ToList(),
                        "totalItemCount" => tempLst.OrderByDescending(m => m.TotalItemCount).ToList(),
                        "itemsInTest" => tempLst.OrderByDescending(m => m.ItemsInTest).ToList(),
                        "userHasChanged" => tempLst.OrderByDescending(m => m.UserHasChanged).ToList(),
                        _ => tempLst.OrderByDescending(m => m.DateOfChange).ToList(),
                    };
                }

                // page is 1-based: page 3 with 20 rows skips 40 and takes up to 20, so the 45-row
                // example returns 5 rows.
                return new DataTableResponseDto<ModuleComponentDto>(totalPages, search.page, totalRows,
                    tempLst.Skip((search.page - 1) * search.rows).Take(search.rows).ToList());
            }
            catch (Exception exception)
            {
                // Logs under the designer subsystem as a read error, then the bare throw rethrows
                // the original exception with its stack trace intact.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                    OperationType.Read, DebugLevel.ERROR, "Получение списка сгруппированных компонентов модуля",
                    exception, null);
                throw;
            }
        }
    }
}
