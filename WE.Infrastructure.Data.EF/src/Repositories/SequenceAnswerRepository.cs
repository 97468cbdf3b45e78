/*
 * Reads sequence answers and related data through queries built by the inherited BuildQuery, each
 * passing asNoTracking: true. Lookups by answer id return the first match or a default, the answer
 * queries project rows into QmSequenceAnswer, and GetNextNumberAsync derives the next Num for a
 * test item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories
{
	internal sealed class SequenceAnswerRepository : BaseRepository<SequenceAnswer>, ISequenceAnswerRepository
	{
		public SequenceAnswerRepository(WeContext dbContext) : base(dbContext) { }

		/// <summary>
		/// Goes from the answer to its test item and then to that item's task to read FilialId;
		/// when no answer has this id, FirstOrDefaultAsync on the Guid? projection yields null.
		/// </summary>
		public async Task<System.Guid?> GetFilialIdAsync(System.Guid answerId)
		{
			return await BuildQuery(m => m.Id == answerId, asNoTracking: true)
				.Select(m => m.SequenceTestItem.SequenceTask.FilialId)
				.FirstOrDefaultAsync();
		}
		public async Task<SequenceTestItem> GetSequenceTestItemByAnswerIdAsync(System.Guid answerId)
		{
			return await BuildQuery(m => m.Id == answerId, asNoTracking: true).Select(m => m.SequenceTestItem)
				.FirstOrDefaultAsync();
		}
		/// <summary>
		/// With existing Num values 1, 2 and 4 the result is 5; with no answers, or only null Num
		/// values, the nullable maximum is null and the result is 1.
		/// </summary>
		public async Task<int> GetNextNumberAsync(System.Guid sequenceTestItemId)
		{
			var cwo = await BuildQuery(m => m.SequenceTestItemId == sequenceTestItemId, asNoTracking: true)
				.MaxAsync(x => x.Num);
			return cwo.GetValueOrDefault() + 1;
		}

		public async Task<QmSequenceAnswer> GetSequenceAnswerAsync(System.Guid id)
		{
			return await BuildQuery(m => m.Id == id, asNoTracking: true)
				.Select(
					m => new QmSequenceAnswer(
						m.Id,
						m.Num,
						m.Name,
						m.Numeric,
						m.Prec,
						m.SequenceTestItemId,
						m.UserHasChanged,
						m.DateOfChange
					))
				.FirstOrDefaultAsync();
		}
		/// <summary>
		/// Hands the filter, ordering and paging to BuildQuery and projects each row the same way
		/// GetSequenceAnswerAsync does.
		/// </summary>
		public async Task<IReadOnlyList<QmSequenceAnswer>> GetSequenceAnswersAsync(
			Expression<System.Func<SequenceAnswer, bool>> predicate,
			System.Func<IQueryable<SequenceAnswer>, IOrderedQueryable<SequenceAnswer>> orderBy,
			int skip,
			int take
		)
		{
			return await BuildQuery(predicate, orderBy: orderBy, skip: skip, take: take, asNoTracking: true)
				.Select(
					m => new QmSequenceAnswer(
						m.Id,
						m.Num,
						m.Name,
						m.Numeric,
						m.Prec,
						m.SequenceTestItemId,
						m.UserHasChanged,
						m.DateOfChange
					))
				.ToListAsync();
		}
	}
}
