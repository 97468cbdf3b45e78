/*
 * Reads system settings: the software name, integer limits for upload file size and
 * question-update deadline, and the full setting as a nullable query model.
 */
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;

namespace WE.Domain.Interfaces.Repositories.Settings;

/// <summary>
/// Store of SystemSetting records.
/// </summary>
public interface ISystemSettingRepository : IBaseRepository<SystemSetting>
{
    Task<string> GetSoftwareNameAsync();
    Task<QmSetting?> GetSettingAsync();
    Task<int> GetMaximumUploadFileSizeAsync();
    Task<int> GetDeadlineForUpdatingQuestionAsync();
}
