/*
 * Provides create, update, delete, lookup, paging and export for API access setting records, with
 * every call going through one repository manager. Each write checks the caller's rights to edit
 * system data first, then validates the model, then changes the stored record. Each successful
 * write adds an INFO system log entry whose text comes from GetListOfChanges. Each public method
 * catches any exception, writes an ERROR log entry and rethrows it unchanged. Reads map entities
 * to DTOs through the shared static ServiceMapper.Mapper, and the export passes the mapped page to
 * the report generator.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using WE.Domain.Interfaces.Repositories.Manager;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.QueryModels;

using WE.Services.Interfaces.Reports;
using WE.Services.Interfaces.Business.Settings;
using WE.Services.Contracts;
using WE.Services.Contracts.Settings;
using WE.Services.Mapper;

using AutoMapper;
using WE.Common.Extensions;

namespace WE.Services.Settings
{
	/// <summary>
	/// Сервис управления параметрами доступа к API
	/// </summary>
	public class ApiSettingService : IApiSettingService
	{
		/// <summary>
		/// Single gateway to the setting, user and system log repositories used by every method
		/// here.
		/// </summary>
		private readonly IRepositoryManager _repositoryManager;
		/// <summary>
		/// Used only by GetReportAsync to turn the mapped records into file bytes.
		/// </summary>
		private readonly IReportGenerator _reportGenerator;

		public ApiSettingService(IRepositoryManager repositoryManager, IReportGenerator reportGenerator)
		{
			// Null dependencies fail at construction rather than on the first call that needs
			// them.
			_repositoryManager = repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));
			_reportGenerator = reportGenerator ?? throw new ArgumentNullException(nameof(reportGenerator));
		}

		/// <summary>
		/// Получить список изменений записи
		/// </summary>
		/// <param name="entity">Текущая запись</param>
		/// <param name="model">Новые значения</param>
		/// <returns>Список изменений</returns>
		private List<string> GetListOfChanges(ApiSetting entity, AssemblyGlobalConfigDto model = null)
		{
			// With a model, this lists only the fields that differ; without one, it describes the
			// whole record for create and delete logs. Example: stored name "A", new name "B",
			// same key gives one entry, "Наименование: A -> B".
			List<string> changes = new List<string>();

			if (model != null)
			{
				if (model.Name != entity.Name)
				{
					changes.Add("Наименование: " + entity.Name + " -> " + model.Name);
				}

				if (model.SecretKey != entity.SecretKey)
				{
					// A changed secret key is reported without either value, so the key never
					// reaches the log text.
					changes.Add("Ключ безопасности: изменён");
				}
			}
			else
			{
				changes.Add("Наименование: " + entity.Name);
				// The key is masked here too; only the name is written out.
				changes.Add("Ключ безопасности: ***");
			}

			return changes;
		}

		/// <summary>
		/// Проверка модели
		/// </summary>
		/// <param name="model">Модель</param>
		private async Task ModelValidation(AssemblyGlobalConfigDto model)
		{
			// A blank name is rejected before any repository call is made.
			if (string.IsNullOrWhiteSpace(model.Name))
			{
				throw new Exception("Наименование не заполнено");
			}

			// The record's own id is passed along with the name to the duplicate-name check.
			if (await _repositoryManager.ApiSettingRepository.NameExistsAsync(model.Name, model.Id))
			{
				throw new Exception("Запись с таким наименованием уже существует");
			}
		}

		/// <summary>
		/// Создать параметр доступа к API
		/// </summary>
		/// <param name="model">Модель</param>
		/// <param name="login">Текущий пользователь</param>
		public async Task CreateAsync(AssemblyGlobalConfigDto model, string login)
		{
			try
			{
				// Rights are checked before validation, so a caller without rights gets the rights
				// error even for an invalid model.
				QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(login);

				if (user == null || !user.Allowed)
				{
					throw new Exception("У вас недостаточно прав для выполнения данной операции");
				}

				await ModelValidation(model);

				// The author stored on the record is the profile name from the rights lookup, not
				// the raw login.
				ApiSetting entity = new ApiSetting(model.Name, model.SecretKey, user.ProfileName);

				await _repositoryManager.ApiSettingRepository.AddAsync(entity);

				// Called without a model, so the log describes the full new record.
				List<string> changes = GetListOfChanges(entity);

				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Settings, OperationType.Create, DebugLevel.INFO,
					"Настройка API Системы: " + string.Join("; ", changes), null, user.ProfileName);
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Settings, OperationType.Create, DebugLevel.ERROR,
					"Создание нового параметра доступа к API Системы", ex, login);
				// A bare throw rethrows the original exception with its stack trace after the
				// error entry is written.
				throw;
			}
		}

		/// <summary>
		/// Изменить параметр доступа к API
		/// </summary>
		/// <param name="model">Модель</param>
		/// <param name="login">Текущий пользователь</param>
		public async Task UpdateAsync(AssemblyGlobalConfigDto model, string login)
		{
			try
			{
				QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(login);

				if (user == null || !user.Allowed)
				{
					throw new Exception("У вас недостаточно прав для выполнения данной операции");
				}

				await ModelValidation(model);

				ApiSetting entity = await _repositoryManager.ApiSettingRepository.GetAsync(model.Id);

				if (entity == null)
				{
					throw new Exception("Запись не найдена");
				}

				// Changes must be collected before entity.Update; afterwards the entity holds the
				// new values and the comparison would find no differences.
				List<string> changes = GetListOfChanges(entity, model);

				// The editor's profile name is passed along with the new values.
				entity.Update(model.Name, model.SecretKey, user.ProfileName);

				await _repositoryManager.ApiSettingRepository.UpdateAsync(entity);

				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Settings, OperationType.Update, DebugLevel.INFO,
					"Настройка API Системы: " + string.Join("; ", changes), null, user.ProfileName);
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Settings, OperationType.Read, DebugLevel.ERROR,
					"Редактирование параметров доступа к API Системы", ex, null);
				throw;
			}
		}

		/// <summary>
		/// Удалить параметры доступа к API
		/// </summary>
		/// <param name="ids">Список идентификаторов</param>
		/// <param name="login">Текущий пользователь</param>
		public async Task DeleteAsync(IEnumerable<Guid> ids, string login)
		{
			try
			{
				// An empty id list is rejected before the rights lookup.
				if (ids.Count() == 0)
				{
					throw new Exception("Полученный список ключей пуст");
				}

				QmUserRights user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(login);

				if (user == null || !user.Allowed)
				{
					throw new Exception("У вас недостаточно прав для выполнения данной операции");
				}

				// The records are loaded before deletion so their names are still available for
				// the log text.
				IReadOnlyList<ApiSetting> entities = await _repositoryManager.ApiSettingRepository.GetAsync(ids);

				// Select is lazy: the texts are built when AddAsync enumerates logs after the
				// delete, from the entities already in memory. One entry is made per record
				// returned by GetAsync.
				IEnumerable<SystemLog> logs = entities.Select(x => new SystemLog(
					Enums.Description(SubSystemType.Settings),
					Enums.Description(OperationType.Delete),
					Enums.Description(DebugLevel.INFO),
					"Настройка API Системы: " + string.Join("; ", GetListOfChanges(x)),
					"",
					user.ProfileName));

				// Deletion is by the given ids, not by the loaded entities.
				await _repositoryManager.ApiSettingRepository.DeleteAsync(ids);

				// All per-record INFO entries are written in one call.
				await _repositoryManager.SystemLogRepository.AddAsync(logs);
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Settings, OperationType.Delete, DebugLevel.ERROR,
					"Удаление параметров доступа к API Системы", ex, login);
				throw;
			}
		}

		/// <summary>
		/// Получить список наименований параметров доступа к API
		/// </summary>
		/// <param name="term">Поисковая подсказка</param>
		/// <returns>Список наименований</returns>
		public async Task<EntityResponseDto<IReadOnlyList<NameDto>>> GetKeyNameRecordsAsync(string term)
		{
			try
			{
				// The first argument is passed as null; only the search term narrows the names.
				IReadOnlyList<QmName> names = await _repositoryManager.ApiSettingRepository.GetKeyNamesAsync(null, term);

				// The repository's name rows are mapped to NameDto and wrapped in the response.
				return new EntityResponseDto<IReadOnlyList<NameDto>>(ServiceMapper.Mapper.Map<IReadOnlyList<NameDto>>(names));
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Settings, OperationType.Read, DebugLevel.ERROR,
					"Получение списка параметров доступа к API Системы", ex, null);
				throw;
			}
		}

		/// <summary>
		/// Получить параметр доступа к API
		/// </summary>
		/// <param name="id">Идентификатор записи</param>
		/// <returns>Параметр доступа к API</returns>
		public async Task<EntityResponseDto<AssemblyGlobalConfigDto>> GetRecordAsync(Guid id)
		{
			try
			{
				ApiSetting entity = await _repositoryManager.ApiSettingRepository.GetAsync(id);

				// A missing record becomes an exception, so it is logged as an ERROR and rethrown,
				// not returned as empty.
				if (entity == null)
				{
					throw new Exception("Запись не найдена");
				}

				return new EntityResponseDto<AssemblyGlobalConfigDto>(ServiceMapper.Mapper.Map<AssemblyGlobalConfigDto>(entity));
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Settings, OperationType.Read, DebugLevel.ERROR,
					"Получение параметров доступа к API Системы", ex, null);
				throw;
			}
		}

		/// <summary>
		/// Получить страницу параметров доступа к API
		/// </summary>
		/// <param name="search">Параметры поиска</param>
		/// <returns>Страница записей</returns>
		public async Task<DataTableResponseDto<AssemblyGlobalConfigDto>> GetRecordsAsync(SearchTableDto search)
		{
			try
			{
				// The count uses the same filters as the page query, so the totals match the rows.
				int totalRecords = await _repositoryManager.ApiSettingRepository.CountAsync(search.search_data, search.search_param, search.dt_start, search.dt_end);

				// Example: 45 records with 20 rows per page gives ceiling(2.25) = 3 pages; no
				// records gives 0 pages.
				int totalPages = totalRecords != 0 ? (int)Math.Ceiling((double)totalRecords / search.rows) : 0;

				// Pages are numbered from 1: page 1 skips 0 rows, page 3 with 20 rows skips 40.
				int skip = (search.page - 1) * search.rows;

				IReadOnlyList<ApiSetting> entities = await _repositoryManager.ApiSettingRepository.GetRecordsAsync(search.search_data, search.search_param,
					search.dt_start, search.dt_end, search.sord, search.sidx, skip, search.rows);

				return new DataTableResponseDto<AssemblyGlobalConfigDto>(totalPages, search.page, totalRecords,
					ServiceMapper.Mapper.Map<IReadOnlyList<AssemblyGlobalConfigDto>>(entities));
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Settings, OperationType.Read, DebugLevel.ERROR,
					"Получение списка параметров доступа к API Системы", ex, null);
				throw;
			}
		}

		/// <summary>
		/// Получить записи автозавершения при поиске
		/// </summary>
		/// <param name="search">Параметры поиска</param>
		/// <returns>Список значений</returns>
		public async Task<EntityResponseDto<IReadOnlyList<string>>> GetRecordsBySelectorAsync(SearchTableDto search)
		{
			try
			{
				// Autocomplete values come straight from the repository with the same four filters
				// and are only wrapped.
				return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.ApiSettingRepository.GetRecordsBySelectorAsync(
					search.search_data, search.search_param, search.dt_start, search.dt_end));
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Settings, OperationType.Read, DebugLevel.ERROR,
					"Получение записей автозавершения при поиске параметров доступа к API Системы", ex, null);
				throw;
			}
		}

		/// <summary>
		/// Экспорт параметров доступа к API
		/// </summary>
		/// <param name="search">Параметры поиска</param>
		/// <param name="format">Формат файла</param>
		/// <param name="template">Шаблон отчета</param>
		/// <returns>Файл отчета</returns>
		public async Task<FileDto> GetReportAsync(SearchTableDto search, string format, string template)
		{
			try
			{
				// The export uses the same paging as GetRecordsAsync, so only the requested page
				// goes into the file.
				IReadOnlyList<ApiSetting> entities = await _repositoryManager.ApiSettingRepository.GetRecordsAsync(search.search_data, search.search_param,
					search.dt_start, search.dt_end, search.sord, search.sidx, (search.page - 1) * search.rows, search.rows);

				// The generator gets DTOs, not entities, together with the format and template
				// strings, and returns the file bytes.
				byte[] content = _reportGenerator.BuildApiSettingReport(ServiceMapper.Mapper.Map<IReadOnlyList<AssemblyGlobalConfigDto>>(entities), format, template);

				// The file name is fixed; only the format varies with the request.
				return new FileDto("параметры доступа к API Системы", format, content);
			}
			catch (Exception ex)
			{
				await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Settings, OperationType.Read, DebugLevel.ERROR,
					"Экспорт параметров доступа к API Системы", ex, null);
				throw;
			}
		}
	}
}
