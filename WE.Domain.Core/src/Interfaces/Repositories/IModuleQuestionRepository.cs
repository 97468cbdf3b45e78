/*
 * Declares ModuleQuestion access. Its deletions narrow step by step: all of a module, one document
 * or several documents within a module, or chosen question ids within one module document.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ModuleQuestion records.
/// </summary>
public interface IModuleQuestionRepository : IBaseRepository<ModuleQuestion>
{
    Task<Guid?> GetFilialIdAsync(Guid id);
    Task DeleteByModuleIdAsync(Guid moduleId);
    Task DeleteAsync(Guid moduleId, Guid documentId);
    /// <summary>
    /// Takes a sequence of document ids, which covers several documents in one call.
    /// </summary>
    Task DeleteAsync(Guid moduleId, IEnumerable<Guid> documentIds);
    /// <summary>
    /// Narrowest delete overload: the module and document ids plus a sequence of question ids.
    /// </summary>
    Task DeleteAsync(Guid moduleId, Guid documentId, IEnumerable<Guid> questionIds);
    Task<IReadOnlyList<QmQuestionTable>> GetModuleQuestionsAsync(Expression<Func<ModuleQuestion, bool>> predicate, Func<IQueryable<ModuleQuestion>, IOrderedQueryable<ModuleQuestion>> orderBy, int skip, int take);
    /// <summary>
    /// bookMark is a plain string with no default, passed with the module and document ids.
    /// </summary>
    Task<QmQuestionExtended> GetRandomQuestionAsync(Guid moduleId, Guid documentId, string bookMark);
}
