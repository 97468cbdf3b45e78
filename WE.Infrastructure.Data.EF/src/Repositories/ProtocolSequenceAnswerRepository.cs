/*
 * Reads protocol sequence answers through EF Core and returns, for one theme, only the answered
 * rows, each reduced to its Answer, Ball and NextTestItemId values.
 */
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed class ProtocolSequenceAnswerRepository : ReferenceRepository<ProtocolSequenceAnswer>,
    IProtocolSequenceAnswerRepository
{
    public ProtocolSequenceAnswerRepository(WeContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// The theme is matched through the ProtocolSequenceItem navigation, not a column on the
    /// answer. Rows with a null Answer are skipped, and a theme with no answers yields an empty
    /// list.
    /// </summary>
    public async Task<IReadOnlyList<QmProtocolSequenceUserAnswer>> GetUserAnswersByThemeAsync(Guid themeId) => await
        BuildQuery(x => x.ProtocolSequenceItem.ProtocolThemeId == themeId && x.Answer.HasValue)
            .Select(x => new QmProtocolSequenceUserAnswer(x.Answer, x.Ball, x.NextTestItemId))
            .ToListAsync();
}
