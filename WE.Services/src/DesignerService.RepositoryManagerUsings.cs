using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Interfaces.Business;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
    /// <summary>
    /// All data access and error logging go through this repository manager.
    /// </summary>
}
