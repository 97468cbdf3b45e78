/*
 * Declares ProtocolTraining access with one extra member keyed by a theme id.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ProtocolTraining records.
/// </summary>
public interface IProtocolTrainingRepository : IReferenceRepository<ProtocolTraining>
{
    /// <summary>
    /// Same shape as the protocol programmable task counterpart: an int paired with a double.
    /// </summary>
    Task<KeyValuePair<int, double>> GetLastActionInTaskAsync(Guid themeId);
}
