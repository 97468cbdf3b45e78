/*
 * Reads training records through Entity Framework Core and returns them either as query models or
 * as a loaded entity graph. Each async method passes a predicate to the inherited BuildQuery and
 * shapes the result inside the LINQ Select, so counts and the filial name become part of the
 * database query instead of loading related rows. GetTrainingFullDataSet instead calls BuildQuery2
 * with an include chain and returns the Training entity itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Domain.Core.Enums;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed class TrainingRepository : ReferenceFilialRepository<Training>, ITrainingRepository
    {
        public TrainingRepository(WeContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Filter, ordering and paging all go to BuildQuery before projection. Each row counts its
        /// modules, its options and only those schema elements whose type is Scheme. For example, a
        /// training with three schema elements, one of them of type Scheme, gets 1 as its last
        /// constructor argument.
        /// </summary>
        public async Task<IReadOnlyList<QmTrainingTable>> GetTrainingsAsync(
            Expression<Func<Training, bool>> predicate,
            Func<IQueryable<Training>, IOrderedQueryable<Training>> orderBy, int skip, int take)
        {
            try
            {
                var query = BuildQuery(predicate, orderBy, skip: skip, take: take);
                var model = await query.Select(m =>
                    new QmTrainingTable(
                        m.Id,
                        m.Num,
                        m.Name,
                        m.Internal,
                        m.FilialId,
                        m.Filial.Name,
                        m.UserHasChanged,
                        m.DateOfChange,
                        m.Modules.Count(),
                        m.Options.Count(),
                        m.Schemas.Count(m => m.ElementType == SchemaElementType.Scheme)
                    )
                ).ToListAsync();
                return model;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// FirstOrDefaultAsync gives null when no training has this id, so callers must handle a
        /// null model.
        /// </summary>
        public async Task<QmTraining> GetTrainingAsync(Guid id)
        {
            try
            {
                var query = BuildQuery(m => m.Id == id);
                var model = await query.Select(m => new QmTraining(
                    m.Id,
                    m.Num, m.Name, m.Internal, m.FilialId,
                    m.Filial.Name, m.UserHasChanged, m.DateOfChange
                )).FirstOrDefaultAsync();
                // Null when the id matches nothing, as in GetTrainingAsync.
                return model;
            }
            catch
            {
                throw;
            }
        }

        public async Task<QmTrainingSchemaExtended> GetTrainingSchemaAsync(Guid id)
        {
            try
            {
                var query = BuildQuery(m => m.Id == id);
                // This keeps the complement of what the list method counts: elements of type
                // Scheme are dropped here. The remaining elements are ordered by ElementType, so
                // elements of the same type come back next to each other.
                var model = await query.Select(m => new QmTrainingSchemaExtended(
                    m.Id,
                    m.Num, m.Name,
                    m.Schemas.Where(x => x.ElementType != SchemaElementType.Scheme)
                        .OrderBy(m => m.ElementType)
                        .Select(x => new QmTrainingSchemaElem(
                                x.Id, x.ElementType, x.Name, x.ParentId,
                                x.TranslateX, x.TranslateY, x.Rotate, x.Moveground, x.Install, x.Onoff,
                                x.Opertok, x.Poster, x.State, x.Voltage, x.Txt, x.TxtTranslateX, x.TxtTranslateY,
                                x.Width, x.Height, x.Dasharray, x.Data
                            )
                        ).ToList()
                )).FirstOrDefaultAsync();
                return model;
            }
            catch
            {
                throw;
            }
        }

        public async Task<IReadOnlyList<QmTraining>> GetTrainingsAsync(IEnumerable<Guid> ids)
        {
            try
            {
                // The captured ids sequence is used inside the expression, so EF Core turns
                // Contains into a set-membership condition in the query. An empty sequence yields
                // an empty list.
                var query = BuildQuery(m => ids.Contains(m.Id));
                var model = await query.Select(m => new QmTraining(
                    m.Id,
                    m.Num, m.Name, m.Internal, m.FilialId,
                    m.Filial.Name, m.UserHasChanged, m.DateOfChange
                )).ToListAsync();
                return model;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs synchronously and returns the entity, not a projection. Schemas is included twice
        /// so that ThenInclude can reach both SchemaStates and Graphs. It returns null if nothing
        /// matches.
        /// </summary>
        public Training GetTrainingFullDataSet(Guid id)
        {
            try
            {
                var query = BuildQuery2(m => m.Id == id,
                    incl: source => source
                        .Include(q => q.Options)
                        .Include(q => q.Schemas).ThenInclude(q => q.SchemaStates)
                        .Include(q => q.Schemas).ThenInclude(q => q.Graphs)
                );
                var model = query.FirstOrDefault();
                return model;
            }
            catch
            {
                throw;
            }
        }
    }
}
