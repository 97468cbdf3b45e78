/*
 * Purges old data once a day at midnight local time, using retention periods read from the storage
 * settings. Each run opens a dependency-injection scope and fetches the settings. If they are
 * present and not an error, it clears session, system and interaction logs, user alerts and
 * control protocols through their services, then deletes old entries under wwwroot/temp. The steps
 * run one after another, so an exception in any of them skips the rest of that run and is logged
 * by the base class.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;
using System.Threading.Tasks;
using WE.Services.Interfaces.Business.Manager;
using WE.Site.Backgrounds.Base;

namespace WE.Site.Backgrounds
{
    /// <summary>
    /// Сервис очистки
    /// </summary>
    internal class ClearBackgroundService : BackgroundServiceBase
    {
        /// <summary>
        /// Сервис инжекции зависимостей
        /// </summary>
        protected readonly IServiceProvider _services;

        /// <param name="services">Сервис инжекции зависимостей</param>
        /// <param name="hostingEnvironment">Расположение корневого контента приложения</param>
        public ClearBackgroundService(IServiceProvider services,
            IWebHostEnvironment hostingEnvironment,
            IHostApplicationLifetime lifetime)
            : base(lifetime, hostingEnvironment, 12 * 60, 0)
        {
            _services = services;
        }

        protected override async Task DoWork()
        {
            using var scope = _services.CreateScope();
            var _serviceManager = scope.ServiceProvider.GetRequiredService<IServiceManager>();

            var setting = await _serviceManager.SettingService.GetStorageSettingAsync();
            // Without usable settings nothing is cleared at all, not even the temp folder, so a
            // failing settings read leaves all data in place until the next daily run.
            if (setting == null || setting.Result == Services.Contracts.ResponseResultType.Error) { return; }

            // Each storage time goes to its own service, which decides how to apply it; only
            // TempFilesStorageTime is read here, as a number of days.
            await _serviceManager.SessionLogService.ClearAsync(setting.Data.SessionLogStorageTime);
            await _serviceManager.SystemLogService.ClearAsync(setting.Data.SystemLogStorageTime);
            await _serviceManager.SystemInteractionLogService.ClearAsync(setting.Data.InteractionLogStorageTime);

            await _serviceManager.AlertService.ClearUserAlertsAsync(setting.Data.NotificationStorageTime);

            await _serviceManager.TestingService.ClearProtocolsAsync(setting.Data.ProtocolStorageTime);

            // Runs last and synchronously, so it is reached only if every service call above
            // completed without throwing.
            ClearTempFolder(setting.Data.TempFilesStorageTime);
        }

        #region Методы

        /// <summary>
        /// Очищает папку временных файлов в wwwroot, если дата создания файла или папки старше указанного количества дней
        /// </summary>
        /// <param name="days">Количество дней</param>
        private void ClearTempFolder(int days)
        {
            // Only the direct files and subdirectories of temp are examined; a subdirectory is
            // judged by its own creation time, not by the age of what it contains.
            try
            {
                string path = Path.Combine(wwwroot, "temp");
                // The cutoff is now minus days, in UTC: with days = 7 at 12:00 UTC on the 10th,
                // anything created before 12:00 UTC on the 3rd is removed; days = 0 makes
                // everything created before this moment eligible.
                DateTime _minDate = DateTime.UtcNow.AddDays(-1 * days);
                if (!Directory.Exists(path))
                    return;

                DirectoryInfo di = new(path);
                if (!di.Exists)
                    return;

                foreach (var file in di.GetFiles())
                {
                    if (file.CreationTimeUtc < _minDate)
                    {
                        // The read-only flag is cleared first because FileInfo.Delete fails on a
                        // read-only file.
                        file.IsReadOnly = false;
                        file.Delete();
                    }
                }

                foreach (var subDirectory in di.GetDirectories())
                {
                    if (subDirectory.CreationTimeUtc < _minDate)
                    {
                        // Attributes of all nested entries are reset to Normal so that the
                        // recursive delete is not stopped by a read-only item deeper inside.
                        foreach (string item in Directory.GetFileSystemEntries(subDirectory.FullName, "*", SearchOption.AllDirectories))
                        {
                            File.SetAttributes(item, FileAttributes.Normal);
                        }

                        subDirectory.Delete(true);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
