/*
 * Reads and bulk-deletes the TrainingSchemaState rows that belong to training options. Deletes run
 * in the database, either for a single option id or for a list of option ids sent in fixed-size
 * batches. Reads filter either by option id or by the training id of the owning schema.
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

internal sealed class TrainingSchemaStateRepository : BaseRepository<TrainingSchemaState>, ITrainingSchemaStateRepository
{
	public TrainingSchemaStateRepository(WeContext dbContext) : base(dbContext) { }

	public async Task DeleteStatesByOptionIdAsync(Guid trainingOptionId)
	{
		try
		{
			await _dbContext.TrainingSchemaStates.Where(x => x.TrainingOptionId == trainingOptionId)
							.DeleteAsync();
		}
		catch
		{
			throw;
		}
	}

	public async Task DeleteByOptionIdsAsync(IEnumerable<Guid> ids)
	{
		try
		{
			// The ids sequence is enumerated here, again for every batch, and again in the loop
			// condition.
			if (ids.Count() == 0)
				return;

			// With 3200 ids, page takes the values 0, 1, 2 and 3, so batches of 1500, 1500 and 200
			// are deleted; the empty fourth batch still issues one delete, and its zero count ends
			// the loop.
			int page = -1;
			int rows = 1500; //Número de registros a recuperar
			IEnumerable<Guid> query = null;
			do
			{
				query = ids.Skip(++page * rows).Take(rows);

				await _dbContext.Set<TrainingSchemaState>().Where(x => query.Contains(x.TrainingOptionId))
								.DeleteAsync();
			}
			while (query.Count() != 0);
		}
		catch
		{
			throw;
		}
	}

	public async Task<IReadOnlyList<QmTrainingSchemaState>> GetStatesByOptionIdAsync(Guid trainingOptionId)
	{
		try
		{
			return await BuildQuery(m => m.TrainingOptionId == trainingOptionId)
				 .Select(m => new QmTrainingSchemaState(
					 m.Id,
					 m.TrainingSchemaId,
					 m.Install,
					 m.Onoff,
					 m.Opertok,
					 m.Poster,
					 m.State
				 )).ToListAsync();
		}
		catch
		{
			throw;
		}
	}



	public async Task<IReadOnlyList<TrainingSchemaState>> GetStatesByTrainingIdAsync(Guid trainingId)
	{
		try
		{
			return await BuildQuery(m => m.TrainingSchema.TrainingId == trainingId).ToListAsync();
		}
		catch
		{
			throw;
		}
	}
}
