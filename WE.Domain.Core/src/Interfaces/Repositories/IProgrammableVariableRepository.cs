using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of ProgrammableVariable records.
/// </summary>
public interface IProgrammableVariableRepository : IBaseRepository<ProgrammableVariable>
{
}
