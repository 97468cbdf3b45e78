/*
 * Service operations for the components (learning units) of a training module: removing units from
 * a module, exporting a page of a module's units as a report file, and listing or autocompleting
 * candidate units that are not yet in the module. Each public method reads the module's
 * ComponentType and branches to repository calls for the matching entity set: documents for
 * Theory, trainings, sequence tasks or programmable tasks for CalculationTask. The listing and
 * autocomplete paths take the user's data area from the user repository, build a LINQ predicate,
 * and add a condition that keeps only records with no link row for the given module. Public
 * methods log any failure to the system log and then rethrow it. The private helpers log nothing,
 * so their errors are logged once by the public dispatcher that called them.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;
using WE.Common.Extensions;
using System.Linq.Expressions;

namespace WE.Services
{
	internal sealed partial class DesignerService : IDesignerService
    {
		/// <summary>
		/// Removes the given link rows from a module and then stamps the module as changed.
		/// Validation runs in a fixed order: the key list must not be empty, the module must exist,
		/// it must not belong to the root data area, it must have a non-empty data area, and the
		/// user must have edit rights on that area. Every exception, including the
		/// ArgumentException for an empty list, is caught by the outer handler and logged with the
		/// user name.
		/// </summary>
		public async Task DeleteModuleUnitsAsync(Guid[] ids, Guid moduleid, string userName)
		{
			try
			{
				if (ids.Length == 0)
				{
					throw new ArgumentException("Полученный список ключей пуст");
				}
				Module module = await _repositoryManager.ModuleRepository.GetAsync(moduleid);
				if (module == null)
				{
					throw new Exception("Запись не найдена");
				}
				// A null FilialId never equals the root key, so a module with no data area passes
				// this test and is rejected by the next check instead.
				if (module.FilialId == ReferenceKeys.DataArea.Root)
				{
					throw new Exception("Удаление компонентов из учебного модуля корневой области данных запрещено");
				}
				if (!module.FilialId.HasValue || module.FilialId == Guid.Empty)
				{
					throw new Exception("Не удалось определить принадлежность учебного модуля к области данных");
				}
				// The rights object is used again after the switch: its ProfileName is recorded as
				// the author of the module update.
				QmUserRights qmUserRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, module.FilialId);
				if (qmUserRights == null || !qmUserRights.Allowed)
				{
					throw new Exception("У вас недостаточно прав для выполнения данной операции");
				}
				switch (module.ComponentType)
				{
					case ComponentType.Theory:
						{
							// For theory modules the ids are ModuleDocument link ids rather than
							// document ids, so the link rows are loaded first to learn which
							// documents they point to.
							IReadOnlyList<ModuleDocument> moduleDocuments = await _repositoryManager.ModuleDocumentRepository.GetAsync(ids);
							// Questions of this module that are tied to the removed documents are
							// deleted before the document links themselves. When none of the ids
							// match a link row, the question delete is skipped, but the link
							// delete still runs with the empty list.
							if (moduleDocuments.Count() != 0)
							{
								await _repositoryManager.ModuleQuestionRepository.DeleteAsync(moduleid, moduleDocuments.Select((ModuleDocument x) => x.DocumentId));
							}
							await _repositoryManager.ModuleDocumentRepository.DeleteAsync(moduleDocuments);
							break;
						}
					case ComponentType.Training:
						// For the other component types the ids are passed straight to the link
						// repository, and no dependent rows are removed first.
						await _repositoryManager.ModuleTrainingRepository.DeleteAsync(ids);
						break;
					case ComponentType.SequenceTask:
						await _repositoryManager.ModuleSequenceTaskRepository.DeleteAsync(ids);
						break;
					case ComponentType.CalculationTask:
						await _repositoryManager.ModuleProgrammableTaskRepository.DeleteAsync(ids);
						break;
					default:
						throw new Exception("Не удалось определить тип компонентов модуля");
				}
				// The module is stamped and saved only after the unit deletion succeeds. If a
				// delete throws, the module is left unchanged.
				module.Update(qmUserRights.ProfileName);
				await _repositoryManager.ModuleRepository.UpdateAsync(module);
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Desser, OperationType.Delete, DebugLevel.ERROR, "Исключение компонентов из модуля", ex, userName);
				// A bare throw rethrows the original exception and keeps its stack trace for the
				// caller.
				throw;
			}
		}

		/// <summary>
		/// Builds a report file of one page of the module's units. Only the rows on the requested
		/// page appear in the report, not the whole list. The offset is (page - 1) * rows, so page
		/// 3 with 20 rows skips 40 records and takes 20.
		/// </summary>
		public async Task<FileDto> GetModuleUnitsReportAsync(SearchTableDto search, Guid moduleId, string format, string template)
		{
			try
			{
				Module module = await _repositoryManager.ModuleRepository.GetAsync(moduleId);
				if (module == null)
				{
					throw new Exception("Запись не найдена");
				}
				byte[] array = null;
				// The report title is the module number followed by a dot and the module name, for
				// example "4. Name".
				string reportTitle = $"{module.Num}. {module.Name}";
				switch (module.ComponentType)
				{
					case ComponentType.Theory:
						{
							// Only the theory branch passes moduleId to the order builder and to
							// the repository query. The other branches pass moduleId only to their
							// search predicate builders.
							Expression<Func<ModuleDocument, bool>> predicate2 = GetModuleDocumentUnitsSearchPredicate(search, moduleId);
							Func<IQueryable<ModuleDocument>, IOrderedQueryable<ModuleDocument>> orderBy = GetModuleDocumentUnitsOrderPredicate(search, moduleId);
							IReadOnlyList<QmModuleTheoryComponent> moduleDocumentsAsync = await _repositoryManager.ModuleDocumentRepository.GetModuleDocumentsAsync(moduleId, predicate2, orderBy, (search.page - 1) * search.rows, search.rows);
							// All four branches map their query rows to the same
							// ModuleComponentDto list, so one report builder serves every
							// component type.
							array = _reportGenerator.BuildModuleUnitReport(ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(moduleDocumentsAsync), reportTitle, format, template);
							break;
						}
					case ComponentType.Training:
						{
							Expression<Func<ModuleTraining, bool>> predicate4 = GetModuleTrainingUnitsSearchPredicate(search, moduleId);
							Func<IQueryable<ModuleTraining>, IOrderedQueryable<ModuleTraining>> orderBy2 = GetModuleTrainingUnitsOrderPredicate(search);
							IReadOnlyList<QmModuleComponent> moduleTrainingsAsync = await _repositoryManager.ModuleTrainingRepository.GetModuleTrainingsAsync(predicate4, orderBy2, (search.page - 1) * search.rows, search.rows);
							array = _reportGenerator.BuildModuleUnitReport(ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(moduleTrainingsAsync), reportTitle, format, template);
							break;
						}
					case ComponentType.SequenceTask:
						{
							Expression<Func<ModuleSequenceTask, bool>> predicate3 = GetModuleSequenceTaskUnitsSearchPredicate(search, moduleId);
							Func<IQueryable<ModuleSequenceTask>, IOrderedQueryable<ModuleSequenceTask>> orderBy2 = GetModuleSequenceTaskUnitsOrderPredicate(search);
							IReadOnlyList<QmModuleComponent> moduleSequenceTasksAsync = await _repositoryManager.ModuleSequenceTaskRepository.GetModuleSequenceTasksAsync(predicate3, orderBy2, (search.page - 1) * search.rows, search.rows);
							array = _reportGenerator.BuildModuleUnitReport(ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(moduleSequenceTasksAsync), reportTitle, format, template);
							break;
						}
					case ComponentType.CalculationTask:
						{
							Expression<Func<ModuleProgrammableTask, bool>> predicate = GetModuleProgrammableTaskUnitsSearchPredicate(search, moduleId);
							Func<IQueryable<ModuleProgrammableTask>, IOrderedQueryable<ModuleProgrammableTask>> orderBy2 = GetModuleProgrammableTaskUnitsOrderPredicate(search);
							IReadOnlyList<QmModuleComponent> moduleProgrammableTasksAsync = await _repositoryManager.ModuleProgrammableTaskRepository.GetModuleProgrammableTasksAsync(predicate, orderBy2, (search.page - 1) * search.rows, search.rows);
							array = _reportGenerator.BuildModuleUnitReport(ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(moduleProgrammableTasksAsync), reportTitle, format, template);
							break;
						}
					default:
						throw new Exception("Не удалось определить тип компонентов модуля");
				}
				// A null result from the report generator is turned into an exception rather than
				// returned as an empty file.
				if (array == null)
				{
					throw new Exception("Не удалось сформировать отчет");
				}
				// The file name passed to FileDto is the same constant for every module; only the
				// format and the content change.
				return new FileDto("Компоненты модуля", format, array);
			}
			catch (Exception ex)
			{
				// Failures here are logged without a user name, because this method does not
				// receive one.
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Desser, OperationType.Read, DebugLevel.ERROR, "Экспорт компонентов модуля", ex, null);
				throw;
			}
		}

		/// <summary>
		/// Picks the candidate-list helper for the module's component type. The sectionId filter is
		/// forwarded only for Theory modules; the other branches ignore it.
		/// </summary>
		public async Task<DataTableResponseDto<ModuleComponentDto>> GetNotIncludedInModuleLearningUnitsAsync(SearchTableDto search, Guid? sectionId, Guid moduleId, string userName)
		{
			try
			{
				ComponentType componentTypeAsync = await _repositoryManager.ModuleRepository.GetComponentTypeAsync(moduleId);
				if (componentTypeAsync == ComponentType.Theory)
				{
					return await GetNotIncludedInModuleDocumentUnitsAsync(search, sectionId, moduleId, userName);
				}
				if (componentTypeAsync == ComponentType.Training)
				{
					return await GetNotIncludedInModuleTrainingUnitsAsync(search, moduleId, userName);
				}
				if (componentTypeAsync == ComponentType.SequenceTask)
				{
					return await GetNotIncludedInModuleSequenceTaskUnitsAsync(search, moduleId, userName);
				}
				if (componentTypeAsync == ComponentType.CalculationTask)
				{
					return await GetNotIncludedInModuleProgrammableTaskUnitsAsync(search, moduleId, userName);
				}
				throw new Exception("Не удалось определить тип компонентов модуля");
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Desser, OperationType.Read, DebugLevel.ERROR, "Получение списка компонентов не включенных в модуль", ex, null);
				throw;
			}
		}

		private async Task<DataTableResponseDto<ModuleComponentDto>> GetNotIncludedInModuleDocumentUnitsAsync(SearchTableDto search, Guid? sectionId, Guid moduleId, string userName)
		{
			try
			{
				// The user's data area is looked up by name and passed to the search predicate
				// builder, which scopes the records the user can see.
				Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
				Expression<Func<Document, bool>> predicate = GetDocumentSearchPredicate(search, sectionId, filialId);
				Func<IQueryable<Document>, IOrderedQueryable<Document>> orderBy = GetDocumentOrderPredicate(search);
				// The added condition keeps only documents that have no ModuleDocument row for
				// this module, so units already in the module are not offered again. Because it is
				// an expression, the repository query applies it.
				predicate = predicate.And((Document m) => m.Modules.Where((ModuleDocument x) => x.ModuleId == moduleId).Count() == 0);
				// The count uses the same predicate as the page query, so the totals match the
				// rows that can actually be paged through.
				int totalRecords = await _repositoryManager.DocumentRepository.CountAsync(predicate);
				// The page count rounds up. For example, 45 records at 20 rows per page gives 45 /
				// 20 = 2.25, which rounds up to 3 pages. When there are no records the result is 0
				// pages.
				int totalPages = ((totalRecords != 0) ? ((int)Math.Ceiling(totalRecords / (double)search.rows)) : 0);
				IReadOnlyList<QmDocumentTable> documentsAsync = await _repositoryManager.DocumentRepository.GetDocumentsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
				// The response echoes the requested page number unchanged, even if that page is
				// past the last page.
				return new DataTableResponseDto<ModuleComponentDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(documentsAsync));
			}
			catch
			{
				throw;
			}
		}

		private async Task<DataTableResponseDto<ModuleComponentDto>> GetNotIncludedInModuleTrainingUnitsAsync(SearchTableDto search, Guid moduleId, string userName)
		{
			try
			{
				Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
				Expression<Func<Training, bool>> predicate = GetTrainingSearchPredicate(search, filialId);
				Func<IQueryable<Training>, IOrderedQueryable<Training>> orderBy = GetTrainingOrderPredicate(search);
				// Same scheme as the document helper: trainings already linked to this module
				// through ModuleTraining are excluded before counting and paging.
				predicate = predicate.And((Training m) => m.Modules.Where((ModuleTraining x) => x.ModuleId == moduleId).Count() == 0);
				int totalRecords = await _repositoryManager.TrainingRepository.CountAsync(predicate);
				int totalPages = ((totalRecords != 0) ? ((int)Math.Ceiling(totalRecords / (double)search.rows)) : 0);
				IReadOnlyList<QmTrainingTable> trainingsAsync = await _repositoryManager.TrainingRepository.GetTrainingsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
				return new DataTableResponseDto<ModuleComponentDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(trainingsAsync));
			}
			catch
			{
				throw;
			}
		}

		private async Task<DataTableResponseDto<ModuleComponentDto>> GetNotIncludedInModuleSequenceTaskUnitsAsync(SearchTableDto search, Guid moduleId, string userName)
		{
			try
			{
				Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
				Expression<Func<SequenceTask, bool>> predicate = GetSequenceTaskSearchPredicate(search, filialId);
				Func<IQueryable<SequenceTask>, IOrderedQueryable<SequenceTask>> orderBy = GetSequenceTaskOrderPredicate(search);
				// Sequence tasks that already have a ModuleSequenceTask row for this module are
				// excluded, so only candidates that can still be added are listed.
				predicate = predicate.And((SequenceTask m) => m.Modules.Where((ModuleSequenceTask x) => x.ModuleId == moduleId).Count() == 0);
				int totalRecords = await _repositoryManager.SequenceTaskRepository.CountAsync(predicate);
				int totalPages = ((totalRecords != 0) ? ((int)Math.Ceiling(totalRecords / (double)search.rows)) : 0);
				IReadOnlyList<QmSequenceTaskTable> sequenceTasksAsync = await _repositoryManager.SequenceTaskRepository.GetSequenceTasksAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
				return new DataTableResponseDto<ModuleComponentDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(sequenceTasksAsync));
			}
			catch
			{
				throw;
			}
		}

		private async Task<DataTableResponseDto<ModuleComponentDto>> GetNotIncludedInModuleProgrammableTaskUnitsAsync(SearchTableDto search, Guid moduleId, string userName)
		{
			try
			{
				Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
				Expression<Func<ProgrammableTask, bool>> predicate = GetProgrammableTaskSearchPredicate(search, filialId);
				Func<IQueryable<ProgrammableTask>, IOrderedQueryable<ProgrammableTask>> orderBy = GetProgrammableTaskOrderPredicate(search);
				// Programmable tasks that already have a ModuleProgrammableTask row for this
				// module are excluded.
				predicate = predicate.And((ProgrammableTask m) => m.Modules.Where((ModuleProgrammableTask x) => x.ModuleId == moduleId).Count() == 0);
				int totalRecords = await _repositoryManager.ProgrammableTaskRepository.CountAsync(predicate);
				int totalPages = ((totalRecords != 0) ? ((int)Math.Ceiling(totalRecords / (double)search.rows)) : 0);
				IReadOnlyList<QmProgrammableTaskTable> programmableTasksAsync = await _repositoryManager.ProgrammableTaskRepository.GetProgrammableTasksAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);
				return new DataTableResponseDto<ModuleComponentDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<ModuleComponentDto>>(programmableTasksAsync));
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Dispatches an autocomplete request by the module's component type, using the same
		/// branching as the candidate-list method. The sectionId is used only for theory modules.
		/// </summary>
		public async Task<EntityResponseDto<IReadOnlyList<string>>> GetNotIncludedInModuleUnitAutocompleteRecordsAsync(SearchTableDto search, Guid? sectionId, Guid moduleId, string userName)
		{
			try
			{
				ComponentType componentTypeAsync = await _repositoryManager.ModuleRepository.GetComponentTypeAsync(moduleId);
				if (componentTypeAsync == ComponentType.Theory)
				{
					return await GetNotIncludedInModuleDocumentUnitAutocompleteRecordsAsync(search, sectionId, moduleId, userName);
				}
				if (componentTypeAsync == ComponentType.Training)
				{
					return await GetNotIncludedInModuleTrainingUnitAutocompleteRecordsAsync(search, moduleId, userName);
				}
				if (componentTypeAsync == ComponentType.SequenceTask)
				{
					return await GetNotIncludedInModuleSequenceTaskUnitAutocompleteRecordsAsync(search, moduleId, userName);
				}
				if (componentTypeAsync == ComponentType.CalculationTask)
				{
					return await GetNotIncludedInModuleProgrammableTaskUnitAutocompleteRecordsAsync(search, moduleId, userName);
				}
				throw new Exception("Не удалось определить тип компонентов модуля");
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Desser, OperationType.Read, DebugLevel.ERROR, "Получение записей автозавершения при поиске компонентов, не включенных в модуль", ex, null);
				throw;
			}
		}

		private async Task<EntityResponseDto<IReadOnlyList<string>>> GetNotIncludedInModuleDocumentUnitAutocompleteRecordsAsync(SearchTableDto search, Guid? sectionId, Guid moduleId, string userName)
		{
			try
			{
				// The term is lower-cased and trimmed once here, and the name filters below
				// compare it with lower-cased names. A blank or whitespace-only search keeps the
				// initial value of the variable.
				string term = "";
				if (!string.IsNullOrWhiteSpace(search.search_data))
				{
					term = search.search_data.ToLower().Trim();
				}
				// By default suggestions are document names, sorted by name. Some search_param
				// cases replace both the selector and the sort key.
				Expression<Func<Document, string>> selector = (Document x) => x.Name;
				Guid? filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
				// Autocomplete scopes records with the view-rights predicate, built from the
				// requested data area, the section and the user's own data area, instead of the
				// full table search predicate.
				Expression<Func<Document, bool>> predicate = GetDocumentViewRightPredicate(search.filialid, sectionId, filialId);
				predicate = predicate.And((Document m) => m.Modules.Where((ModuleDocument x) => x.ModuleId == moduleId).Count() == 0);
				Func<IQueryable<Document>, IOrderedQueryable<Document>> orderBy = (IQueryable<Document> x) => x.OrderBy((Document m) => m.Name);
				// The search_param values mean: 0 matches the name or the number, 1 matches the
				// number and suggests numbers, 2 matches the name only, and 3 matches and suggests
				// the last editor. Any other value adds no text filter.
				switch (search.search_param)
				{
					case 0:
						// A document with no number can still match here by its name; the HasValue
						// test only guards the number part of the condition.
						predicate = predicate.And((Document m) => m.Name.ToLower().Contains(term) || (m.Num.HasValue && m.Num.ToString().Contains(term)));
						break;
					case 1:
						// Numbers are converted to strings for suggestions but sorted as numbers,
						// so 9 comes before 10.
						selector = (Document x) => x.Num.ToString();
						orderBy = (IQueryable<Document> x) => x.OrderBy((Document m) => m.Num);
						predicate = predicate.And((Document m) => m.Num.HasValue && m.Num.ToString().Contains(term));
						break;
					case 2:
						predicate = predicate.And((Document m) => m.Name.ToLower().Contains(term));
						break;
					case 3:
						selector = (Document x) => x.UserHasChanged;
						orderBy = (IQueryable<Document> x) => x.OrderBy((Document m) => m.UserHasChanged);
						// Records with a null or empty editor name are excluded before the text
						// comparison.
						predicate = predicate.And((Document m) => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
						break;
				}
				// The date-range filter on DateOfChange is applied after the case-specific filter,
				// whichever search_param was chosen.
				predicate = predicate.WhereDateBetween((Document x) => x.DateOfChange, search.dt_start, search.dt_end);
				// The final predicate, sort order and selector go to GetUniqueElementsAsync
				// together with 15 as its last argument, and the resulting string list is wrapped
				// in the response.
				return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.DocumentRepository.GetUniqueElementsAsync(predicate, orderBy, selector, 15));
			}
			catch
			{
				throw;
			}
		}
	}
}
