/*
 * Returns autocomplete strings for questions that are not yet in the given ticket but are linked
 * to modules the course-module repository returns for the program. It builds a filter, an ordering
 * and a projection, and lets search_param pick which field is matched and returned. It then adds a
 * change-date range and passes all three to the question repository. Any failure is written to the
 * system log and rethrown.
 */
using AutoMapper;
using WE.Common.Enums;
using WE.Common.Exceptions;
using WE.Common.Extensions;
using WE.Common.Utils;
using WE.Common.Extentions;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Services.Contracts;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.Interfaces.Business;
using WE.Services.IProtocolStorageInteraction;
using System.Linq.Expressions;
using WE.Services.Interfaces.Dto;
using WE.Domain.Core.Enums;
using System.Net.Mail;

namespace WE.Services
{
	/// <summary>
	/// Сервис для работы с тестовыми заданиями.
	/// </summary>
	internal sealed partial class DesignerService : IDesignerService
	{
		/// <summary>
		/// Получение записей автодополнения при поиске вопросов.
		/// </summary>
		/// <param name="programid">Идентификатор программы проверки.</param>
		/// <param name="ticketId">Идентификатор билета.</param>
		/// <param name="search">Параметры выборки.</param>
		/// <returns>Список уникальных записей.</returns>
		public async Task<EntityResponseDto<IReadOnlyList<string>>> QuestionGetAutocompleteAsync(Guid programid, Guid ticketId, SearchDto search)
		{
			try
			{
				// An empty term makes every Contains check true, so a blank search is filtered
				// only by program, ticket and dates.
				string term = "";
				if (!string.IsNullOrWhiteSpace(search.search_data))
					term = search.search_data.ToLower().Trim();

				// The module ids are read once here and used inside the predicate below.
				var moduleIds = await _repositoryManager.CourseModuleRepository.GetModuleIdsIncludeInCourseAsync(programid);
				// Keeps questions not linked to ticketId that belong to at least one of the
				// returned modules.
				var predicate = PredicateBuilder.True<Question>()
				.And(m => !m.Tickets.Any(x => x.TicketId == ticketId) && m.Modules.Any(x => moduleIds.Contains(x.ModuleId)));

				// These defaults sort and return by Name; cases 1 and 3 to 6 replace both, so the
				// strings shown come from the field being searched.
				Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy = x => x.OrderBy(m => m.Name);
				Expression<Func<Question, string>> selector = x => x.Name;

				// A value outside 0 to 6 adds no term filter at all.
				switch (search.search_param)
				{
					case 0:
						// Case 0 matches either the name or the number as text, so term "12" finds
						// Num 112 or the name "Form 12".
						predicate = predicate.And(m => m.Name.ToLower().Contains(term) || (m.Num.HasValue && m.Num.ToString().Contains(term)));
						break;
					case 1:
						selector = (x) => x.Num.ToString();
						orderBy = q => q.OrderBy(m => m.Num);
						predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));
						break;
					case 2:
						predicate = predicate.And(m => m.Name.ToLower().Contains(term));
						break;
					case 3:
						selector = (x) => x.Document.Name;
						orderBy = q => q.OrderBy(m => m.Document.Name);
						// The HasValue checks drop rows that have no linked document before its
						// name is used.
						predicate = predicate.And(m => m.DocumentId.HasValue && m.Document.Name.ToLower().Contains(term));
						break;
					case 4:
						selector = (x) => x.Document.Section.Name;
						orderBy = q => q.OrderBy(m => m.Document.Section.Name);
						predicate = predicate.And(m => m.DocumentId.HasValue && m.Document.SectionId.HasValue && m.Document.Section.Name.ToLower().Contains(term));
						break;
					case 5:
						selector = (x) => x.Filial.Name;
						orderBy = q => q.OrderBy(m => m.Filial.Name);
						predicate = predicate.And(m => m.FilialId.HasValue && m.Filial.Name.ToLower().Contains(term));
						break;
					case 6:
						selector = (x) => x.UserHasChanged;
						orderBy = q => q.OrderBy(m => m.UserHasChanged);
						predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
						break;
				}
				predicate = predicate
				.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

				var result = await _repositoryManager.QuestionRepository.GetUniqueElementsAsync(predicate, orderBy, selector, 15);
				return new EntityResponseDto<IReadOnlyList<string>>(result);
			}
			catch (Exception ex)
			{
				// The plain throw keeps the original stack trace after logging.
				await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.InfobaseCerts, OperationType.Error, DebugLevel.Error,
					"Получение записей автозавершения при поиске тестовых заданий, не включенных в билет", ex);
				throw;
			}
		}
	}
}
