/*
 * Runs once a day to have the alert service add notifications to users in groups about the end of
 * training. Each run creates its own dependency-injection scope and resolves IServiceManager from
 * it, so scoped services live for one run only. Scheduling, waiting for application start-up and
 * logging of errors come from BackgroundServiceBase.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Threading.Tasks;
using WE.Services.Interfaces.Business.Manager;
using WE.Site.Backgrounds.Base;

namespace WE.Site.Backgrounds
{
    /// <summary>
    /// Сервис отправки уведомлений о предстоящем окончании обучения пользователям
    /// </summary>
    internal class AlertBackgroundService : BackgroundServiceBase
    {
        /// <summary>
        /// Сервис инжекции зависимостей
        /// </summary>
        protected readonly IServiceProvider _services;
        /// <param name="services">Сервис инжекции зависимостей</param>
        /// <param name="hostingEnvironment">Расположение корневого контента приложения</param>
        public AlertBackgroundService(IServiceProvider services,
            IWebHostEnvironment hostingEnvironment,
            IHostApplicationLifetime lifetime)
            : base(lifetime, hostingEnvironment, 12 * 60, 1)
        {
            _services = services;
        }

        /// <summary>
        /// With a 720-minute delay and start hour 1, the base loop waits until 01:00 local time,
        /// runs this, waits out the 12 hours to about 13:00, then finds 01:00 already passed, adds
        /// one day and sleeps until the next 01:00, so the work runs once a day.
        /// </summary>
        protected override async Task DoWork()
        {
            using var scope = _services.CreateScope();
            IServiceManager _serviceManager = scope.ServiceProvider.GetRequiredService<IServiceManager>();
            await _serviceManager.AlertService.AddNotifyUserInGroupAboutTrainingEnd();
        }
    }
}
