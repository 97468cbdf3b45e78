/*
 * Serves the designer's section operations for an electronic library: reading section trees,
 * reading, creating, updating and deleting single sections, numbering, and two exported reports.
 * Tree and report readers get the caller's own data area from UserRepository and pass it with the
 * requested area to GetSectionViewRightPredicate, so both use the same visibility rule. Write
 * methods check, in order, the root data area ban, edit rights from GetRightsToEditFilialDataAsync
 * and the internal-flag rules before touching the repository. Each public method logs any failure
 * to SystemLogRepository and rethrows it. Two private helpers build a document visibility filter
 * and a document sort order from grid request fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Contracts;
using WE.Services.Mapper;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Domain.Core.Keys;
using WE.Common.Extensions;

namespace WE.Services
{
	// <summary>
	// Сервис для работы с детальной информацией (панели, разделы и докуметы)
	// </summary>
	internal sealed partial class DesignerService : IDesignerService
	{
		/// <summary>
		/// Получение дерева разделов
		/// </summary>
		/// <param name="filialId">Идентификатор области данных</param>	
		/// <param name="userName">Логин пользователя</param>
		/// <returns>Дерево разделов</returns>
		public async Task<DataTableResponseDto<SectionTreeDto>> GetSectionTreeAsync(Guid? filialId, string userName)
		{
			// Any exception, including the validation exceptions thrown inside, is logged in the
			// catch and then rethrown to the caller.
			try
			{
				// Sections reach ListSectionToTree sorted by Num, highest first; the tree builder
				// works on this order.
				Func<IQueryable<Section>, IOrderedQueryable<Section>> orderPredicate = m => m.OrderByDescending(m => m.Num);
				// The caller's own data area is looked up by login and combined with the requested
				// filialId to decide which sections are visible.
				var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName: userName);
				var predicate = GetSectionViewRightPredicate(filialId, userFilialId);
				var domainResult = await _repositoryManager.SectionRepository.GetSectionsAsync(predicate, orderPredicate);
				// isRecOpen, i and elementOrder are passed by ref, so ListSectionToTree can update
				// them and carry them through its work; they start at false, 0 and 0 for the top
				// level.
				var isRecOpen = false;
				var i = 0;
				var elementOrder = 0;
				var records = new List<SectionTreeDto>();
				// A null parent, an empty string and 0 are the starting arguments for the top
				// level; rows are added to records through the ref parameter.
				ListSectionToTree(domainResult, null, "", 0, ref records, ref isRecOpen, ref i, ref elementOrder);

				// page, total and records are all returned as 0, so only rows carries data.
				return new DataTableResponseDto<SectionTreeDto>(page: 0,
																total: 0,
																records: 0,
																rows: records);
			}
			catch (Exception ex)
			{
				// The log entry records the read operation and the exception; the bare throw below
				// keeps the original stack trace.
				await _repositoryManager.SystemLogRepository.AddAsync(subSystem: SubSystemType.Designer,
																	  operation: OperationType.Read,
																	  debugLevel: DebugLevel.ERROR,
																	  message: "Получение дерева разделов электронной библиотеки",
																	  exception: ex);
				throw;
			}
		}

		/// <summary>
		/// Получение дерева общедоступных разделов
		/// </summary>
		/// <param name="filialId">Идентификатор области данных</param>	
		/// <returns>Дерево общедоступных разделов</returns>
		public async Task<DataTableResponseDto<SectionTreeDto>> GetPublicSectionTreeAsync(Guid? filialId)
		{
			try
			{
				// Uses the same descending Num order as the full tree, but no user is involved:
				// the repository selects public sections for the given filialId.
				Func<IQueryable<Section>, IOrderedQueryable<Section>> orderPredicate = m => m.OrderByDescending(m => m.Num);

				var domainResult = await _repositoryManager.SectionRepository.GetPublicSectionsAsync(filialId, orderPredicate);
				var isRecOpen = false;
				var i = 0;
				var elementOrder = 0;
				var records = new List<SectionTreeDto>();
				ListSectionToTree(domainResult, null, "", 0, ref records, ref isRecOpen, ref i, ref elementOrder);

				return new DataTableResponseDto<SectionTreeDto>(page: 0,
																total: 0,
																records: 0,
																rows: records);
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(subSystem: SubSystemType.Designer,
																	  operation: OperationType.Read,
																	  debugLevel: DebugLevel.ERROR,
																	  message: "Получение дерева общедоступных разделов электронной библиотеки",
																	  exception: ex);
				throw;
			}
		}

		/// <summary>
		/// Получение раздела из электронной библиотеки
		/// </summary>
		/// <param name="id">Идентификатор раздела</param>
		/// <returns>Раздел</returns>
		public async Task<EntityResponseDto<SectionDto>> GetSectionAsync(Guid id)
		{
			try
			{
				var domainResult = await _repositoryManager.SectionRepository.GetSectionAsync(id: id);
				// A missing section becomes a plain Exception, which the catch logs and rethrows,
				// so callers never receive a null result.
				if (domainResult == null)
					throw new Exception("Запись не найдена");

				return new EntityResponseDto<SectionDto>(data: ServiceMapper.Mapper.Map<SectionDto>(domainResult));
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(subSystem: SubSystemType.Designer,
																	  operation: OperationType.Read,
																	  debugLevel: DebugLevel.ERROR,
																	  message: $"Получение раздела электронной библиотеки {id}",
																	  exception: ex);
				throw;
			}
		}

		/// <summary>
		/// Удаление раздела электронной библиотеки
		/// </summary>
		/// <param name="id">Идентификатор</param>
		/// <param name="userName">Логин пользователя</param>
		/// <returns>Удаленный раздел</returns>
		public async Task<SectionDto?> DeleteSectionAsync(Guid id, string userName)
		{
			try
			{
				// Checks run in this order: the record exists, it is not in the root data area,
				// the user may edit its area, and it has no child sections and no documents; the
				// delete happens only if all of them pass.
				var dbSection = await _repositoryManager.SectionRepository.GetAsync(id);
				if (dbSection == null)
				{
					throw new Exception("Запись не найдена");
				}
				// Sections of the root data area cannot be deleted, whatever rights the user has.
				if (dbSection.FilialId == ReferenceKeys.DataArea.Root)
					throw new Exception("Удаление раздела корневой области данных запрещено");

				// Rights are checked against the area stored on the section, not an area sent by
				// the caller.
				var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName: userName, filialId: dbSection.FilialId);
				if (user == null || !user.Allowed)
				{
					throw new Exception("У вас недостаточно прав для выполнения данной операции");
				}
				// Any child section blocks the delete, so a branch has to be removed from its
				// leaves upward.
				var child_sections_count = await _repositoryManager.SectionRepository.CountAsync(m => m.ParentId == dbSection.Id);
				if (child_sections_count != 0)
				{
					throw new Exception("Удаление раздела электронной библиотеки, имеющего дочерние разделы, запрещено");
				}

				// Documents are counted by SectionId, and even one document blocks the delete.
				var child_doc_count = await _repositoryManager.DocumentRepository.CountAsync(m => m.SectionId == dbSection.Id);
				if (child_doc_count != 0)
				{
					throw new Exception("Удаление раздела электронной библиотеки, имеющего документы, запрещено");
				}

				// The returned DTO is mapped from the entity loaded before deletion, so it
				// describes the removed record.
				await _repositoryManager.SectionRepository.DeleteAsync(entity: dbSection);

				//для записи в журнал
				return ServiceMapper.Mapper.Map<SectionDto>(dbSection);
			}
			catch (Exception ex)
			{
				// The login is stored as userHasChanged so the failed delete can be traced to the
				// caller.
				await _repositoryManager.SystemLogRepository.AddAsync(subSystem: SubSystemType.Designer,
																	  operation: OperationType.Delete,
																	  debugLevel: DebugLevel.ERROR,
																	  message: "Удаление раздела электронной библиотеки",
																	  exception: ex,
																	  userHasChanged: userName);
				throw;
			}
		}

		/// <summary>
		/// Создание раздела электронной библиотеки
		/// </summary>
		/// <param name="section">Раздел</param>
		/// <param name="userName">Логин пользователя</param>
		public async Task AddSectionAsync(SectionDto section, string userName)
		{
			try
			{
				// Name and FilialId are required; ParentId may be null, which gives a top-level
				// section.
				if (section == null
					|| string.IsNullOrEmpty(section.Name)
					|| section.FilialId == null)

					throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

				// New sections cannot be placed in the root data area.
				if (section.FilialId == ReferenceKeys.DataArea.Root)
					throw new Exception("Создание нового раздела в корневой области данных запрещено");

				// Rights are checked for the area named in the incoming DTO.
				QmUserRights? user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName: userName, filialId: section.FilialId);
				if (user == null || !user.Allowed)
				{
					throw new Exception("У вас недостаточно прав для выполнения данной операции");
				}

				// Only a user whose own area matches the target may set Internal. For example, a
				// user of area A who may edit area B is rejected for a B section with Internal
				// true but accepted with Internal false. This check runs before the parent rule
				// below.
				if (user.FilialId != section.FilialId && section.Internal)
					throw new Exception("У вас недостаточно прав для установки признака «Доступен только внутри области данных»");

				// A section under an internal parent always becomes internal; the incoming DTO is
				// changed in place before the entity is built.
				if (section.ParentId != null && await _repositoryManager.SectionRepository.IsInternalAsync(section.ParentId.Value))
					section.Internal = true;

				// The user's ProfileName is stored as the author of the new section.
				await _repositoryManager.SectionRepository.AddAsync(entity: new Section(section.Num,
																		   section.Name,
																		   section.Internal,
																		   section.ParentId,
																		   section.FilialId,
																		   user.ProfileName));
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(subSystem: SubSystemType.Designer,
																	  operation: OperationType.Create,
																	  debugLevel: DebugLevel.ERROR,
																	  message: "Создание раздела электронной библиотеки",
																	  exception: ex,
																	  userHasChanged: userName);
				throw;
			}
		}

		/// <summary>
		/// Обновление раздела электронной библиотеки
		/// </summary>
		/// <param name="section">Раздел</param>
		/// <param name="userName">Логин пользователя</param>
		public async Task UpdateSectionAsync(SectionDto section, string userName)
		{
			try
			{
				// FilialId is not required here because the area comes from the stored record.
				if (section == null
					|| string.IsNullOrEmpty(section.Name))

					throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

				var dbSection = await _repositoryManager.SectionRepository.GetAsync(section.Id);
				if (dbSection == null)
				{
					throw new Exception("Запись не найдена");
				}

				// The root area ban is checked against the stored FilialId, so changing the DTO's
				// area cannot get around it.
				if (dbSection.FilialId == ReferenceKeys.DataArea.Root)
					throw new Exception("Редактирование раздела корневой области данных запрещено");

				// Edit rights are checked for the area the section already belongs to.
				var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName: userName, filialId: dbSection.FilialId);
				if (user == null || !user.Allowed)
				{
					throw new Exception("У вас недостаточно прав для выполнения данной операции");
				}
				// Same internal-flag rule as in creation, but compared with the stored area
				// instead of the DTO's area.
				if (user.FilialId != dbSection.FilialId && section.Internal)
					throw new Exception("У вас недостаточно прав для редактирования признака «Доступен только внутри области данных»");

				// ParentId from the DTO is used only to inherit the internal flag; it is not
				// passed to Update below.
				if (section.ParentId != null && await _repositoryManager.SectionRepository.IsInternalAsync(section.ParentId.Value))
					section.Internal = true;

				// Only number, name, internal flag and author change; the stored parent and area
				// stay as they are.
				dbSection.Update(num: section.Num,
								 name: section.Name,
								 isIternal: section.Internal,
								 userHasChanged: user.ProfileName);

				await _repositoryManager.SectionRepository.UpdateAsync(entity: dbSection);
			}
			catch (Exception ex)
			{
				// section?.Id is used because section may be null when the first validation
				// throws.
				await _repositoryManager.SystemLogRepository.AddAsync(subSystem: SubSystemType.Designer,
																	  operation: OperationType.Update,
																	  debugLevel: DebugLevel.ERROR,
																	  message: $"Обновление раздела электронной библиотеки {section?.Id}",
																	  exception: ex,
																	  userHasChanged: userName);
				throw;
			}
		}
		/// <summary>
		/// Получение следующего номера раздела электронной библиотеки
		/// </summary>
		/// <param name="filialId">Идентификатор филиала</param>
		/// <param name="parentId">Идентификатор родительского раздела</param>
		/// <returns>Следующий номер</returns>
		public async Task<SimpleResponseDto<int>> GetNextSectionNumberAsync(Guid? filialId, Guid? parentId)
		{
			try
			{
				// The repository computes the next number for the given area and parent; both may
				// be null and are passed on as they are.
				return new SimpleResponseDto<int>(await _repositoryManager.SectionRepository.GetNextNumberAsync(filialId, parentId));
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(subSystem: SubSystemType.Designer,
																	  operation: OperationType.Read,
																	  debugLevel: DebugLevel.ERROR,
																	  message: "Получение следующего номера раздела электронной библиотеки",
																	  exception: ex);
				throw;
			}
		}

		/// <summary>
		/// Экспорт справочника разделов
		/// </summary>
		/// <param name="filialid">Идентификатор области данных</param>
		/// <param name="userName">Логин пользователя</param>
		/// <param name="format">Формат экспорта</param>
		/// <param name="template">Шаблон</param>
		/// <returns>Файл с данными</returns>
		public async Task<FileDto> GetSectionReportAsync(Guid? filialid, string userName, string format, string template)
		{
			try
			{
				// The export uses the same visibility rule as the section tree, so users get the
				// same sections they can browse.
				var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName: userName);
				Expression<Func<Section, bool>> predicate = GetSectionViewRightPredicate(filialid, userFilialId);
				// Unlike the tree, the export sorts by Num ascending and then by Name, so sections
				// with equal numbers keep a stable order.
				var domainResult = await _repositoryManager.SectionRepository.GetSectionsAsync(predicate: predicate,
																							   orderBy: q => q.OrderBy(m => m.Num).ThenBy(x => x.Name));

				// Sections are mapped to table DTOs and the generator returns the file bytes for
				// the requested format and template.
				byte[] report = _reportGenerator.BuildSectionReport(ServiceMapper.Mapper.Map<IReadOnlyList<SectionTableDto>>(domainResult), format, template);

				// The file name is fixed, and the format string is passed through with the bytes.
				return new FileDto("Разделы электронной библиотеки", format, report);
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(subSystem: SubSystemType.Designer,
																	  operation: OperationType.Read,
																	  debugLevel: DebugLevel.ERROR,
																	  message: "Экспорт справочника разделов электронной библиотеки",
																	  exception: ex);
				throw;
			}
		}

		/// <summary>
		/// Отчёт по структуре и составу электронной библиотеки
		/// </summary>
		/// <param name="filialid">Идентификатор области данных</param>
		/// <param name="userName">Логин пользователя</param>
		/// <param name="format">Формат экспорта</param>
		/// <param name="template">Шаблон</param>
		/// <returns>Файл с данными</returns>
		public async Task<FileDto> GetSectionWithDocumentReportAsync(Guid? filialid, string userName, string format, string template)
		{
			try
			{
				var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName: userName);
				Expression<Func<Section, bool>> predicate = GetSectionViewRightPredicate(filialid, userFilialId);
				// Sections are loaded with their documents under the same visibility predicate; no
				// ordering is passed here.
				var domainResult = await _repositoryManager.SectionRepository.GetSectionsWithDocumentsAsync(predicate: predicate);

				byte[] report = _reportGenerator.BuildSectionsWithDocumentsReport(ServiceMapper.Mapper.Map<IReadOnlyList<SectionWithDocumentsDto>>(domainResult), format, template);

				return new FileDto("Cтруктура и состав электронной библиотеки", format, report);
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(subSystem: SubSystemType.Designer,
																	  operation: OperationType.Read,
																	  debugLevel: DebugLevel.ERROR,
																	  message: "Отчёт по структуре и составу электронной библиотеки",
																	  exception: ex);
				throw;
			}
		}
		/// <summary>
		/// Получение правил для выборки записей
		/// </summary>
		/// <param name="filialId">Идентификатор области данных, кнотрую выбрал пользователь</param>
		/// <param name="sectionId">Идентификатор раздела, который выбрал пользователь</param>
		/// <param name="userFilialId">Идентификатор области данных пользователя</param>
		/// <returns>Правило выборки записей</returns>
		private Expression<Func<Document, bool>> GetDocumentViewRightPredicate(Guid? filialId, Guid? sectionId, Guid? userFilialId)
		{
			// The try/catch only rethrows, so any exception reaches the caller unchanged.
			try
			{
				// Правила читаемы записей документов электронной библиотеки
				// Документ доступен для чтения, если
				// DI - документ и раздел внутренние, а владелец области данных - пользователь 
				// NO - документ и раздел внешние
				// Если область данных не задана в пользовательском интерфейсе то:
				// Пользователь не авторизован
				// PA - документ и раздел внутренние, а владелец области данных - авторизованный пользователь
				// PN - документ и раздел внешние
				// PD = PA || PN
				// Если область данных задана в пользовательском интерфейсе то:
				// FA - документ и раздел принадлежат области данных внутренние, а владелец области данных - авторизованный пользователь
				// FN - документ и раздел принадлежат области данных внешние
				// FD = FA || FN
				// Если область данных и раздел заданы в пользовательском интерфейсе то:
				// SA - документ и раздел принадлежат области данных и раздел выбранные в пользовательском интерфейсе,
				// а документ и раздел внутренние и владелец области данных - авторизованный пользователь
				// SN - документ и раздел принадлежат области данных и разделу выбранные в пользовательском интерфейсе 
				// и документ и раздел внешние
				// SD = SA || SN
				var predicate = PredicateBuilder.True<Document>();
				// Three cases: nothing selected, only an area selected, or a section selected; in
				// the last case filialId is not used.
				if (filialId == null && sectionId == null)
				{
					// A signed-in user sees every document whose section is in their own area,
					// plus documents elsewhere where both the document and its section are not
					// internal; an anonymous caller sees only the latter.
					if (userFilialId != null)
						predicate = predicate.And(m => m.Section.FilialId == userFilialId || (!m.Internal && !m.Section.Internal));
					else
						predicate = predicate.And(m => !m.Internal && !m.Section.Internal);
				}
				else if (filialId != null && sectionId == null)
				{
					// Restricts to the selected area. For example, with userFilialId A and
					// filialId A, internal documents of A are included; with filialId B, only
					// documents that are not internal, in sections that are not internal, are
					// returned.
					predicate = predicate.And(m => m.Section.FilialId == filialId);

					if (userFilialId == null || userFilialId != filialId)
						predicate = predicate.And(m => !m.Internal && !m.Section.Internal);
				}
				else
				{
					// A selected section narrows by SectionId, then the same own-area-or-external
					// rule as the first case applies.
					predicate = predicate.And(m => m.SectionId == sectionId);
					if (userFilialId != null)
						predicate = predicate.And(m => (m.Section.FilialId == userFilialId) || (!m.Internal && !m.Section.Internal));
					else
						predicate = predicate.And(m => (!m.Internal && !m.Section.Internal));
				}

				return predicate;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Получить сортировку по умолчанию
		/// </summary>
		/// <param name="search">Критерии выборки записей</param>
		/// <returns>Сортировка</returns>
		private Func<IQueryable<Document>, IOrderedQueryable<Document>>? GetDocumentOrderPredicate(SearchTableDto search)
		{
			try
			{
				// Every branch of both switches assigns a value, so the method never returns null
				// despite the nullable type.
				Func<IQueryable<Document>, IOrderedQueryable<Document>>? orderPredicate = null;
				// Any value other than the exact lowercase "asc", including null, selects the first
				// (descending) switch; "asc" falls to the second.
				if (search.sord != "asc")
				{
					// Column names are matched case-sensitively; null or unknown names fall to the
					// default sort by Num.
					switch (search.sidx)
					{
						case "num": orderPredicate = m => m.OrderByDescending(m => m.Num); break;
						case "name": orderPredicate = m => m.OrderByDescending(m => m.Name); break;
						case "sectionName": orderPredicate = m => m.OrderByDescending(m => m.Section.Name); break;
						case "filialName": orderPredicate = m => m.OrderByDescending(m => m.Section.Filial!.Name); break;
						case "internal": orderPredicate = m => m.OrderByDescending(m => m.Internal); break;
						// questCount and totalItemCount both sort by the number of questions.
						case "questCount":
						case "totalItemCount": orderPredicate = m => m.OrderByDescending(m => m.Questions.Count); break;
						case "moduleCount": orderPredicate = m => m.OrderByDescending(m => m.Modules.Count); break;
						case "questionsPlan": orderPredicate = m => m.OrderByDescending(m => m.QuestionsPlan); break;
						// All four file-related column names sort by the alphabetically greatest
						// file name of the document.
						case "btnViewFile":
						case "btnMarkFile":
						case "isHaveFile":
						case "btnDeleteFile": orderPredicate = m => m.OrderByDescending(m => m.Files!.Max(x => x.Name)); break;
						case "validByDate": orderPredicate = m => m.OrderByDescending(m => m.ValidByDate); break;
						// Sorts by the greatest UserHasChanged value among the document's files;
						// this value need not come from the most recently changed file.
						case "userHasChanged": orderPredicate = m => m.OrderByDescending(m => m.Files!.Max(x => x.UserHasChanged)); break;
						// Sorts by the latest change date among the document's files.
						case "fileDateOfChange": orderPredicate = m => m.OrderByDescending(m => m.Files!.Max(x => x.DateOfChange)); break;
						// Unmatched columns sort by Num descending, the same as the tree default.
						default: orderPredicate = m => m.OrderByDescending(m => m.Num); break;
					}
				}
				else
				{
					// Same column mapping as the descending switch, with ascending order.
					switch (search.sidx)
					{
						case "num": orderPredicate = m => m.OrderBy(m => m.Num); break;
						case "name": orderPredicate = m => m.OrderBy(m => m.Name); break;
						case "sectionName": orderPredicate = m => m.OrderBy(m => m.Section.Name); break;
						case "filialName": orderPredicate = m => m.OrderBy(m => m.Section.Filial!.Name); break;
						case "internal": orderPredicate = m => m.OrderBy(m => m.Internal); break;
						case "questCount":
						case "totalItemCount": orderPredicate = m => m.OrderBy(m => m.Questions.Count); break;
						case "moduleCount": orderPredicate = m => m.OrderBy(m => m.Modules.Count); break;
						case "questionsPlan": orderPredicate = m => m.OrderBy(m => m.QuestionsPlan); break;
						case "btnViewFile":
						case "btnMarkFile":
						case "isHaveFile":
						case "btnDeleteFile": orderPredicate = m => m.OrderBy(m => m.Files!.Max(x => x.Name)); break;
						case "validByDate": orderPredicate = m => m.OrderBy(m => m.ValidByDate); break;
						case "userHasChanged": orderPredicate = m => m.OrderBy(m => m.Files!.Max(x => x.UserHasChanged)); break;
						case "fileDateOfChange": orderPredicate = m => m.OrderBy(m => m.Files!.Max(x => x.DateOfChange)); break;
						// Unmatched columns in ascending mode sort by Num ascending.
						default: orderPredicate = m => m.OrderBy(m => m.Num); break;
					}
				}
				return orderPredicate;
			}
			catch
			{
				// Rethrows unchanged; no logging happens here, so the calling method's catch
				// handles it.
				throw;
			}
		}
	}
}
