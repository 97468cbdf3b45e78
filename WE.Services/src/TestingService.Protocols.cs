/*
 * Handles search autocompletion, bulk deletion and report export for test protocols in the testing
 * service. The autocomplete and export paths first fetch the user's system-data edit rights. They
 * pass those rights and the search settings to GetProtocolSearchPredicate, then narrow or sort the
 * query and hand it to the protocol repository. Deletion instead looks up the filial ids of the
 * given records and checks filial-level rights before deleting. Every method writes an ERROR entry
 * to the system log on any exception and then rethrows it, so callers still see the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;

namespace WE.Services
{
    #region Класс

    /// <summary>
    /// Сервис реализации бизнес-логики, связанной с проверкой знания нормативно-технической документации
    /// </summary>
    internal sealed partial class TestingService : ITestingService
    {
        #region Методы

        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetProtocolAutocompleteRecordsAsync(SearchTableDto search, string userName)
        {
            try
			{
                // The term stays empty when search_data is null or whitespace. Otherwise it is
                // lowercased and trimmed so it lines up with the ToLower comparisons below.
                string term = "";
                if (!string.IsNullOrWhiteSpace(search.search_data))
                    term = search.search_data.ToLower().Trim();

                // The selector and the ordering default to the Name column. The switch replaces
                // both, along with the filter, so the returned strings, their sort and the match
                // all use the same column.
                Expression<Func<Protocol, string>> selector = x => x.Name;

                QmUserRights rights = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                var p = GetProtocolSearchPredicate(search, rights);

                Func<IQueryable<Protocol>, IOrderedQueryable<Protocol>> doc = (x) => x.OrderBy(m => m.Name);
                // search_param picks the column: 0 is Name, 1 is ProgramName, 2 is FilialName, 3
                // is DepartmentName and 4 is PostName. Any other value keeps the Name selector and
                // ordering but adds no term filter at all.
                switch (search.search_param)
                {
                    case 0:
                        p = p.And(m => m.Name.ToLower().Contains(term));
                        break;

                    case 1:
                        selector = x => x.ProgramName;
                        doc = (x) => x.OrderBy(m => m.ProgramName);
                        // Rows with a null or empty value in the chosen column are excluded, so
                        // blanks are never offered as suggestions.
                        p = p.And(m => !string.IsNullOrEmpty(m.ProgramName) &&
                                m.ProgramName.ToLower().Contains(term));
                        break;

                    case 2:
                        selector = x => x.FilialName;
                        doc = (x) => x.OrderBy(m => m.FilialName);
                        p = p.And(m => !string.IsNullOrEmpty(m.FilialName) &&
                                m.FilialName.ToLower().Contains(term));
                        break;

                    case 3:
                        selector = x => x.DepartmentName;
                        doc = (x) => x.OrderBy(m => m.DepartmentName);
                        p = p.And(m => !string.IsNullOrEmpty(m.DepartmentName) &&
                                m.DepartmentName.ToLower().Contains(term));
                        break;

                    case 4:
                        selector = x => x.PostName;
                        doc = (x) => x.OrderBy(m => m.PostName);
                        p = p.And(m => !string.IsNullOrEmpty(m.PostName) &&
                                 m.PostName.ToLower().Contains(term));
                        break;
                }

                // The DateTesting range is added after the column filter, whatever search_param
                // is.
                p = p.WhereDateBetween(x => x.DateTesting, search.dt_start, search.dt_end);
                // Passes the combined predicate, the ordering, the selector and the value 15 to
                // the repository, then wraps the returned strings in the response unchanged.
                var res = await _repositoryManager.ProtocolRepository.GetUniqueElementsAsync(p, doc, selector, 15);
                return new EntityResponseDto<IReadOnlyList<string>>(res);
			}
			catch (Exception ex)
			{
                await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Business, Domain.Core.Enums.OperationType.Read,
                    Domain.Core.Enums.DebugLevel.ERROR, "Получение записей автозавершения при поиске протоколов контроля", ex);
                // After logging, throw; rethrows the original exception with its stack trace.
                // Unlike the delete path, this log entry does not carry userName.
                throw;
			}
        }

        public async Task DeleteProtocolsAsync(Guid[] ids, string userName)
        {
            try
			{
                // Rejects an empty key array before any repository call.
                if(ids.Length == 0)
                    throw new Exception("Полученный список ключей пуст");

                var res = await _repositoryManager.ProtocolRepository.GetFilialIdsByEntityIdsAsync(ids);
                // The ids must resolve to exactly one filial value. A count of zero or of two or
                // more fails, so the single rights check below covers every record in the batch.
                if (res.Count() != 1)
                    throw new Exception("Операция множественного удаления доступна для записей, относящихся к одной структурной единице");

                QmUserRights rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, res.ElementAt(0));
                // A null rights object and Allowed set to false both deny the deletion.
                if (rights == null || !rights.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                await _repositoryManager.ProtocolRepository.DeleteAsync(ids);
            }
            catch (Exception ex)
            {
                // The validation exceptions thrown above are also caught here, so they are logged
                // with the user name before being rethrown.
                await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Business, Domain.Core.Enums.OperationType.Delete,
                    Domain.Core.Enums.DebugLevel.ERROR, "Удаление протоколов контроля", ex, userName);
                throw;
            }
        }
        public async Task<FileDto> GetProtocolReportAsync(SearchTableDto search, string userName, string format, string template)
        {
            try
            {
                QmUserRights rights = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                var func = GetProtocolSearchPredicate(search, rights);
                var sorts = GetProtocolOrderPredicate(search);
                // Only one page is exported. For example, with page 3 and rows 20, (3 - 1) * 20 =
                // 40 records are skipped and the next 20 are taken.
                var res = await _repositoryManager.ProtocolRepository.GetProtocolsAsync(func, sorts, (search.page - 1) * search.rows, search.rows);
                // Repository entities are mapped to ProtocolTableDto through the shared
                // ServiceMapper before the report generator builds the output in the requested
                // format and template.
                var report = _reportGenerator.BuildProtocolReport(ServiceMapper.Mapper.Map<IReadOnlyList<ProtocolTableDto>>(res), format, template);

                // The same format string goes to both the generator and the returned FileDto.
                return new FileDto("Протоколы контроля", format, report);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Business, Domain.Core.Enums.OperationType.Read, 
                    Domain.Core.Enums.DebugLevel.ERROR, "Экспорт протоколов контроля", ex);
                throw;
            }
        }


        #endregion
    }

    #endregion
}
