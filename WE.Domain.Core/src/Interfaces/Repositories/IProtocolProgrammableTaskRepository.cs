/*
 * Declares ProtocolProgrammableTask access with one extra member keyed by a theme id.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ProtocolProgrammableTask records.
/// </summary>
public interface IProtocolProgrammableTaskRepository : IReferenceRepository<ProtocolProgrammableTask>
{
    /// <summary>
    /// The result pairs an int key with a double value.
    /// </summary>
    Task<KeyValuePair<int, double>> GetLastActionInTaskAsync(Guid themeId);
}
