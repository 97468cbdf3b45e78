/*
 * Declares Question access on top of IReferenceFilialRepository<Question>. Members cover
 * numbering, copying, id and bookmark lookups per document, predicate-driven list and report
 * queries, and synchronous reads of file data and extended question models. Several queries share
 * the predicate plus ordering function shape, and module-scoped variants add a module id.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of Question records.
/// </summary>
public interface IQuestionRepository : IReferenceFilialRepository<Question>
{
    /// <summary>
    /// The result type is nullable.
    /// </summary>
    Task<Guid?> GetSectionFilialIdAsync(Guid questId);
    /// <summary>
    /// All four ids are nullable, so filial, section, document and current user filial may each be
    /// absent.
    /// </summary>
    Task<int> GetNextNumberAsync(Guid? filialId, Guid? sectionId, Guid? documentId, Guid? curUserFilialId);
    /// <summary>
    /// documentId is nullable.
    /// </summary>
    Task<int> GetMaxNumberAsync(Guid? documentId);
    /// <summary>
    /// Takes the source id, then a nullable number, a name, a QuestionType, a weight, a bookmark, a
    /// hint flag, a user name string and a nullable filial id, and returns a Question entity.
    /// </summary>
    Task<Question> CopyQuestionAsync(Guid id, int? num, string name, WE.Domain.Core.Enums.QuestionType questType, double weight, string bookMark, bool showHint, string userHasChanged, Guid? filialId);
    Task<IReadOnlyList<Guid>> GetQuestionIdsAsync(Guid documentId);
    Task<IReadOnlyList<string>> GetDocumentBookmarksHaveQuestionsAsync(Guid documentId);
    Task<IReadOnlyList<QmQuestionTable>> GetQuestionsAsync(Expression<Func<Question, bool>> predicate , Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy, int skip, int take);
    /// <summary>
    /// moduleId comes first here, while GetModuleQuestionsAsync takes it after orderBy.
    /// </summary>
    Task<IReadOnlyList<QmQuestionTable>> GetNotIncludedInModuleDocumentQuestionsAsync(Guid moduleId, Expression<Func<Question, bool>> predicate, Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy, int skip, int take);
    Task<IReadOnlyList<QmQuestion>> GetQuestionsAsync(IEnumerable<Guid> ids);
    Task<QmQuestion> GetQuestionAsync(Guid id);
    /// <summary>
    /// Synchronous, taking a sequence of ids and returning extended query models.
    /// </summary>
    IReadOnlyList<QmQuestionExtended> GetQuestionsExtended(IEnumerable<Guid> Ids);
    QmFile GetQuestionFileData(Guid id);
    /// <summary>
    /// Takes a predicate and an ordering function but no paging.
    /// </summary>
    Task<IReadOnlyList<QmQuestionReport>> GetQuestionsReportDataAsync(Expression<Func<Question, bool>> predicate , Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy);
    IReadOnlyList<QmFile> GetDocumentQuestionsFileData(Guid docimentid);
    /// <summary>
    /// Synchronous, and returns entities for one document id.
    /// </summary>
    IReadOnlyList<Question> GetQuestionsByDocumentId(Guid documentId);
    /// <summary>
    /// moduleId sits between orderBy and skip.
    /// </summary>
    Task<IReadOnlyList<QmModuleQuestion>> GetModuleQuestionsAsync(Expression<Func<Question, bool>> predicate , Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy, Guid moduleId, int skip, int take);
}
