/*
 * Declares ProtocolQuestion access. Most reads work per theme or per question id, and two of them
 * are synchronous.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ProtocolQuestion records.
/// </summary>
public interface IProtocolQuestionRepository : IReferenceRepository<ProtocolQuestion>
{
    /// <summary>
    /// Returns only ids, in a mutable IList, for one theme.
    /// </summary>
    Task<IList<Guid>> GetQuestionIdsInThemeAsync(Guid themeId);
    QmFile GetQuestionFileData(Guid id);
    /// <summary>
    /// Synchronous, and returns entities for one theme.
    /// </summary>
    IReadOnlyList<ProtocolQuestion> GetQuestionsInTheme(Guid themeId);
    Task<QmProtocolQuestionExtended> GetQuestionAsync(Guid id);
    /// <summary>
    /// Both predicate and orderBy are nullable. The expression type is written fully qualified even
    /// though System.Linq.Expressions is imported.
    /// </summary>
    Task<IReadOnlyList<QmProtocolQuestionTable>> GetProtocolQuestionsAsync(System.Linq.Expressions.Expression<Func<ProtocolQuestion, bool>>? predicate, Func<IQueryable<ProtocolQuestion>, IOrderedQueryable<ProtocolQuestion>>? orderBy, int skip, int take);
}
