/*
 * Holds ready-made orderings for question queries that return an ordered query, so a caller can
 * add ThenBy steps after picking one by column and direction. Because each one takes an
 * IQueryable, its key selector stays an expression tree for the query provider to translate. They
 * are static, shared by all instances, and keep no state between calls.
 */
using System;
using AutoMapper;
using WE.Common;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Services.Interfaces.Business;
using System.Linq;
using WE.Services.IProtocolStorageInteraction;
using WE.Services.ICorporateReferenceInteraction;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
	/// <summary>
	/// Text keys such as Name order by the provider's string comparison, so the order of case and
	/// accents depends on the provider.
	/// </summary>
	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByName =
		query => query.OrderBy(m => m.Name);

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByQuestType =
		query => query.OrderBy(m => m.QuestType);

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByBookMark =
		query => query.OrderBy(m => m.BookMark);

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByDocument =
		query => query.OrderBy(m => m.Document.Name);

	/// <summary>
	/// Reaches two navigation levels, question to document to section, so questions are grouped by
	/// the section name of their document.
	/// </summary>
	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortBySection =
		query => query.OrderBy(m => m.Document.Section.Name);

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByFilial =
		query => query.OrderBy(m => m.Filial.Name);

	/// <summary>
	/// Orders by how many modules are linked to each question. For example, questions with 0, 3 and
	/// 1 modules come out as 0, 1, 3.
	/// </summary>
	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByModulesCount =
		query => query.OrderBy(m => m.Modules.Count());

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByTicketsCount =
		query => query.OrderBy(m => m.Tickets.Count());

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByAnswersCount =
		query => query.OrderBy(m => m.Answers.Count());

	/// <summary>
	/// Orders by a bool key, and false sorts before true. Questions whose FileExtension is null or
	/// empty come first, then those with an extension.
	/// </summary>
	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByHasFile =
		query => query.OrderBy(m => !string.IsNullOrEmpty(m.FileExtension));

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByUserHasChanged =
		query => query.OrderBy(m => m.UserHasChanged);

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByDateOfChange =
		query => query.OrderBy(m => m.DateOfChange);

	/// <summary>
	/// Highest Num first. For example, 7, 2 and 5 come out as 7, 5, 2.
	/// </summary>
	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByNumDescending =
		query => query.OrderByDescending(m => m.Num);

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByNameDescending =
		query => query.OrderByDescending(m => m.Name);

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByQuestTypeDescending =
		query => query.OrderByDescending(m => m.QuestType);

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByBookMarkDescending =
		query => query.OrderByDescending(m => m.BookMark);

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByDocumentDescending =
		query => query.OrderByDescending(m => m.Document.Name);

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortBySectionDescending =
		query => query.OrderByDescending(m => m.Document.Section.Name);

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByFilialDescending =
		query => query.OrderByDescending(m => m.Filial.Name);

	/// <summary>
	/// Mirrors the ascending module count, so the questions with the most linked modules come
	/// first.
	/// </summary>
	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByModulesCountDescending =
		query => query.OrderByDescending(m => m.Modules.Count());

	private static readonly Func<IQueryable<Question>, IOrderedQueryable<Question>> SortByTicketsCountDescending =
		query => query.OrderByDescending(m => m.Tickets.Count());
}
