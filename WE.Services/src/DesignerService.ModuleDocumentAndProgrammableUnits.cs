/*
 * Builds filtered, sorted and paged table data for the programmable tasks and documents included
 * in a module, and routes autocomplete lookups by the module's component type. For each kind, a
 * predicate builder and an order builder turn a SearchTableDto into a filter expression and a
 * sorting function. The matching Get...UnitsAsync method passes both to the repository, counting
 * first and then fetching one page, and maps the rows to ModuleComponentDto. The predicate
 * builders lowercase and trim search_data on the caller's SearchTableDto itself, so that object
 * carries the normalized text afterwards.
 */
using AutoMapper;
using System.Linq.Expressions;
using WE.Common.Extensions;
using WE.Domain.Core;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.ICorporateReferenceInteraction.Models;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Starts from an always-true predicate and ANDs on the module filter, at most one text
        /// filter chosen by search_param, and a DateOfChange range, so results stay limited to
        /// moduleId whatever the search text.
        /// </summary>
        private Expression<Func<ModuleProgrammableTask, bool>> GetModuleProgrammableTaskUnitsSearchPredicate(SearchTableDto search, Guid moduleId)
        {
            try
            {
                Expression<Func<ModuleProgrammableTask, bool>> predicate = PredicateBuilder.True<ModuleProgrammableTask>();//Условие для поиска

                predicate = predicate.And(m => m.ModuleId == moduleId);

                // Null or empty search text adds no text filter, so only the module and date
                // conditions apply.
                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // Normalizes in place so the lambdas below, which read search.search_data,
                    // compare lowercase trimmed text with lowercased columns. Whitespace-only text
                    // passes the check above and becomes empty here, so Contains then matches
                    // every non-null value.
                    search.search_data = search.search_data.ToLower().Trim();
                    // search_param picks the column: 0 is number or name, 1 is exact number, 2 is
                    // name, 3 is filial name and 4 is last editor. Any other value adds no text
                    // filter.
                    switch (search.search_param)
                    {
                        case 0:
                            // Example: text "12" matches a task numbered 112 through its number
                            // string, or one named "Step 12" through its name.
                            predicate = predicate.And(m => ((m.ProgrammableTask.Num.HasValue && m.ProgrammableTask.Num.ToString().Contains(search.search_data)) || m.ProgrammableTask.Name.ToLower().Contains(search.search_data)));
                            break;
                        case 1:
                            // Non-numeric text such as "abc" adds no filter at all, so the search
                            // returns every task in the module within the date range rather than
                            // none.
                            if (int.TryParse(search.search_data, out int num))
                                predicate = predicate.And(m => (m.ProgrammableTask.Num.HasValue && m.ProgrammableTask.Num == num));
                            break;
                        case 2:
                            predicate = predicate.And(m => (m.ProgrammableTask.Name.ToLower().Contains(search.search_data)));
                            break;
                        case 3:
                            // Tasks without a filial never match this search.
                            predicate = predicate.And(m => (m.ProgrammableTask.FilialId.HasValue && m.ProgrammableTask.Filial.Name.ToLower().Contains(search.search_data)));
                            break;
                        case 4:
                            // Rows with a null or empty UserHasChanged are excluded before the
                            // substring test.
                            predicate = predicate.And(m => (!string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data)));
                            break;
                    }
                }

                // The date range is applied whether or not text was given. dt_start and dt_end go
                // unchanged to WhereDateBetween on DateOfChange.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicate;
            }
            catch (Exception ex)
            {
                // throw; rethrows the caught exception unchanged, so callers see the original
                // stack trace.
                throw;
            }
        }

        /// <summary>
        /// Maps sidx to a sort key and sord to a direction. sord must equal "asc" exactly for
        /// ascending, so null, "desc" and "ASC" all sort descending.
        /// </summary>
        private Func<IQueryable<ModuleProgrammableTask>, IOrderedQueryable<ModuleProgrammableTask>> GetModuleProgrammableTaskUnitsOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<ModuleProgrammableTask>, IOrderedQueryable<ModuleProgrammableTask>> orderBy = null;

                if (search.sord == "asc")
                {
                    switch (search.sidx)
                    {
                        case "num": orderBy = x => x.OrderBy(u => u.ProgrammableTask.Num); break;
                        case "name": orderBy = x => x.OrderBy(u => u.ProgrammableTask.Name); break;
                        case "filialName": orderBy = x => x.OrderBy(u => u.ProgrammableTask.Filial.Name); break;
                        case "internal": orderBy = x => x.OrderBy(u => u.ProgrammableTask.Internal); break;
                        // Items are counted by the options of the task.
                        case "totalItemCount": orderBy = x => x.OrderBy(u => u.ProgrammableTask.Options.Count); break;
                        case "userHasChanged": orderBy = x => x.OrderBy(u => u.UserHasChanged); break;
                        // An unknown or null sidx falls back to DateOfChange, so each branch
                        // always returns an ordering.
                        default: orderBy = x => x.OrderBy(u => u.DateOfChange); break;
                    }
                }
                else
                {
                    switch (search.sidx)
                    {
                        case "num": orderBy = x => x.OrderByDescending(u => u.ProgrammableTask.Num); break;
                        case "name": orderBy = x => x.OrderByDescending(u => u.ProgrammableTask.Name); break;
                        case "filialName": orderBy = x => x.OrderByDescending(u => u.ProgrammableTask.Filial.Name); break;
                        case "internal": orderBy = x => x.OrderByDescending(u => u.ProgrammableTask.Internal); break;
                        case "totalItemCount": orderBy = x => x.OrderByDescending(u => u.ProgrammableTask.Options.Count); break;
                        case "userHasChanged": orderBy = x => x.OrderByDescending(u => u.UserHasChanged); break;
                        default: orderBy = x => x.OrderByDescending(u => u.DateOfChange); break;
                    }
                }

                return orderBy;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Counts with the same predicate that the page query uses, so totalRecords and totalPages
        /// describe the filtered set, not the whole module.
        /// </summary>
        private async Task<DataTableResponseDto<ModuleComponentDto>> GetModuleProgrammableTaskUnitsAsync(SearchTableDto search, Guid moduleId)
        {
            try
            {
                Expression<Func<ModuleProgrammableTask, bool>> predicate = GetModuleProgrammableTaskUnitsSearchPredicate(search, moduleId);

                Func<IQueryable<ModuleProgrammableTask>, IOrderedQueryable<ModuleProgrammableTask>> orderBy = GetModuleProgrammableTaskUnitsOrderPredicate(search);

                int totalRecords = await _repositoryManager.ModuleProgrammableTaskRepository.CountAsync(predicate);
                // Example: 45 records with rows of 20 gives Ceiling(2.25) = 3 pages. A zero count
                // short-circuits to 0 pages without dividing.
                int totalPages = totalRecords == 0 ? 0 : (int)Math.Ceiling((double)totalRecords / search.rows);

                // page is 1-based: page 3 with rows of 20 skips 40 records and takes 20. The count
                // and the page fetch are separate queries.
                var programmableTasks = await _repositoryManager.ModuleProgrammableTaskRepository.GetModuleProgrammableTasksAsync(
                    predicate, orderBy, (search.page - 1) * search.rows, search.rows);

                // The response echoes the requested page number even when it is past totalPages.
                return new DataTableResponseDto<ModuleComponentDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(programmableTasks));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Follows the same steps as the programmable-task predicate for ModuleDocument, but case 3
        /// reaches the filial through the document's section.
        /// </summary>
        private Expression<Func<ModuleDocument, bool>> GetModuleDocumentUnitsSearchPredicate(SearchTableDto search, Guid moduleId)
        {
            try
            {
                Expression<Func<ModuleDocument, bool>> predicate = PredicateBuilder.True<ModuleDocument>();//Условие для поиска

                predicate = predicate.And(m => m.ModuleId == moduleId);

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    search.search_data = search.search_data.ToLower().Trim();
                    switch (search.search_param)
                    {
                        case 0:
                            // Same two-way match as the task search, on the document's number
                            // string or its name.
                            predicate = predicate.And(m => ((m.Document.Num.HasValue && m.Document.Num.ToString().Contains(search.search_data)) || m.Document.Name.ToLower().Contains(search.search_data)));
                            break;
                        case 1:
                            // Text that does not parse as an int leaves the number filter off.
                            if (int.TryParse(search.search_data, out int num))
                                predicate = predicate.And(m => (m.Document.Num.HasValue && m.Document.Num == num));
                            break;
                        case 2:
                            predicate = predicate.And(m => (m.Document.Name.ToLower().Contains(search.search_data)));
                            break;
                        case 3:
                            // A document matches only if it has a section, that section has a
                            // filial, and the filial's name contains the text.
                            predicate = predicate.And(m => (m.Document.SectionId.HasValue && m.Document.Section.FilialId.HasValue && m.Document.Section.Filial.Name.ToLower().Contains(search.search_data)));
                            break;
                        case 4:
                            predicate = predicate.And(m => (!string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data)));
                            break;
                    }
                }

                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicate;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Supports the task sort keys plus sectionName and totalQuestionCount. The ascending and
        /// descending branches list the same keys, so a key added to one needs a counterpart in the
        /// other.
        /// </summary>
        private Func<IQueryable<ModuleDocument>, IOrderedQueryable<ModuleDocument>> GetModuleDocumentUnitsOrderPredicate(SearchTableDto search, Guid moduleId)
        {
            try
            {
                Func<IQueryable<ModuleDocument>, IOrderedQueryable<ModuleDocument>> orderBy = null;

                if (search.sord == "asc")
                {
                    switch (search.sidx)
                    {
                        case "num": orderBy = x => x.OrderBy(u => u.Document.Num); break;
                        case "name": orderBy = x => x.OrderBy(u => u.Document.Name); break;
                        case "filialName": orderBy = x => x.OrderBy(u => u.Document.Section.Filial.Name); break;
                        case "sectionName": orderBy = x => x.OrderBy(u => u.Document.Section.Name); break;
                        case "internal": orderBy = x => x.OrderBy(u => u.Document.Internal); break;
                        case "totalQuestionCount": orderBy = x => x.OrderBy(u => u.Document.ModuleQuestions.Count(q => q.ModuleId == u.ModuleId)); break;
                        // The item count is the number of the document's questions in the module,
                        // the same as totalQuestionCount.
                        case "totalItemCount": orderBy = x => x.OrderBy(u => u.Document.ModuleQuestions.Count(q => q.ModuleId == u.ModuleId)); break;
                        case "userHasChanged": orderBy = x => x.OrderBy(u => u.UserHasChanged); break;
                        default: orderBy = x => x.OrderBy(u => u.DateOfChange); break;
                    }
                }
                else
                {
                    switch (search.sidx)
                    {
                        case "num": orderBy = x => x.OrderByDescending(u => u.Document.Num); break;
                        case "name": orderBy = x => x.OrderByDescending(u => u.Document.Name); break;
                        case "filialName": orderBy = x => x.OrderByDescending(u => u.Document.Section.Filial.Name); break;
                        case "sectionName": orderBy = x => x.OrderByDescending(u => u.Document.Section.Name); break;
                        case "internal": orderBy = x => x.OrderByDescending(u => u.Document.Internal); break;
                        case "totalQuestionCount": orderBy = x => x.OrderByDescending(u => u.Document.ModuleQuestions.Count(q => q.ModuleId == u.ModuleId)); break;
                        case "totalItemCount": orderBy = x => x.OrderByDescending(u => u.Document.ModuleQuestions.Count(q => q.ModuleId == u.ModuleId)); break;
                        case "userHasChanged": orderBy = x => x.OrderByDescending(u => u.UserHasChanged); break;
                        default: orderBy = x => x.OrderByDescending(u => u.DateOfChange); break;
                    }
                }

                return orderBy;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same count-then-page flow as the task version, but the repository page call also
        /// receives moduleId along with the predicate.
        /// </summary>
        private async Task<DataTableResponseDto<ModuleComponentDto>> GetModuleDocumentUnitsAsync(SearchTableDto search, Guid moduleId)
        {
            try
            {
                Expression<Func<ModuleDocument, bool>> predicate = GetModuleDocumentUnitsSearchPredicate(search, moduleId);

                Func<IQueryable<ModuleDocument>, IOrderedQueryable<ModuleDocument>> orderBy = GetModuleDocumentUnitsOrderPredicate(search, moduleId);

                // The count uses the full filter, so the paging totals reflect the search text and
                // the date range.
                int totalRecords = await _repositoryManager.ModuleDocumentRepository.CountAsync(predicate);
                int totalPages = totalRecords == 0 ? 0 : (int)Math.Ceiling((double)totalRecords / search.rows);

                var documents = await _repositoryManager.ModuleDocumentRepository.GetModuleDocumentsAsync(
                    moduleId, predicate, orderBy, (search.page - 1) * search.rows, search.rows);

                return new DataTableResponseDto<ModuleComponentDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(documents));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the module's component type and hands off to the autocomplete method for that kind
        /// of unit. Theory modules are served from documents and CalculationTask modules from
        /// programmable tasks.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetModuleLearningUnitAutocompleteRecordsAsync(SearchTableDto search, Guid moduleId)
        {
            try
            {
                switch(await _repositoryManager.ModuleRepository.GetComponentTypeAsync(moduleId))
                {
                    case ComponentType.Theory: return await GetModuleDocumentUnitAutocompleteRecordsAsync(search, moduleId);
                    case ComponentType.Training: return await GetModuleTrainingUnitAutocompleteRecordsAsync(search, moduleId);
                    case ComponentType.SequenceTask: return await GetModuleSequenceTaskUnitAutocompleteRecordsAsync(search, moduleId);
                    case ComponentType.CalculationTask: return await GetModuleProgrammableTaskUnitAutocompleteRecordsAsync(search, moduleId);
                    // Component types without a case throw here. The catch below logs this like
                    // any other failure and rethrows it.
                    default: throw new Exception("Не удалось определить тип компонентов модуля");
                }
            }
            catch (Exception ex)
            {
                // Records the failure with the exception attached at INFO level for Back_Office
                // reads. The throw that follows then rethrows the original exception to the
                // caller.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Back_Office, OperationType.Read, DebugLevel.INFO,
                    "Получение записей автозавершения при поиске компонентов, включенных в модуль", ex, null);

                throw;
            }
        }
    }
}
