/*
 * Groups eleven business services behind IServiceManager and builds each one only when its
 * property is first read. The constructor creates no services: it stores one Lazy factory per
 * service, and each factory's lambda captures the constructor arguments and passes the subset that
 * service needs. After the first read, the property keeps returning the same instance for the life
 * of the manager. All services built by one manager share the same repository manager, report
 * generator and other collaborators.
 */
using System;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Business.Logging;
using WE.Services.Interfaces.Business.Manager;
using WE.Services.Interfaces.Business.Settings;
using WE.Services.Interfaces.License;
using WE.Services.Interfaces.Reports;
using WE.Services.Logging;
using WE.Services.Settings;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.IProtocolStorageInteraction;

namespace WE.Services.Manager
{
    public sealed class ServiceManager : IServiceManager
    {
        /// <summary>
        /// Each field holds a factory set up in the constructor; the service object itself does not
        /// exist until its matching property is read, and Lazy's default thread-safe mode means
        /// concurrent first reads still build only one instance.
        /// </summary>
        private readonly Lazy<IAdminService> _lazyAdminService;
        private readonly Lazy<IAlertService> _lazyAlertService;
        private readonly Lazy<ISessionLogService> _lazySessionLogService;
        private readonly Lazy<ISystemLogService> _lazySystemLogService;
        private readonly Lazy<IInteractionLogService> _lazySystemInteractionLogService;
        private readonly Lazy<IProgramService> _lazyProgramService;
        private readonly Lazy<IApiSettingService> _lazyApiSettingService;
        private readonly Lazy<ISettingService> _lazySettingService;
        private readonly Lazy<ITestingService> _lazyTestingService;
        private readonly Lazy<IDesignerService> _lazyDesignerService;
        private readonly Lazy<ITutoringService> _lazyTutoringService;

        /// <summary>
        /// Every read after the first returns the cached instance; if a factory threw, Lazy caches
        /// that exception and rethrows it on each later read of the same property.
        /// </summary>
        public IAdminService AdminService => _lazyAdminService.Value;
        public IAlertService AlertService => _lazyAlertService.Value;
        public ISessionLogService SessionLogService => _lazySessionLogService.Value;
        public ISystemLogService SystemLogService => _lazySystemLogService.Value;
        public IInteractionLogService SystemInteractionLogService => _lazySystemInteractionLogService.Value;
        public IProgramService ProgramService => _lazyProgramService.Value;
        public IApiSettingService ApiSettingService => _lazyApiSettingService.Value;
        public ISettingService SettingService => _lazySettingService.Value;
        public ITestingService TestingService => _lazyTestingService.Value;
        public IDesignerService DesignerService => _lazyDesignerService.Value;
        public ITutoringService TutoringService => _lazyTutoringService.Value;
        
        /// <summary>
        /// Arguments are neither checked nor used here; the lambdas keep them and hand them to a
        /// service only when its factory runs.
        /// </summary>
        public ServiceManager(IRepositoryManager repositoryManager, IReportGenerator reportGenerator,
            ILicenseService licenseService, ICorporateReferenceInteractionService corporateReferenceInteractionService, IProtocolStorageInteractionService protocolStorageInteractionService)
        {
            _lazyAdminService = new Lazy<IAdminService>(() => new AdminService(repositoryManager, reportGenerator, licenseService, corporateReferenceInteractionService));
            _lazyAlertService = new Lazy<IAlertService>(() => new AlertService(repositoryManager));
            _lazySessionLogService = new Lazy<ISessionLogService>(() => new SessionLogService(repositoryManager, reportGenerator));
            _lazySystemLogService = new Lazy<ISystemLogService>(() => new SystemLogService(repositoryManager, reportGenerator));
            _lazySystemInteractionLogService = new Lazy<IInteractionLogService>(() => new InteractionLogService(repositoryManager, reportGenerator));
            _lazyApiSettingService = new Lazy<IApiSettingService>(() => new ApiSettingService(repositoryManager, reportGenerator));
            _lazyProgramService = new Lazy<IProgramService>(() => new ProgramService(repositoryManager));
            // SettingService is the only service given all five dependencies, while AlertService
            // and ProgramService receive just the repository manager.
            _lazySettingService = new Lazy<ISettingService>(() => new SettingService(repositoryManager, reportGenerator,
                licenseService, protocolStorageInteractionService, corporateReferenceInteractionService));
            _lazyTestingService = new Lazy<ITestingService>(() => new TestingService(repositoryManager, reportGenerator, protocolStorageInteractionService));
            _lazyDesignerService = new Lazy<IDesignerService>(() => new DesignerService(repositoryManager, reportGenerator));
            _lazyTutoringService = new Lazy<ITutoringService>(() => new TutoringService(repositoryManager, reportGenerator));
        }
    }
}
