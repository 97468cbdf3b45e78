/*
 * Reads and deletes TrainingSchema rows through the shared BaseRepository query builder. Each
 * lookup starts from a schema element id or a training id. It then returns one of three results: a
 * small query model, the element's Training, or the whole entities. Deleting a training's schema
 * is one database-side delete that keeps the additional-menu elements.
 */
namespace WE.Infrastructure.Data.EF.Repositories;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

internal sealed class TrainingSchemaRepository : BaseRepository<TrainingSchema>, ITrainingSchemaRepository
{	
	public TrainingSchemaRepository(WeContext dbContext) : base(dbContext) { }

	public async Task<Guid?> GetFilialIdAsync(Guid id)
	{
		try
		{
			return await BuildQuery(m => m.Id == id)
				   .Select(m => m.Training.FilialId)
				   .FirstOrDefaultAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task DeleteSchemaAsync(Guid trainingId)
	{
		try
		{
			// DeleteAsync runs a single DELETE in the database without loading the rows, and it
			// skips elements of type AdditionalMenu, so they survive.
			await _dbContext.TrainingSchemas.Where(x => x.TrainingId == trainingId && x.ElementType != SchemaElementType.AdditionalMenu)
							.DeleteAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<IReadOnlyList<QmTrainingAdditionalMenu>> GetAdditionalMenuElementsAsync(Expression<Func<TrainingSchema, bool>> predicate, Func<IQueryable<TrainingSchema>, IOrderedQueryable<TrainingSchema>> orderBy, int skip, int take)
	{
		try
		{
			// BuildQuery applies the filter, the ordering and the skip/take paging, and the Select
			// runs inside the query, so only the five listed columns are read.
			return await BuildQuery(predicate, orderBy, null, true, skip, take)
				  .Select(m => new QmTrainingAdditionalMenu(
					  m.Id,
					  m.Name,
					  m.TrainingId,
					  m.UserHasChanged,
					  m.DateOfChange
				  )).ToListAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<QmTrainingAdditionalMenu> GetAdditionalMenuElementAsync(Guid id)
	{
		try
		{
			// ElementType is not checked here, so any schema element id is projected; a missing id
			// makes FirstOrDefaultAsync return its default.
			return await BuildQuery(m => m.Id == id)
				.Select(m => new QmTrainingAdditionalMenu(
					m.Id,
					m.Name,
					m.TrainingId,
					m.UserHasChanged,
					m.DateOfChange
				)).FirstOrDefaultAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<IReadOnlyList<TrainingSchema>> GetSchemaElementsByTrainingIdAsync(Guid trainingId)
	{
		try
		{
			return await BuildQuery(m => m.TrainingId == trainingId).ToListAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task<Training> GetTrainingByElementIdAsync(Guid elementId)
	{
		try
		{
			return await BuildQuery(m => m.Id == elementId)
				   .Select(m => m.Training)
				   .FirstOrDefaultAsync();
		}
		catch
		{
			throw;
		}
	}
}
