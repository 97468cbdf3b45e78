/*
 * Builds the lists of electronic-library sections shown to a user: flat key/name lists,
 * autocomplete values and a paged table laid out as a tree. Each public method first looks up the
 * user's filial and passes it, with the selected filial, to GetSectionViewRightPredicate, which
 * decides which sections the user may see. The table path loads the permitted sections in a column
 * order, flattens them into parent-then-children rows with dotted full numbers, and only then
 * applies text filters, date filters and paging in memory. Failures in public methods are written
 * to the system log and rethrown.
 */
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;
using System.Linq.Expressions;
using WE.Domain.Core.QueryModels;

namespace WE.Services;

/// <summary>
/// Класс DesignerService (сервис по управлению объектами).
/// </summary>
internal sealed partial class DesignerService : IDesignerService
{
    /// <summary>
    /// Свойство RepositoryManager (менеджер репозиториев).
    /// </summary>
    private readonly IRepositoryManager _repositoryManager;

    /// <summary>
    /// Свойство ReportGenerator (генератор отчетов).
    /// </summary>
    private readonly IReportGenerator _reportGenerator;

    #region Constructors

    /// <summary>
    /// Конструктор класса DesignerService.
    /// </summary>
    /// <param name="repositoryManager">Менеджер репозиториев</param>
    /// <param name="reportGenerator">Генератор отчетов</param>
    public DesignerService(IRepositoryManager repositoryManager, IReportGenerator reportGenerator)
    {
        // Both dependencies are required up front, so a missing one fails at construction rather
        // than on the first call.
        _repositoryManager = repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));
        _reportGenerator = reportGenerator ?? throw new ArgumentNullException(nameof(reportGenerator));
    }

    #endregion

    #region Section

    #region Common

    /// <summary>
    /// Метод возвращает условие для выборки разделов библиотеки(какие отображать пользователю, а какие нет 
    /// при выборке разделов библиотеки пользователем по выбранному им филиалу).
    /// </summary>
    /// <param name="filialId">Выбранный в дереве филиал</param>
    /// <param name="userFilialId">Филиал, к которому относится пользователь</param>
    /// <returns>Условие</returns>
    private Expression<Func<Section, bool>> GetSectionViewRightPredicate(Guid? filialId, Guid? userFilialId)
    {
        try
        {
            // Starts from an always-true predicate so each branch below can simply AND its
            // conditions onto it.
            var predicate = PredicateBuilder.True<Section>();

            #region Filial selected

            // Example: a user from filial A who selects filial B sees only B's non-internal
            // sections, while selecting A shows all of A's sections, internal ones included.
            if (filialId != null)
            {
                predicate = predicate.And(m => m.FilialId == filialId);

                // Internal sections are visible only when the selected filial is the user's own; a
                // user with no filial never sees internal ones.
                if (userFilialId == null || userFilialId.Value != filialId.Value)
                {
                    predicate = predicate.And(m => !m.Internal);
                }
            }

            #endregion

            #region Filial not selected

            else if (userFilialId != null)
            {
                // With no filial selected, a user with a filial sees every section of their own
                // filial plus the non-internal sections of all filials.
                predicate = predicate.And(m => m.FilialId == userFilialId.Value || !m.Internal);
            }
            else
            {
                // Neither a selected filial nor a user filial: only non-internal sections remain.
                predicate = predicate.And(m => !m.Internal);
            }

            #endregion

            return predicate;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <inheritdoc cref="IDesignerService" />
    public async Task<EntityResponseDto<IReadOnlyList<TextDto>>> GetSectionsAsync(Guid? filialId, string userName,
        string term = "")
    {
        try
        {
            // The user's filial is read first because the visibility rules depend on it; the
            // search term is passed on to the repository together with the rights predicate.
            var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            var predicate = GetSectionViewRightPredicate(filialId, userFilialId);
            var dbSections = await _repositoryManager.SectionRepository.GetKeyNamesAsync(predicate, term);
            return new EntityResponseDto<IReadOnlyList<TextDto>>(
                ServiceMapper.Mapper.Map<List<TextDto>>(dbSections));
        }
        catch (Exception exc)
        {
            // The failure is recorded in the system log before the plain throw rethrows it, so the
            // caller still receives the original exception.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Server,
                OperationType.Read, DebugLevel.ERROR,
                "Получение списка разделов электронной библиотеки", exc);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetSectionAutocompleteRecordsAsync(SearchTableDto search
        , string userName)
    {
        try
        {
            // An empty term makes every Contains check below true, so an empty search returns
            // values from all sections allowed by the rights and date conditions.
            var term = "";

            if (!string.IsNullOrWhiteSpace(search.search_data))
            {
                term = search.search_data.ToLower().Trim();
            }

            //Fill conditions
            Expression<Func<Section, string>> selector = x => x.Name;
            // These defaults suggest and sort by section name; only the code and user cases
            // replace them.
            Func<IQueryable<Section>, IOrderedQueryable<Section>> orderBy = x => x.OrderBy(m => m.Name);
            var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            var predicate = GetSectionViewRightPredicate(search.filialid, userFilialId);

            //Defines the expected result
            switch (search.search_param)
            {
                //Generic
                case 0:
                    // A search_param outside 0 to 3 adds no text condition, leaving only the
                    // rights and date conditions.
                    predicate = predicate.And(m => m.Name.ToLower().Contains(term) ||
                                                   (m.Num != null && m.Num.ToString().Contains(term)));
                    break;

                //ByCode
                case 1:
                    // Numbers are matched as text, so the term "1" matches sections 1, 10 and 21,
                    // and sections without a number are excluded.
                    selector = x => x.Num.ToString();
                    orderBy = x => x.OrderBy(m => m.Num);
                    predicate = predicate.And(m => m.Num != null && m.Num.ToString().Contains(term));
                    break;

                //ByName
                case 2:
                    predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                    break;

                //ByUser
                case 3:
                    // Suggestions become the names of users who last changed a section; sections
                    // with no such user are skipped.
                    selector = x => x.UserHasChanged;
                    orderBy = x => x.OrderBy(m => m.UserHasChanged);
                    predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) &&
                                                   m.UserHasChanged.ToLower().Contains(term));
                    break;
            }

            //Wee look for records changed between fromDate and toDate
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            //Run query
            return new EntityResponseDto<IReadOnlyList<string>>(
                await _repositoryManager.SectionRepository.GetUniqueElementsAsync(predicate, orderBy, selector,
                    15));
        }
        catch (Exception exc)
        {
            // Logged and rethrown like the other public methods, so a failed autocomplete still
            // reaches the caller.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Server,
                OperationType.Read, DebugLevel.ERROR,
                "Получение записей автозавершения при поиске разделов библиотеки", exc);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<DataTableResponseDto<SectionTableDto>> GetSectionsAsync(SearchTableDto search, string userName)
    {
        try
        {
            //Filtering conditions
            var orderBy = GetSectionOrderPredicate(search);
            // The rights predicate is applied in the query, so hidden sections never reach the
            // tree or the counts below.
            var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            var predicate = GetSectionViewRightPredicate(search.filialid, userFilialId);
            // The database order comes from GetSectionOrderPredicate; it fixes the order of
            // siblings inside the tree built later.
            var dbSections = await _repositoryManager.SectionRepository.GetSectionsAsync(predicate, orderBy);

            //Sorting by quest_count in tree table
            if (search.sidx == "questCount")
            {
                //By ASC
                if (search.sord == "asc")
                {
                    // questCount has no key in GetSectionOrderPredicate, so the query was ordered
                    // by Num; the rows are re-sorted here in memory, by filial name first and then
                    // by question count.
                    dbSections = dbSections.OrderBy(m => m.FilialName).ThenBy(m => m.QuestCount).ToList();
                }

                //By DESC
                else
                {
                    dbSections = dbSections.OrderBy(m => m.FilialName).ThenByDescending(m => m.QuestCount).ToList();
                }
            }

            //Make tree list
            var recordList = ListSectionInTableTree(dbSections);

            #region Filtering

            // Filters run on the already flattened tree, so a matching child row can appear
            // without its parent rows.
            if (!string.IsNullOrEmpty(search.search_data))
            {
                // The lowered, trimmed text is written back into the caller's search object. Code
                // comparisons below use FullNum without lowering it.
                search.search_data = search.search_data.ToLower().Trim();

                switch (search.search_param)
                {
                    //Default
                    case 0:
                        recordList = recordList.Where(m => (!string.IsNullOrEmpty(m.FullNum)
                                                            && m.FullNum.Contains(search.search_data)) ||
                                                           m.Name.ToLower().Contains(search.search_data)).ToList();
                        break;

                    //By code
                    case 1:
                        recordList = recordList.Where(m => !string.IsNullOrEmpty(m.FullNum) &&
                                                           m.FullNum.Contains(search.search_data)).ToList();
                        break;

                    //By name
                    case 2:
                        recordList = recordList.Where(m => m.Name.ToLower().Contains(search.search_data)).ToList();
                        break;

                    //By user
                    case 3:
                        recordList = recordList.Where(m => !string.IsNullOrEmpty(m.UserHasChanged) &&
                                                           m.UserHasChanged.ToLower()
                                                               .Contains(search.search_data)).ToList();
                        break;
                }
            }

            //Filtering by date
            DateTime dt;

            //fromDate
            DateTime? dtStart = null;
            // A date that fails to parse is treated as absent, so that bound is not applied.
            if (!string.IsNullOrEmpty(search.dt_start) && DateTime.TryParse(search.dt_start, out dt))
            {
                dtStart = dt;
            }

            //toDate
            DateTime? dtEnd = null;
            if (!string.IsNullOrEmpty(search.dt_end) && DateTime.TryParse(search.dt_end, out dt))
            {
                dtEnd = dt;
            }

            if (dtStart.HasValue && dtEnd.HasValue)
            {
                // Both bounds are inclusive; with only one date given, just that side is checked.
                recordList = recordList.Where(x => x.DateOfChange.CompareTo(dtStart.Value) >= 0 &&
                                                   x.DateOfChange.CompareTo(dtEnd.Value) <= 0).ToList();
            }
            else if (dtStart.HasValue && !dtEnd.HasValue)
            {
                recordList = recordList.Where(x => x.DateOfChange.CompareTo(dtStart.Value) >= 0).ToList();
            }
            else if (dtEnd.HasValue && !dtStart.HasValue)
            {
                recordList = recordList.Where(x => x.DateOfChange.CompareTo(dtEnd.Value) <= 0).ToList();
            }

            #endregion

            //Pagination
            var records = recordList.Count;
            // Example: 23 records with rows = 10 give Math.Ceiling(2.3) = 3 pages; no records give
            // 0 pages.
            var totalPages = records > 0 ? (int)Math.Ceiling(records / (double)search.rows) : 0;

            // Pages are numbered from 1: page 3 skips (3 - 1) * 10 = 20 rows and takes the last 3.
            return new DataTableResponseDto<SectionTableDto>(totalPages, search.page, records,
                recordList.Skip((search.page - 1) * search.rows).Take(search.rows).ToList());
        }
        catch (Exception exc)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Server,
                OperationType.Read, DebugLevel.ERROR,
                "Получение списка разделов электронной библиотеки в виде табличного дерева", exc);
            throw;
        }
    }

    /// <summary>
    /// Метод рекурсивно добавляет разделы в иерархический список.
    /// </summary>
    /// <param name="parentId">Идентификатор родительского раздела</param>
    /// <param name="parentPath">Родительский порядковый номер</param>
    /// <param name="dbSections">Множество разделов</param>
    /// <param name="sectionTree">Иерархический список</param>
    private void GetTableTreeNode(Guid parentId, string parentPath
        , IReadOnlyList<QmSectionTable> dbSections, List<SectionTableDto> sectionTree)
    {
        try
        {
            // Where keeps the input order, so siblings come out in the order of dbSections;
            // children are looked up in the whole list, not only in one filial's group.
            foreach (var section in dbSections.Where(m => m.ParentId == parentId))
            {
                // Example: a section numbered 4 under the path "2.3" gets the full number "2.3.4".
                var fullNum = $"{parentPath}.{section.Num}";

                sectionTree.Add(new SectionTableDto(section.Id
                    , section.Num
                    , section.Name
                    , section.ParentId
                    , section.ParentName
                    , section.Internal
                    , section.FilialId
                    , section.FilialName
                    , section.UserHasChanged
                    , section.DateOfChange
                    , fullNum
                    , section.DocCount
                    , section.QuestCount));

                // Depth-first recursion puts each section's whole subtree directly after it,
                // before its next sibling.
                GetTableTreeNode(section.Id, fullNum, dbSections, sectionTree);
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Метод возвращает список разделов для вывода в виде табличного дерева.
    /// </summary>
    /// <param name="dbSections">Множество разделов</param>
    /// <returns>Множество разделов</returns>
    private List<SectionTableDto> ListSectionInTableTree(IReadOnlyList<QmSectionTable> dbSections)
    {
        try
        {
            // Rows are appended in display order; the top-level sections of each filial start the
            // walk down their subtrees.
            var sectionTree = new List<SectionTableDto>();

            //Groupping section by referencee branch
            foreach (var branch in dbSections.GroupBy(m => m.FilialId))
            {
                // GroupBy keeps the order in which filials first appear, so filial blocks follow
                // the order of the loaded sections. Only sections without a parent start a branch.
                foreach (var section in branch.Where(m => m.ParentId == null))
                {
                    var fullNum = $"{section.Num}";

                    sectionTree.Add(new SectionTableDto(section.Id
                        , section.Num
                        , section.Name
                        , section.ParentId
                        , section.ParentName
                        , section.Internal
                        , section.FilialId
                        , section.FilialName
                        , section.UserHasChanged
                        , section.DateOfChange
                        , fullNum
                        , section.DocCount
                        , section.QuestCount));

                    // A section is reached only through its parent, so one whose parent is not in
                    // dbSections never appears in the result.
                    GetTableTreeNode(section.Id, fullNum, dbSections, sectionTree);
                }
            }

            return sectionTree;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Метод возвращает сортировку разделов по колонке таблицы.
    /// </summary>
    /// <param name="search">Параметры поиска</param>
    /// <returns>Сортировка</returns>
    private Func<IQueryable<Section>, IOrderedQueryable<Section>> GetSectionOrderPredicate(SearchTableDto search)
    {
        // Maps the sidx column name to a sort key; any other name, questCount included, sorts by
        // Num.
        Expression<Func<Section, object>> key = search.sidx switch
        {
            "name" => m => m.Name,
            "internal" => m => m.Internal,
            "filialName" => m => m.Filial.Name,
            "docCount" => m => m.Documents.Count,
            "userHasChanged" => m => m.UserHasChanged,
            "dateOfChange" => m => m.DateOfChange,
            _ => m => m.Num
        };
        // Only the exact value "asc" sorts ascending; any other sord value, null included, sorts
        // descending.
        return search.sord == "asc" ? x => x.OrderBy(key) : x => x.OrderByDescending(key);
    }

    /// <summary>
    /// Метод рекурсивно добавляет разделы в дерево: разделы приходят в обратном порядке номеров,
    /// каждый вставляется сразу за родителем (в позицию elementOrder), так что дерево идёт по
    /// возрастанию номеров.
    /// </summary>
    private void ListSectionToTree(IReadOnlyList<QmSectionTable> sections, Guid? parentId, string parentNum, int level,
        ref List<SectionTreeDto> records, ref bool isRecOpen, ref int i, ref int elementOrder)
    {
        // The insert position is fixed once per parent, so every sibling goes to the same slot,
        // just after the parent.
        var position = elementOrder;
        foreach (var section in sections.Where(m => m.ParentId == parentId))
        {
            var fullNum = parentId == null ? $"{section.Num}" : $"{parentNum}.{section.Num}";
            // Example: siblings arriving as 3, 2, 1 at position 0 end as 1, 2, 3, because each
            // later insert pushes the earlier ones, and the subtrees placed after them, further
            // down.
            records.Insert(position, new SectionTreeDto(section.Id, fullNum, section.Name, section.ParentId,
                section.Internal, section.DocCount, section.QuestCount, level)
            {
                IsLeaf = !sections.Any(m => m.ParentId == section.Id),
                Expanded = isRecOpen
            });
            // Counts every row inserted, across all levels of the recursion.
            i++;
            // Children of this section must start directly after it, one slot past its position.
            elementOrder = position + 1;
            // Recurses one level deeper with this section's full number as the prefix; IsLeaf
            // above is true only when no section in the list names this one as its parent.
            ListSectionToTree(sections, section.Id, fullNum, level + 1, ref records, ref isRecOpen, ref i, ref elementOrder);
        }
    }

    #endregion

    #endregion
}
