/*
 * Exposes each business service interface as a get-only property of one object. The logging and
 * settings namespaces supply the log and setting service types.
 */
using WE.Services.Interfaces.Business.Logging;
using WE.Services.Interfaces.Business.Settings;

namespace WE.Services.Interfaces.Business.Manager
{
    /// <summary>
    /// Доступ к бизнес-сервисам
    /// </summary>
    public interface IServiceManager
    {
        IAdminService AdminService { get; }
        IAlertService AlertService { get; }
        ISessionLogService SessionLogService { get; }
        ISystemLogService SystemLogService { get; }
        /// <summary>
        /// The interaction log service is exposed under the property name
        /// SystemInteractionLogService.
        /// </summary>
        IInteractionLogService SystemInteractionLogService { get; }
        IProgramService ProgramService { get; }
        IApiSettingService ApiSettingService { get; }
        ISettingService SettingService { get; }
        ITestingService TestingService { get; }
        IDesignerService DesignerService { get; }
        ITutoringService TutoringService { get; }
    }
}
