using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WE.Common.Extensions;

namespace WE.Site.Backgrounds.Base
{
    /// <summary>
    /// Фоновый сервис
    /// </summary>
    internal abstract class BackgroundServiceBase : BackgroundService
    {
        /// <summary>
        /// Задержка между задачами
        /// </summary>
        private readonly TimeSpan _delay;
        /// <summary>
        /// Время старта следующей задачи
        /// </summary>
        private readonly TimeSpan? _startTime;
        /// <summary>
        /// Состояние жизненного цикла приложения
        /// </summary>
        private readonly IHostApplicationLifetime _lifetime;
        /// <summary>
        /// Расположение корневого контента приложения
        /// </summary>
        protected readonly string contentRootPath;
        /// <summary>
        /// Расположение общего доступного контента основного сайта
        /// </summary>
        protected readonly string wwwroot;
        private readonly IWebHostEnvironment _hostingEnvironment;

        /// <summary>
        /// Конструктор сервиса фоновых задач
        /// </summary>
        /// <param name="lifetime">Состояние жизненного цикла приложения</param>
        /// <param name="hostingEnvironment">Параметры окружения веб-хостинга</param>
        /// <param name="delay">Задержка между задачами (мин.)</param>
        /// <param name="startTime">Время старта следующей задачи (в часах). Если больше 24 или меньше 0, то игнорируется</param>
        public BackgroundServiceBase(IHostApplicationLifetime lifetime, IWebHostEnvironment hostingEnvironment, ushort delay, sbyte startTime = -1)
        {
            _lifetime = lifetime;
            _hostingEnvironment = hostingEnvironment;
            _delay = TimeSpan.FromMinutes(delay);
            // Only hours 0 to 23 set a start time, so 24 is ignored as well. Without a start time
            // the work runs right after startup and then every delay period.
            if (startTime >= 0 && startTime <= 23)
                _startTime = TimeSpan.FromHours(startTime);
            contentRootPath = _hostingEnvironment.ContentRootPath;
            wwwroot = Path.Combine(contentRootPath, "wwwroot");
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // No work starts before the host has finished starting. If stopping comes first, the
            // method returns without any run.
            bool started = await WaitForAppStartup(_lifetime, stoppingToken);
            if (!started)
                return;

            WriteToLogFile("Запущен сервис: " + this.GetType().Name);

            while (true)
            {
                if (_startTime != null)
                {
                    // This uses local time. Example: start 01:00, now 13:30 gives -12:30, and
                    // adding one day gives an 11:30 wait.
                    TimeSpan ts = _startTime.Value - DateTime.Now.TimeOfDay;
                    // значит было пропущено на текущую дату выполнение, выполняем на следующую дату
                    while (ts < TimeSpan.Zero)
                    {
                        ts += TimeSpan.FromDays(1);
                    }
                    // A cancelled token makes the delay throw, and this ends the endless loop. The
                    // loop has no other exit.
                    await Task.Delay(ts, stoppingToken);
                }

                // The delay starts before the work, so the interval is measured from start to
                // start. Work longer than the delay is followed at once by the next run or
                // scheduled wait.
                var delayBetweenStarts = Task.Delay(_delay, stoppingToken);

                try
                {
                    await DoWork();
                }
                catch (Exception ex)
                {
                    // A failed run is logged and swallowed so the service keeps running.
                    // Cancellation from the delays still ends the loop.
                    WriteToLogFile("Ошибка в работе в сервиса " + GetType().Name + ": " + ex.Format(true));
                }

                await delayBetweenStarts;
            }
        }

        public override async Task StopAsync(CancellationToken stoppingToken)
        {
            WriteToLogFile("Остановлен сервис: " + GetType().Name);
            await base.StopAsync(stoppingToken);
        }

        /// <summary>
        /// Выполнение фоновой задачи
        /// </summary>
        protected abstract Task DoWork();

        /// <summary>
        /// Ожидает запуска веб-приложения
        /// </summary>
        /// <param name="lifetime">Состояние жизненного цикла приложения</param>
        /// <param name="stoppingToken">Токен уведомления о том, что выполнение задачи должно быть прервано</param>
        /// <returns>true, если запустилось, false - если отменено во время ожидания</returns>
        private static async Task<bool> WaitForAppStartup(IHostApplicationLifetime lifetime, CancellationToken stoppingToken)
        {
            var startedSource = new TaskCompletionSource();
            // ApplicationStarted, once fired, is a cancelled token, so registering on it invokes
            // the callback at once. An app that has already started therefore completes the wait
            // immediately.
            using var reg1 = lifetime.ApplicationStarted.Register(() => startedSource.SetResult());

            var cancelledSource = new TaskCompletionSource();
            using var reg2 = stoppingToken.Register(() => cancelledSource.SetResult());

            Task completedTask = await Task.WhenAny(startedSource.Task, cancelledSource.Task).ConfigureAwait(false);
            // Returns false only when stopping is signalled before startup completes.
            return completedTask == startedSource.Task;
        }

        /// <summary>
        /// Сохраняет текст уведомления в файл
        /// </summary>
        /// <param name="text">Текст уведомления</param>
        private void WriteToLogFile(string text)
        {
            try
            {
                // Nothing is written unless wwwroot/temp already exists, because the folder is
                // never created here. Entries use UTC, while the schedule uses local time.
                string tempPath = Path.Combine(wwwroot, "temp");
                if (Directory.Exists(tempPath))
                {
                    using FileStream stream = File.Open(Path.Combine(tempPath, "we_services.log"), FileMode.Append, FileAccess.Write);
                    using StreamWriter writer = new(stream);
                    writer.Write(Environment.NewLine + DateTime.UtcNow.ToString() + " - " + text);
                }
            }
            catch { }
        }
    }
}
