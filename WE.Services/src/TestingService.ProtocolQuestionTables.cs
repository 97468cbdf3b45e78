/*
 * Builds one page of a protocol theme's questions for a data table. A filter expression starts
 * from the theme id and is narrowed by the optional search text according to search_param. A sort
 * function is chosen from sord and sidx. The repository then counts all matches and fetches only
 * the requested page, which goes into the response with the page number, the match count and the
 * total pages.
 */
using System.Linq.Expressions;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services;

internal sealed partial class TestingService : ITestingService
{
    public async Task<DataTableResponseDto<ProtocolQuestionTableDto>> GetProtocolQuestionTables(
        Guid themeId, SearchTableDto search)
    {
        try
        {
            #region Создание фильтров

            // The True predicate matches everything, so each And only narrows it, beginning with
            // the theme restriction.
            var predicate = PredicateBuilder.True<ProtocolQuestion>();
            predicate = predicate.And(x => x.ProtocolThemeId == themeId);

            if (!string.IsNullOrEmpty(search.search_data))
            {
                // The text is lowercased and trimmed once, on the caller's own search object, so
                // every branch can compare it against lowercased columns.
                search.search_data = search.search_data.ToLower().Trim();

                switch (search.search_param)
                {
                    // Mode 0 matches the text in the name or in the number's text form, so "12"
                    // matches both 12 and 112.
                    case 0:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data)
                                                       || (m.Num.HasValue && m.Num.ToString()!.Contains(search.search_data)));
                        break;
                    case 1:
                        // If the text is not a whole number, no filter is added and the whole
                        // theme is returned; an unknown search_param likewise adds no filter.
                        if (!int.TryParse(search.search_data, out var num))
                            break;
                        predicate = predicate.And(m => m.Num.HasValue && m.Num == num);
                        break;
                    case 2:
                        predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
                        break;
                    case 3:
                        // The empty check comes before ToLower so questions without a bookmark are
                        // simply excluded.
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.BookMark)
                                                       && m.BookMark.ToLower().Contains(search.search_data));
                        break;
                    case 4:
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.DocumentName)
                                                       && m.DocumentName.ToLower().Contains(search.search_data));
                        break;
                }
            }

            Func<IQueryable<ProtocolQuestion>, IOrderedQueryable<ProtocolQuestion>>? orderByFunc;

            // Any sord other than "asc", including null, sorts descending, and an unrecognised
            // sidx falls back to the name column.
            switch (search.sord)
            {
                case "asc":
                    orderByFunc = search.sidx switch
                    {
                        "name" => x => x.OrderBy(s => s.Name),
                        "questTypeName" => x => x.OrderBy(s => s.QuestType),
                        "bookMark" => x => x.OrderBy(s => s.BookMark),
                        "documentName" => x => x.OrderBy(s => s.DocumentName),
                        "answerCount" => x => x.OrderBy(s => s.Answers.Count),
                        _ => x => x.OrderBy(s => s.Name)
                    };
                    break;
                default:
                    orderByFunc = search.sidx switch
                    {
                        "name" => x => x.OrderByDescending(s => s.Name),
                        "questTypeName" => x => x.OrderByDescending(s => s.QuestType),
                        "bookMark" => x => x.OrderByDescending(s => s.BookMark),
                        "documentName" => x => x.OrderByDescending(s => s.DocumentName),
                        "answerCount" => x => x.OrderByDescending(s => s.Answers.Count),
                        _ => x => x.OrderByDescending(s => s.Name)
                    };
                    break;
            }

            #endregion

            #region Выполнение выборки

            var count = await _repositoryManager.ProtocolQuestionRepository.CountAsync(predicate);

            // Pages round up, so 25 matches with 10 rows give 3 pages, and zero matches give 0
            // pages.
            var totalPages = count != 0
                ? (int)Math.Ceiling(count / (double)search.rows)
                : 0;

            // Page numbers are 1-based: page 3 with 10 rows skips 20 questions and takes the next
            // 10.
            var response = await _repositoryManager
                .ProtocolQuestionRepository.GetProtocolQuestionsAsync(predicate, orderByFunc,
                    (search.page - 1) * search.rows, search.rows);

            var result = new DataTableResponseDto<ProtocolQuestionTableDto>(totalPages, search.page, count,
                ServiceMapper.Mapper.Map<IReadOnlyList<ProtocolQuestionTableDto>>(response));

            #endregion

            return result;
        }
        catch (Exception e)
        {
            // The failure is logged as a read error and then rethrown with its original stack
            // trace, so callers still see the exception.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ProtocolService, OperationType.Read,
                DebugLevel.ERROR, "Получение списка список тестовых заданий протокола контроля", e);
            throw;
        }
    }
}
