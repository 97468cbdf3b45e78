/*
 * Declares ProtocolSequenceAnswer access on top of IReferenceRepository<ProtocolSequenceAnswer>,
 * adding one read keyed by theme id.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ProtocolSequenceAnswer records.
/// </summary>
public interface IProtocolSequenceAnswerRepository : IReferenceRepository<ProtocolSequenceAnswer>
{
    /// <summary>
    /// Returns QmProtocolSequenceUserAnswer rows.
    /// </summary>
    Task<IReadOnlyList<QmProtocolSequenceUserAnswer>> GetUserAnswersByThemeAsync(Guid themeId);
}
