/*
 * Gives protocol sequence items the shared ReferenceRepository behaviour and adds no queries of
 * its own, so everything it does comes from the base.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

internal sealed class ProtocolSequenceItemRepository : ReferenceRepository<ProtocolSequenceItem>,
    IProtocolSequenceItemRepository
{
    public ProtocolSequenceItemRepository(WeContext dbContext) : base(dbContext)
    {
    }
}
