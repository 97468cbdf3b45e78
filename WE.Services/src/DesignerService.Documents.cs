/*
 * Builds LINQ expression predicates for electronic library documents from table search parameters,
 * and uses them to page, autocomplete, fetch and delete documents through the repository manager.
 * Two predicate builders serve different audiences: one starts from the user's view-rights
 * predicate, the other from public visibility flags, and each then adds an optional text clause
 * chosen by search_param and a DateOfChange range. Listing methods run one predicate through a
 * count query and a paged query and map the entities with ServiceMapper. Each public method writes
 * failures to the system log and rethrows the original exception. The predicate builders lower and
 * trim search_data on the passed search object in place.
 */
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Предикат документов, соответствующий параметрам поиска таблицы документов
        /// </summary>
        /// <param name="search">Параметры поиска таблицы</param>
        /// <param name="sectionId">Ключ раздела библиотеки</param>
        /// <param name="userFilialId">Ключ области данных пользователя</param>
        Expression<Func<Document, bool>> GetDocumentSearchPredicate(SearchTableDto search, Guid? sectionId, Guid? userFilialId)
        {
            try
            {

                // Starts from the view-rights predicate for the requested area, section and user's
                // area, so every text and date clause added below only narrows the set the user
                // may already see.
                Expression<Func<Document, bool>> predicate = GetDocumentViewRightPredicate(search.filialid, sectionId, userFilialId);

                if (!String.IsNullOrEmpty(search.search_data))
                {
                    // The search object is changed in place: the clauses below read
                    // search.search_data through the captured object, so the lowered, trimmed text
                    // is what reaches the query, and the caller's object keeps that text
                    // afterwards.
                    search.search_data = search.search_data.ToLower().Trim();

                    // search_param is compared with DocumentSearchParam values cast to int; a
                    // value matching no case adds no text filter, leaving only rights and dates.
                    switch (search.search_param)
                    {
                        case (int)DocumentSearchParam.AllRecords:

                            // Matches either a case-insensitive name fragment or a fragment of the
                            // number's text, so "2" finds document 123 as well as any name
                            // containing 2.
                            predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data) ||
                                                               (m.Num.HasValue && m.Num.ToString().Contains(search.search_data)));
                            break;

                        case (int)DocumentSearchParam.ByNum:

                            // ByNum needs an exact whole number; text such as "12a" fails the
                            // parse, no number clause is added, and the search is not narrowed by
                            // the text at all.
                            if (int.TryParse(search.search_data, out int num))
                                predicate = predicate.And(m => m.Num.HasValue && m.Num == num);

                            break;

                        case (int)DocumentSearchParam.ByName:

                            predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));

                            break;

                        case (int)DocumentSearchParam.ByUser:

                            // Documents with no recorded editor are excluded before the ToLower
                            // call, so only entries with a non-empty UserHasChanged are compared.
                            predicate = predicate.And(m => !String.IsNullOrEmpty(m.UserHasChanged) &&
                                                                 m.UserHasChanged.ToLower().Contains(search.search_data));
                            break;
                    }
                }

                // The date range on DateOfChange is applied last and whether or not search text
                // was given; how open bounds behave is decided by WhereDateBetween.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicate;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Предикат общедоступных документов, соответствующий параметрам поиска таблицы документов
        /// </summary>
        /// <param name="search">Параметры поиска таблицы</param>
        /// <param name="sectionId">Ключ раздела библиотеки</param>
        Expression<Func<Document, bool>> GetPublicDocumentSearchPredicate(SearchTableDto search, Guid? sectionId)
        {
            try
            {
                // Starts from an always-true predicate instead of a rights predicate, since public
                // listings do not depend on any user's area.
                Expression<Func<Document, bool>> predicate = PredicateBuilder.True<Document>();

                // Both the document and its section must be non-internal; an internal section
                // hides all of its documents even when they are not internal themselves.
                predicate = predicate.And(m => !m.Internal && !m.Section.Internal);

                // A section key takes priority over the area key: when both are given only the
                // section filter applies, and with neither the list spans every public document.
                if (sectionId.HasValue)
                    predicate = predicate.And(m => m.SectionId == sectionId.Value);
                else if (search.filialid.HasValue)
                    predicate = predicate.And(m => m.Section.FilialId == search.filialid.Value);

                if (!String.IsNullOrEmpty(search.search_data))
                {
                    search.search_data = search.search_data.ToLower().Trim();

                    // There is no ByUser case here, so a user search on public documents adds no
                    // text filter.
                    switch (search.search_param)
                    {
                        case (int)DocumentSearchParam.AllRecords:

                            // && binds before ||, so this is the same either-number-or-name test
                            // as the AllRecords clause of the rights-based search.
                            predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(search.search_data) ||
                                                                   m.Name.ToLower().Contains(search.search_data));
                            break;

                        case (int)DocumentSearchParam.ByNum:

                            if (int.TryParse(search.search_data, out int num))
                                predicate = predicate.And(m => m.Num.HasValue && m.Num == num);

                            break;

                        case (int)DocumentSearchParam.ByName:

                            predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));

                            break;
                    }
                }

                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicate;
            }
            catch
            {
                throw;
            }
        }

        public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetDocumentsAsync(Guid? filialId, Guid? sectionId, string userName, string term = "")
        {
            try
            {
                Guid? userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                // Only view rights are applied here, with no search-parameter or date clauses; the
                // term goes to the repository separately.
                var predicate = GetDocumentViewRightPredicate(filialId, sectionId, userFilialId);

                var query = await _repositoryManager.DocumentRepository.GetKeyNamesAsync(predicate, term);

                return new EntityResponseDto<IReadOnlyList<TextDto>>(ServiceMapper.Mapper.Map<List<TextDto>>(query));
            }
            catch (Exception ex)
            {
                // Failures are written to the system log under the Designer subsystem as a read
                // error, then the original exception is rethrown unchanged.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR,
                                                                      "Получение списка документов электронной библиотеки",
                                                                      ex);
                throw;
            }
        }

        public async Task<DataTableResponseDto<DocumentTableDto>> GetDocumentsAsync(SearchTableDto search, Guid? sectionId, string userName)
        {
            try
            {
                Guid? userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                var predicate = GetDocumentSearchPredicate(search, sectionId, userFilialId);

                var orderBy = GetDocumentOrderPredicate(search);

                // The count and the page query share one predicate, so total_records describes
                // exactly the rows being paged.
                int total_records = await _repositoryManager.DocumentRepository.CountAsync(predicate);
                // Pages are rounded up: 45 records at 20 rows gives ceil(2.25) = 3 pages; with no
                // records the page count is 0 rather than computed.
                int total_pages = total_records != 0
                            ? (int)Math.Ceiling((double)total_records / (double)search.rows)
                            : 0;
                // page is 1-based: page 3 with 20 rows skips 40 records and takes the next 20.
                var documents = await _repositoryManager.DocumentRepository.GetDocumentsAsync(predicate, orderBy,
                                                                                              (search.page - 1) * search.rows,
                                                                                              search.rows);
                return new DataTableResponseDto<DocumentTableDto>(total_pages, search.page, total_records,
                                                                    ServiceMapper.Mapper.Map<IReadOnlyList<DocumentTableDto>>(documents));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR,
                                                                      "Получение списка документов электронной библиотеки",
                                                                      ex);
                throw;
            }
        }

        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetDocumentAutocompleteRecordsAsync(SearchTableDto search, Guid? sectionId, string userName)
        {
            try
            {
                // term stays empty for null, empty or whitespace input, and Contains with an empty
                // string matches any value, so the clauses below then filter only by their
                // HasValue and non-empty checks.
                string term = "";

                if (!String.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }
                // Name is the default suggestion column and ordering; the ByNum and ByUser cases
                // switch both to their own column so suggestions match the field being searched.
                Expression<Func<Document, string>> selector = x => x.Name;

                Guid? userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

                Expression<Func<Document, bool>> predicate = GetDocumentViewRightPredicate(search.filialid, sectionId, userFilialId);
                Func<IQueryable<Document>, IOrderedQueryable<Document>> orderPredicate = x => x.OrderBy(m => m.Name);

                // Unlike the table search, this switch runs even when term is empty, and ByNum
                // uses a substring of the number's text rather than an exact parse, so typing "12"
                // suggests 12, 120 and 312.
                switch (search.search_param)
                {
                    case (int)DocumentSearchParam.AllRecords:

                        predicate = predicate.And(m => m.Name.ToLower().Contains(term) ||
                                                       (m.Num.HasValue && m.Num.ToString().Contains(term)));

                        break;
                    case (int)DocumentSearchParam.ByNum:

                        selector = x => x.Num.ToString();
                        orderPredicate = x => x.OrderBy(m => m.Num);
                        predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));

                        break;
                    case (int)DocumentSearchParam.ByName:

                        predicate = predicate.And(m => m.Name.ToLower().Contains(term));

                        break;
                    case (int)DocumentSearchParam.ByUser:

                        selector = x => x.UserHasChanged;
                        orderPredicate = x => x.OrderBy(m => m.UserHasChanged);
                        predicate = predicate.And(m => !String.IsNullOrEmpty(m.UserHasChanged) &&
                                                    m.UserHasChanged.ToLower().Contains(term));

                        break;
                }

                // The date range is added after the text clause, matching the table search so
                // suggestions come from the same date window.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // The selector and order chosen in the switch decide which column's values come
                // back; 15 is passed to the repository together with them.
                var items = await _repositoryManager.DocumentRepository.GetUniqueElementsAsync(predicate, orderPredicate,
                                                                                                   selector, 15);

                return new EntityResponseDto<IReadOnlyList<string>>(items);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR,
                                                                      "Получение записей автозавершения при поиске документов библиотеки",
                                                                      ex);
                throw;
            }
        }

        public async Task<DataTableResponseDto<DocumentTableDto>> GetPublicDocumentsAsync(SearchTableDto search, Guid? sectionId, string userName)
        {
            try
            {
                // No user area is looked up for public documents; userName is used only in the
                // error log entry.
                var predicate = GetPublicDocumentSearchPredicate(search, sectionId);

                var orderBy = GetDocumentOrderPredicate(search);

                int total_records = await _repositoryManager.DocumentRepository.CountAsync(predicate);
                int total_pages = total_records != 0
                            ? (int)Math.Ceiling((double)total_records / (double)search.rows)
                            : 0;
                var documents = await _repositoryManager.DocumentRepository.GetDocumentsAsync(predicate, orderBy,
                                                                                              (search.page - 1) * search.rows,
                                                                                              search.rows);
                return new DataTableResponseDto<DocumentTableDto>(total_pages, search.page, total_records,
                                                                    ServiceMapper.Mapper.Map<IReadOnlyList<DocumentTableDto>>(documents));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR,
                                                                      "Получение списка общедоступных документов электронной библиотеки",
                                                                      ex, userName);
                throw;
            }
        }

        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetPublicDocumentAutocompleteRecordsAsync(SearchTableDto search, Guid? sectionId, string userName)
        {
            try
            {
                string term = "";

                if (!String.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }
                Expression<Func<Document, string>> selector = x => x.Name;
                // The public predicate is built without search_data, so the only text filter is
                // the one the switch below adds with the term.
                string searchData = search.search_data;
                // search_data is cleared only for this call and restored right after, so the
                // caller's object ends unchanged while the visibility, section, area and date
                // clauses still apply.
                search.search_data = null;
                var predicate = GetPublicDocumentSearchPredicate(search, sectionId);
                search.search_data = searchData;
                Func<IQueryable<Document>, IOrderedQueryable<Document>> orderPredicate = x => x.OrderBy(m => m.Name);

                // No ByUser case: for that or any unmatched parameter the suggestions are names
                // limited only by visibility, section or area, and dates.
                switch (search.search_param)
                {
                    case (int)DocumentSearchParam.AllRecords:

                        predicate = predicate.And(m => m.Name.ToLower().Contains(term) ||
                                                       (m.Num.HasValue && m.Num.ToString().Contains(term)));

                        break;
                    case (int)DocumentSearchParam.ByNum:

                        selector = x => x.Num.ToString();
                        orderPredicate = x => x.OrderBy(m => m.Num);
                        predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));

                        break;
                    case (int)DocumentSearchParam.ByName:

                        predicate = predicate.And(m => m.Name.ToLower().Contains(term));

                        break;
                }

                var items = await _repositoryManager.DocumentRepository.GetUniqueElementsAsync(predicate, orderPredicate,
                                                                                                   selector, 15);

                return new EntityResponseDto<IReadOnlyList<string>>(items);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR,
                                                                      "Получение записей автозавершения при поиске общедоступных документов электронной библиотеки",
                                                                      ex, userName);
                throw;
            }
        }

        public async Task<EntityResponseDto<DocumentDto>> GetDocumentAsync(Guid id)
        {
            try
            {
                var document = await _repositoryManager.DocumentRepository.GetDocumentAsync(id);

                // A missing key becomes a generic exception so it is logged and rethrown like any
                // other read failure.
                if (document == null)
                {
                    throw new Exception("Запись не найдена");
                }

                return new EntityResponseDto<DocumentDto>(ServiceMapper.Mapper.Map<DocumentDto>(document));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR,
                                                                      $"Получение документа электронной библиотеки {id}",
                                                                      ex);
                throw;
            }
        }

        public async Task<IReadOnlyList<DocumentDto>> DeleteDocumentsAsync(Guid[] ids, string userName)
        {
            try
            {
                // An empty key array is refused before any query runs; the condition amounts to
                // ids.Length == 0.
                if (ids.Length == 0 == true)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }

                // Documents are loaded first so the area and rights checks can use them and so the
                // returned list describes what was removed.
                var docs = await _repositoryManager.DocumentRepository.GetDocumentsAsync(ids);

                if (docs.Count == 0)
                {
                    throw new Exception("Записи не найдены");
                }

                // All loaded documents must share one FilialId; two documents from one area and
                // one from another give two groups, and the whole batch is refused.
                var areas = docs.GroupBy(m => m.FilialId);

                if (areas.Count() != 1)
                {
                    throw new Exception("Операция множественного удаления доступна для записей, относящихся к одной области данных");
                }

                // Despite its name, this holds the area of the documents, taken from the first one
                // since the check above guarantees they all share it.
                Guid? userFilialId = docs[0].FilialId;

                // Documents of the root data area can never be deleted through this method,
                // whatever the user's rights.
                if (userFilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Удаление документов корневой области данных запрещено");
                }

                // Edit rights are checked for the documents' area; a null result is treated the
                // same as a denial.
                var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, userFilialId);

                if (rights is null || !rights.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Deletion runs only after every check has passed, so any exception thrown above
                // leaves the documents in place.
                await _repositoryManager.DocumentRepository.DeleteAsync(ids);

                // The returned DTOs come from the entities loaded before deletion.
                return ServiceMapper.Mapper.Map<IReadOnlyList<DocumentDto>>(docs);
            }
            catch (Exception ex)
            {
                // Delete failures are logged as a delete error together with the user's name, then
                // rethrown.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Delete, DebugLevel.ERROR,
                                                                      "Удаление документов электронной библиотеки",
                                                                       ex, userName);
                throw;
            }
        }
    }
}
