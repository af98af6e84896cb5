using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvriRex.Services
{
    /// <summary>
    /// Alarms kept as in-process timers, one per request code. A task alarm posts the nearest
    /// tasks when it fires; the daily alarm (999999) makes the day's tasks, sends the waiting
    /// ones and a heartbeat.
    /// </summary>
    public class AlarmService: IAlarmService
    {
        public const int DailyAlarmCode = 999999;

        private readonly Dictionary<int, Timer> _timers = new();

        public AlarmService(IServiceProvider serviceProvider)
        {
            // The background service is taken when an alarm fires, not here: it needs
            // ScheduleGeneratorService, which needs this service.
            ServiceProvider = serviceProvider;
            Logger = serviceProvider.GetService<ILogger<AlarmService>>();
        }

        public IServiceProvider ServiceProvider { get; }
        public ILogger<AlarmService> Logger { get; }

        public void SetAlarm(DateTime atTime, int requestCode)
        {
            Start(atTime, Timeout.InfiniteTimeSpan, requestCode);
        }

        public void SetRepeatingAlarm(DateTime firstTime, TimeSpan interval, int requestCode)
        {
            Start(firstTime, interval, requestCode);
        }

        public void CancelAlarm(int requestCode)
        {
            lock (_timers)
            {
                if (_timers.Remove(requestCode, out var timer))
                    timer.Dispose();
            }
        }

        public Task<bool> IsSetAlarm(int requestCode)
        {
            lock (_timers)
            {
                return Task.FromResult(_timers.ContainsKey(requestCode));
            }
        }

        /// <summary>
        /// Replaces any timer held for the code; a time already past fires at once.
        /// </summary>
        private void Start(DateTime firstTime, TimeSpan interval, int requestCode)
        {
            var due = firstTime - DateTime.Now;
            if (due < TimeSpan.Zero)
                due = TimeSpan.Zero;

            Timer timer = null;
            // Started only once it is held, so a timer due at once finds itself in the dictionary.
            timer = new Timer(_ => _ = Fire(timer, interval == Timeout.InfiniteTimeSpan, requestCode), null, Timeout.Infinite, Timeout.Infinite);
            lock (_timers)
            {
                if (_timers.Remove(requestCode, out var old))
                    old.Dispose();
                _timers[requestCode] = timer;
            }
            timer.Change(due, interval);
            Logger?.LogInformation("Alarm {Code} set for {Time}", requestCode, firstTime);
        }

        private async Task Fire(Timer timer, bool once, int requestCode)
        {
            try
            {
                lock (_timers)
                {
                    // A timer cancelled or replaced while it was firing does no work.
                    if (!_timers.TryGetValue(requestCode, out var held) || held != timer)
                        return;
                    if (once)
                    {
                        _timers.Remove(requestCode);
                        timer.Dispose();
                    }
                }

                var background = ServiceProvider.GetRequiredService<IBackgroundService>();
                if (requestCode == DailyAlarmCode)
                {
                    await background.SetRepeatAlarm();
                    await background.SendErganiRegistry();
                    await background.Heartbeat();
                }
                else
                {
                    await background.ExecuteTask();
                }
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "Alarm {Code} failed", requestCode);
            }
        }
    }
}
