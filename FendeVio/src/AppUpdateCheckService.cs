/*
 * Checks for app updates in the background on a one-shot timer aligned to UTC hour boundaries, and
 * can download and apply an update on request. Start creates the timer and schedules the first run
 * at least two minutes out. Each run calls CheckNowAsync and then, if the service is still
 * started, schedules the next run, so timer-driven checks never overlap. A found update is
 * published as UpdateAvailableEvent, all failures are logged and swallowed, and _lock guards the
 * shared state.
 */
using System.Reflection;
using Prism.Events;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.Events;
using FendeVio.App.Views;

namespace FendeVio.App;

/// <summary>
/// Velopack-based application update implementation.
/// </summary>
internal sealed class AppUpdateCheckService : IAppUpdateCheckService
{
    /// <summary>
    /// DEBUG-ONLY: When true, always treat an update as available regardless of server state.
    /// MUST be false in all committed code and release builds.
    /// </summary>
    private const bool PRETEND_UPDATE_AVAILABLE = false;

    /// <summary>
    /// Applies only to the background check. If the server has not answered within 30 seconds,
    /// WaitAsync throws TimeoutException and that result is abandoned.
    /// </summary>
    private static readonly TimeSpan CHECK_TIMEOUT = TimeSpan.FromSeconds(30);
    private const int INITIAL_DELAY_MS = 2 * 60 * 1_000; // 2 minutes
    private const int CHECK_INTERVAL_MS = 60 * 60 * 1_000; // 1 hour (checks once per hour on the hour)

    private readonly IEventAggregator _eventAggregator;
    private readonly IErrorLogger _errorLogger;

    private System.Threading.Timer? _timer;
    private bool _started;
    private AppUpdateInfo? _lastAvailable;
    private readonly object _lock = new();

    public AppUpdateCheckService(
        IEventAggregator eventAggregator,
        IErrorLogger errorLogger)
    {
        _eventAggregator = eventAggregator;
        _errorLogger = errorLogger;
    }

    public void Start()
    {
        lock (_lock)
        {
            if (_started)
                return;

            _started = true;

            // Both times start as Infinite, so the timer stays dormant until ScheduleNextCheck
            // sets a single due time. The period stays Infinite, which makes every run one-shot.
            // The callback discards the task because CheckNowAsync catches its own exceptions.
            _timer = new System.Threading.Timer(
                _ => _ = OnTimerAsync(),
                null,
                System.Threading.Timeout.Infinite,
                System.Threading.Timeout.Infinite);

            ScheduleNextCheck(enforceStartupDelay: true);
        }
    }

    public void Stop()
    {
        lock (_lock)
        {
            if (!_started)
                return;

            _started = false;
            _timer?.Dispose();
            _timer = null;
        }
    }

    private async Task OnTimerAsync()
    {
        try
        {
            await CheckNowAsync();
        }
        finally
        {
            // Rescheduling from finally means a failed or timed-out check still queues the next
            // hour. After Stop, _started is false and the chain ends.
            lock (_lock)
            {
                if (_started)
                    ScheduleNextCheck(enforceStartupDelay: false);
            }
        }
    }

    public async Task CheckNowAsync()
    {
        try
        {
            using var mgr = AppUpdaterFactory.Create(PRETEND_UPDATE_AVAILABLE);

            if (!mgr.IsInstalled)
                return;

            var updateInfo = await mgr.CheckForUpdatesAsync()
                                         .WaitAsync(CHECK_TIMEOUT);

            if (updateInfo == null)
                return;

            // The release notes are one fixed line. RestartRequired is set because applying an
            // update restarts the app.
            var info = new AppUpdateInfo
            {
                CurrentVersion = GetCurrentVersion(mgr),
                LatestVersion = updateInfo.TargetVersion,
                ReleaseNotes = new List<string> { "Bug fixes and stability improvements." },
                RestartRequired = true
            };

            lock (_lock)
            {
                _lastAvailable = info;
            }

            _eventAggregator
                .GetEvent<UpdateAvailableEvent>()
                .Publish(info);
        }
        catch (TimeoutException ex)
        {
            LogSilently(ex);
        }
        catch (Exception ex)
        {
            LogSilently(ex);
        }
    }

    public async Task ApplyUpdateAndRestartAsync()
    {
        UpdatingView? progressWindow = null;
        Action<int> updateIndicator;

        try
        {
            SynchronizationContext? syncContext = null;

            progressWindow = new UpdatingView();
            progressWindow.Show();

            syncContext = SynchronizationContext.Current;

            // Download progress may be reported off the UI thread, so each value is posted to the
            // captured context before it touches the window. With no context the update is
            // dropped.
            updateIndicator = progress =>
            {
                syncContext?.Post((_) =>
                {
                    progressWindow?.UpdateProgress(progress);
                }, null);
            };

            using var mgr = AppUpdaterFactory.Create();

            if (!mgr.IsInstalled)
            {
                progressWindow.Close();
                return;
            }

            var update = await mgr.CheckForUpdatesAsync();
            
            if (update == null)
            {
                progressWindow.Close();
                return;
            }

            await mgr.DownloadUpdatesAsync(update, updateIndicator);

            // Velopack applies the downloaded release and restarts the app, so code after this
            // call is not expected to run.
            mgr.ApplyUpdatesAndRestart(update);
        }
        catch (Exception ex)
        {
            // Closing is wrapped on its own so that a failure there cannot stop the original
            // exception from being logged.
            try { progressWindow?.Close(); } catch { /* best effort */ }
            LogSilently(ex);
        }
    }

    private static string GetCurrentVersion(IAppUpdater mgr)
    {
        var version = mgr.CurrentVersion;

        if (!string.IsNullOrEmpty(version))
            return version;

        var asmVersion = Assembly.GetEntryAssembly()?.GetName().Version;
        return asmVersion != null
            ? asmVersion.ToString(3)
            : string.Empty;
    }

    private void LogSilently(Exception ex)
    {
        try
        {
            _errorLogger.LogSync(ex);
        }
        catch
        {
            // Never throw from background update service
        }
    }

    // ───────── Calculate time until next UTC hour boundary ─────────
    private void ScheduleNextCheck(bool enforceStartupDelay)
    {
        // _timer is null after Stop, in which case nothing is scheduled. Both callers hold _lock.
        if (_timer == null)
            return;

        var delay = GetMillisecondsUntilNextCheck(enforceStartupDelay);
        _timer.Change(delay, System.Threading.Timeout.Infinite);
    }

    /// <summary>
    /// Example: at 10:59 UTC on startup the minimum run time is 11:01, so the next boundary is
    /// 12:00 and the delay is 61 minutes. Without the startup delay the same moment gives 11:00,
    /// one minute away. The clamp keeps the value a non-negative int for Timer.Change.
    /// </summary>
    private static int GetMillisecondsUntilNextCheck(bool enforceStartupDelay)
    {
        var utcNow = DateTime.UtcNow;

        var minimumRunTime = enforceStartupDelay
            ? utcNow.AddMilliseconds(INITIAL_DELAY_MS)
            : utcNow;

        var scheduledTime = GetNextUtcHourBoundary(minimumRunTime);

        var ms = (scheduledTime - utcNow).TotalMilliseconds;

        return (int)Math.Clamp(ms, 0, int.MaxValue);
    }

    private static DateTime GetNextUtcHourBoundary(DateTime utc)
    {
        var roundedDown = new DateTime(
            utc.Year,
            utc.Month,
            utc.Day,
            utc.Hour,
            0,
            0,
            DateTimeKind.Utc);

        // Only an exact hour, with zero minutes, seconds and sub-seconds, returns itself. 10:17:30
        // rounds down to 10:00 and so yields 11:00.
        return utc <= roundedDown
            ? roundedDown
            : roundedDown.AddHours(1);
    }
}
