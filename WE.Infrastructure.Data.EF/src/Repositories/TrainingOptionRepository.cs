/*
 * Reads training options through the base repository's BuildQuery and shapes the results for
 * callers. Most methods project rows into query-model records inside the database query, so only
 * the listed columns and related values are fetched. Lookups by a single id return the first
 * match, or the default value when no row matches. GetNextNumberAsync works out the next
 * per-training option number, and GetTrainingOptionsFullDataSet returns whole entities with two
 * collections loaded. No method here writes data.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed class TrainingOptionRepository : BaseRepository<TrainingOption>, ITrainingOptionRepository
{
	public TrainingOptionRepository(WeContext dbContext) : base(dbContext)
	{
	}

	public async Task<QmTrainingOption> GetTrainingOptionAsync(Guid id)
	{
		try
		{
			// The projection reads the related Training's name in the same query, so no separate
			// load of Training is needed.
			return await BuildQuery(m => m.Id == id)
				.Select(m => new QmTrainingOption(
					m.Id,
					m.Num,
					m.AllowablePenalty,
					m.NotScriptedPenalty,
					m.TrainingId,
					m.Training.Name,
					m.FileExtension,
					m.UserHasChanged,
					m.DateOfChange
					))
				.FirstOrDefaultAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<IReadOnlyList<QmTrainingOption>> GetTrainingOptionsAsync(IEnumerable<Guid> Ids)
	{
		try
		{
			// EF Core turns Ids.Contains into an IN filter, so an empty id collection gives an
			// empty list, and repeated ids do not repeat rows.
			return await BuildQuery(x => Ids.Contains(x.Id))
				.Select(m => new QmTrainingOption(
					m.Id,
					m.Num,
					m.AllowablePenalty,
					m.NotScriptedPenalty,
					m.TrainingId,
					m.Training.Name,
					m.FileExtension,
					m.UserHasChanged,
					m.DateOfChange
					))
				.ToListAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<IReadOnlyList<QmTrainingOptionTable>> GetTrainingOptionsAsync(
		Expression<Func<TrainingOption, bool>> predicate,
		Func<IQueryable<TrainingOption>, IOrderedQueryable<TrainingOption>> orderBy,
		int skip,
		int take
		)
	{
		try
		{
			// Filtering, ordering and skip/take paging all go to BuildQuery. The graph count is
			// computed in the query for each option rather than by loading the graphs.
			return await BuildQuery(predicate, orderBy: orderBy, skip: skip, take: take)
				.Select(m => new QmTrainingOptionTable(
					m.Id,
					m.Num,
					m.AllowablePenalty,
					m.NotScriptedPenalty,
					m.TrainingId,
					m.Training.Name,
					m.FileExtension,
					m.UserHasChanged,
					m.DateOfChange,
					m.Graphs.Count()
					))
				.ToListAsync();
		}
		catch
		{
			throw;
		}
	}

	public QmFile GetTrainingOptionFileData(Guid id)
	{
		try
		{
			// Unlike most methods here, this runs synchronously and fetches only the id, the file
			// bytes and the extension.
			return BuildQuery(m => m.Id == id)
				.Select(m => new QmFile
				(
					m.Id,
					m.FileData,
					m.FileExtension
				)).FirstOrDefault();
		}
		catch
		{
			throw;
		}
	}

	public async Task<Training> GetTrainingAsync(Guid optionId)
	{
		try
		{
			return await BuildQuery(m => m.Id == optionId)
				.Select(m => m.Training)
				.FirstOrDefaultAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<Guid?> GetFilialIdAsync(Guid optionId)
	{
		try
		{
			return await BuildQuery(m => m.Id == optionId)
				.Select(m => m.Training.FilialId)
				.FirstOrDefaultAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<int> GetNextNumberAsync(Guid trainingId)
	{
		try
		{
			// Casting to int? makes MaxAsync return null for a training with no options instead of
			// throwing. No options gives 0 + 1 = 1, and a highest Num of 3 gives 4.
			var maxNum = await BuildQuery(m => m.TrainingId == trainingId)
				.MaxAsync(x => (int?)x.Num);

			return (maxNum ?? 0) + 1;
		}
		catch
		{
			throw;
		}
	}

	public IReadOnlyList<TrainingOption> GetTrainingOptionsFullDataSet(IEnumerable<Guid> ids)
	{
		try
		{
			// Both collections are loaded with the entities, so callers can read SchemaStates and
			// Graphs without further queries.
			List<Expression<Func<TrainingOption, object>>> includes = [
				m => m.SchemaStates,
				m => m.Graphs
			];

			return BuildQuery(m => ids.Contains(m.Id), includes: includes)
				.ToList();
		}
		catch
		{
			throw;
		}
	}

	public QmTrainingOptionTestData GetTrainingOptionTestData(Guid id)
	{
		try
		{
			// Graphs and schema states are built as nested lists. Training schema elements of type
			// Undefined are left out, and the rest are sorted by ElementType.
			return BuildQuery(m => m.Id == id)
				.Select(m => new QmTrainingOptionTestData
				(
					m.TrainingId,
					m.AllowablePenalty,
					m.NotScriptedPenalty,
					m.FileExtension,
					m.Graphs.Select(g => new QmTrainingGraph
					(
						g.Id,
						g.TrainingSchemaId,
						g.Name,
						g.Num,
						g.ParentNum,
						g.Penalty,
						g.Comment
					)).ToList(),
					m.SchemaStates.Select(s => new QmTrainingSchemaState
					(
						s.Id,
						s.TrainingSchemaId,
						s.Install,
						s.Onoff,
						s.Opertok,
						s.Poster,
						s.State
					)).ToList(),
					m.Training.Schemas
						.Where(s => s.ElementType != SchemaElementType.Undefined)
						.OrderBy(m => m.ElementType)
						.Select(s => new QmTrainingSchemaElem
						(
							s.Id,
							s.ElementType,
							s.Name,
							s.ParentId,
							s.TranslateX,
							s.TranslateY,
							s.Rotate,
							s.Moveground,
							s.Install,
							s.Onoff,
							s.Opertok,
							s.Poster,
							s.State,
							s.Voltage,
							s.Txt,
							s.TxtTranslateX,
							s.TxtTranslateY,
							s.Width,
							s.Height,
							s.Dasharray,
							s.Data
						)).ToList()
				)).FirstOrDefault();
		}
		catch
		{
			throw;
		}
	}
}
