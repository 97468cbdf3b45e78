using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories;

/// <summary>
/// Store of DepartmentDocument records.
/// </summary>
public interface IDepartmentDocumentRepository : IBaseRepository<DepartmentDocument>
{
    Task DeleteByDocumentIdAsync(Guid id);
}
