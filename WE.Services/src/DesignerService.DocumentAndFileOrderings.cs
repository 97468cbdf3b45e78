/*
 * Supplies sort steps for document, document-file and question queries used by the designer
 * service. Each helper takes an IQueryable, appends one OrderBy or OrderByDescending on a single
 * key and returns it as IOrderedQueryable. Nothing runs until the caller enumerates the query, and
 * the caller can still chain ThenBy. Document sorts exist only in descending form, file sorts come
 * as ascending and descending pairs over the same five keys, and questions sort ascending by Num.
 * The class holds no state, so the helpers can be applied in any order, though a later OrderBy
 * replaces rather than refines an earlier one.
 */
using System.Linq;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using WE.Domain.Core.Entities;
using WE.Services.Interfaces.Business;

namespace WE.Services;

internal sealed partial class DesignerService
    : IDesignerService
{
    private static class Orderings
    {
        /// <summary>
        /// Reaches through the Section and Filial navigations, so the key is the name of the filial
        /// that owns the document's section.
        /// </summary>
        internal static IOrderedQueryable<Document> DocumentsByFilialNameDescending(IQueryable<Document> query) =>
            query.OrderByDescending(m => m.Section.Filial.Name);

        internal static IOrderedQueryable<Document> DocumentsByInternalDescending(IQueryable<Document> query) =>
            query.OrderByDescending(m => m.Internal);

        /// <summary>
        /// The key is the number of related questions per document, built into the query expression
        /// rather than counted over a loaded collection.
        /// </summary>
        internal static IOrderedQueryable<Document> DocumentsByQuestionCountDescending(IQueryable<Document> query) =>
            query.OrderByDescending(m => m.Questions.Count());

        internal static IOrderedQueryable<Document> DocumentsByModuleCountDescending(IQueryable<Document> query) =>
            query.OrderByDescending(m => m.Modules.Count());

        internal static IOrderedQueryable<Document> DocumentsByQuestionsPlanDescending(IQueryable<Document> query) =>
            query.OrderByDescending(m => m.QuestionsPlan);

        internal static IOrderedQueryable<Document> DocumentsByFileCountDescending(IQueryable<Document> query) =>
            query.OrderByDescending(m => m.Files.Count());

        internal static IOrderedQueryable<Document> DocumentsByValidByDateDescending(IQueryable<Document> query) =>
            query.OrderByDescending(m => m.ValidByDate);

        internal static IOrderedQueryable<Document> DocumentsByUserHasChangedDescending(IQueryable<Document> query) =>
            query.OrderByDescending(m => m.UserHasChanged);

        /// <summary>
        /// Finds each document's latest file change by ordering its files newest first and taking
        /// the first date. A document without files gets the default value from FirstOrDefault, so
        /// where it lands depends on how the query provider compares that default.
        /// </summary>
        internal static IOrderedQueryable<Document> DocumentsByLastFileChangeDescending(IQueryable<Document> query) =>
            query.OrderByDescending(m => m.Files
                .OrderByDescending(x => x.DateOfChange)
                .Select(x => x.DateOfChange)
                .FirstOrDefault());

        internal static IOrderedQueryable<Document> DocumentsByDateOfChangeDescending(IQueryable<Document> query) =>
            query.OrderByDescending(m => m.DateOfChange);

        internal static IOrderedQueryable<DocumentFile> FilesByNum(IQueryable<DocumentFile> query) =>
            query.OrderBy(m => m.Num);

        internal static IOrderedQueryable<DocumentFile> FilesByName(IQueryable<DocumentFile> query) =>
            query.OrderBy(m => m.Name);

        internal static IOrderedQueryable<DocumentFile> FilesByFileExtension(IQueryable<DocumentFile> query) =>
            query.OrderBy(m => m.FileExtension);

        internal static IOrderedQueryable<DocumentFile> FilesByUserHasChanged(IQueryable<DocumentFile> query) =>
            query.OrderBy(m => m.UserHasChanged);

        internal static IOrderedQueryable<DocumentFile> FilesByDateOfChange(IQueryable<DocumentFile> query) =>
            query.OrderBy(m => m.DateOfChange);

        internal static IOrderedQueryable<DocumentFile> FilesByNumDescending(IQueryable<DocumentFile> query) =>
            query.OrderByDescending(m => m.Num);

        internal static IOrderedQueryable<DocumentFile> FilesByNameDescending(IQueryable<DocumentFile> query) =>
            query.OrderByDescending(m => m.Name);

        internal static IOrderedQueryable<DocumentFile> FilesByFileExtensionDescending(IQueryable<DocumentFile> query) =>
            query.OrderByDescending(m => m.FileExtension);

        internal static IOrderedQueryable<DocumentFile> FilesByUserHasChangedDescending(IQueryable<DocumentFile> query) =>
            query.OrderByDescending(m => m.UserHasChanged);

        internal static IOrderedQueryable<DocumentFile> FilesByDateOfChangeDescending(IQueryable<DocumentFile> query) =>
            query.OrderByDescending(m => m.DateOfChange);

        /// <summary>
        /// Questions have only this ascending order by Num, with no descending counterpart here.
        /// </summary>
        internal static IOrderedQueryable<Question> QuestionsByNum(IQueryable<Question> query) =>
            query.OrderBy(m => m.Num);
    }
}
