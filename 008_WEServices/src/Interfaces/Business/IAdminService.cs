using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;

namespace WE.Services.Interfaces.Business
{
    public interface IAdminService
    {
        /// <summary>
        /// Syncs the given branch's staff with corporate data on behalf of the named user; throws
        /// when rights or settings are missing.
        /// </summary>
        Task SyncUsersWithCorporateDataAsync(Guid filialId, string userName);
    }
}
