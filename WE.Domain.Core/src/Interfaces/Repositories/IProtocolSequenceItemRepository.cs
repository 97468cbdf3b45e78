using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ProtocolSequenceItem records.
/// </summary>
public interface IProtocolSequenceItemRepository : IReferenceRepository<ProtocolSequenceItem>
{
}
