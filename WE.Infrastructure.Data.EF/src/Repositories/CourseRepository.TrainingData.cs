/*
 * Loads the training settings of a single course by id, projecting the matching entity into a
 * lightweight query model instead of returning the whole entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Interfaces.Repositories;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.QueryModels;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed partial class CourseRepository : ReferenceFilialRepository<Program>, ICourseRepository
{
    public async Task<QmCourseTrainingData> GetCourseTrainingDataAsync(Guid id)
    {
        // The Select is applied before FirstOrDefaultAsync, so EF Core reads only these five
        // columns; when no course matches the id the result is null, which callers must handle.
        return await BuildQuery(m => m.Id == id).Select(m =>
                new QmCourseTrainingData(m.Id, m.RequiredTesting, m.IntermediateAttestation, m.AvailableForLearning,
                    m.IntermediateAttestationBall))
            .FirstOrDefaultAsync();
    }

}
