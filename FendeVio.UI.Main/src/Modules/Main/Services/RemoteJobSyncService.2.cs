/*
 * Gathers remote change notifications for the open job and, after 400 ms without a new one,
 * fetches the whole job from the API and swaps it in. Enqueue drops notifications for other jobs,
 * merges their affected elevation ids into shared pending state, and restarts a DispatcherTimer.
 * The timer tick runs ApplyPendingAsync, which takes and clears that state, applies it, and loops
 * while more notifications arrived in the meantime. While an apply is running, _isApplying stops
 * Enqueue from restarting the timer. ApplyOneAsync resets the patch client, installs the fetched
 * job, marks elevations dirty, reprocesses them and raises the events.
 */
using System.Windows;
using System.Windows.Threading;
using Prism.Events;
using FendeVio.Api.Models.Notifications;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Editor;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Coalesced refresh of the open job from the cloud after remote changes.
/// </summary>
public sealed class RemoteJobSyncService : IRemoteJobSyncService
{
    private const int DEBOUNCE_MS = 400;

    private readonly IAppService _appService;
    private readonly IApiClient _apiClient;
    private readonly IEventAggregator _eventAggregator;
    private readonly IErrorLogger _errorLogger;

    /// <summary>
    /// Ids of elevations named by notifications not yet applied, compared ordinally and merged
    /// across notifications.
    /// </summary>
    private readonly HashSet<string> _pendingElevationIds = new(StringComparer.Ordinal);
    /// <summary>
    /// Set when a notification names no usable elevation id, which makes MarkDirty flag every
    /// elevation.
    /// </summary>
    private bool _dirtyAll;
    /// <summary>
    /// Only the newest notification is kept; earlier ones contribute only their ids. A null value
    /// here means nothing is pending.
    /// </summary>
    private JobChangedNotification _lastChange;
    private bool _isApplying;
    /// <summary>
    /// Set by Enqueue during an apply so the apply loop runs another pass instead of the timer
    /// being restarted.
    /// </summary>
    private bool _queuedDuringApply;
    private DispatcherTimer _debounceTimer;

    public RemoteJobSyncService(
        IAppService appService,
        IApiClient apiClient,
        IEventAggregator eventAggregator,
        IErrorLogger errorLogger)
    {
        _appService = appService;
        _apiClient = apiClient;
        _eventAggregator = eventAggregator;
        _errorLogger = errorLogger;
    }

    public event EventHandler<RemoteJobDocumentReplacedEventArgs> DocumentReplaced;

    public event EventHandler<RemoteJobApplyCompletedEventArgs> ApplyCompleted;

    public void Enqueue(JobChangedNotification change)
    {
        if (change == null)
            return;

        var currentJob = _appService.Job;
        if (currentJob == null)
            return;

        if (!string.Equals(currentJob.Id, change.JobId, StringComparison.Ordinal))
            return;

        // Ids are merged before the notification is stored, so no ids from a superseded
        // notification are lost.
        UnionAffectedIds(change);
        _lastChange = change;

        if (_isApplying)
        {
            _queuedDuringApply = true;
            return;
        }

        // Stop then Start restarts the full interval, so a burst yields one tick. For example,
        // notifications at 0, 100 and 300 ms give a single tick at 700 ms.
        EnsureTimer();
        _debounceTimer.Stop();
        _debounceTimer.Start();
    }

    /// <summary>
    /// A null or empty id list counts as "everything changed". A list holding only blank ids, such
    /// as ["", " "], does too, through hasIds.
    /// </summary>
    private void UnionAffectedIds(JobChangedNotification change)
    {
        if (change.AffectedElevationIds == null || change.AffectedElevationIds.Count == 0)
        {
            _dirtyAll = true;
            return;
        }

        var hasIds = false;
        foreach (var id in change.AffectedElevationIds)
        {
            if (string.IsNullOrWhiteSpace(id))
                continue;
            _pendingElevationIds.Add(id);
            hasIds = true;
        }

        if (!hasIds)
            _dirtyAll = true;
    }

    private void EnsureTimer()
    {
        if (_debounceTimer != null)
            return;

        // Falls back to the calling thread's dispatcher when no WPF Application exists. The timer
        // is created once and reused.
        var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        _debounceTimer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher)
        {
            Interval = TimeSpan.FromMilliseconds(DEBOUNCE_MS)
        };
        _debounceTimer.Tick += OnDebounceElapsed;
    }

    /// <summary>
    /// An async void handler, so exceptions are caught and logged here rather than being left to
    /// escape onto the dispatcher.
    /// </summary>
    private async void OnDebounceElapsed(object sender, EventArgs e)
    {
        // Stopped so the timer does not tick again while this apply is running.
        _debounceTimer?.Stop();
        try
        {
            await ApplyPendingAsync();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, false, new Dictionary<string, object> { { "Operation", "RemoteJobSyncService" } });
        }
    }

    private async Task ApplyPendingAsync()
    {
        _isApplying = true;
        try
        {
            do
            {
                // The state is copied and cleared before awaiting, so notifications arriving
                // during the await build up a fresh batch for the next pass.
                var change = _lastChange;
                var elevationIds = new HashSet<string>(_pendingElevationIds, StringComparer.Ordinal);
                var dirtyAll = _dirtyAll;

                _lastChange = null;
                _pendingElevationIds.Clear();
                _dirtyAll = false;
                _queuedDuringApply = false;

                // A tick with no stored notification leaves without fetching anything.
                if (change == null)
                    break;

                await ApplyOneAsync(change, elevationIds, dirtyAll);
            } while (_queuedDuringApply || _lastChange != null);
        }
        finally
        {
            _isApplying = false;

            // The loop has already drained everything when it exits normally. This branch matters
            // when an exception leaves the loop with changes still pending, and it restarts the
            // timer so those changes are retried.
            if (_queuedDuringApply || _lastChange != null)
            {
                _queuedDuringApply = false;
                EnsureTimer();
                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
        }
    }

    private async Task ApplyOneAsync(
        JobChangedNotification change,
        HashSet<string> elevationIds,
        bool dirtyAll)
    {
        // The job id is checked before the fetch and again after it, because the open job can
        // change during the await.
        var currentJob = _appService.Job;
        if (currentJob == null || !string.Equals(currentJob.Id, change.JobId, StringComparison.Ordinal))
            return;

        JobModel fetched;
        try
        {
            fetched = await _apiClient.Jobs.GetByJobIdAsync(change.JobId);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, false,
                new Dictionary<string, object>
                {
                    { "Operation", "RemoteJobSyncService" },
                    { "JobId", change.JobId }
                });

            // A failed fetch is logged and reported to listeners with FetchFailed true. The open
            // job is left untouched.
            ApplyCompleted?.Invoke(this, new RemoteJobApplyCompletedEventArgs
            {
                FetchFailed = true,
                Notification = change
            });
            return;
        }

        if (fetched?.Job == null)
        {
            ApplyCompleted?.Invoke(this, new RemoteJobApplyCompletedEventArgs
            {
                FetchFailed = true,
                Notification = change
            });
            return;
        }

        currentJob = _appService.Job;
        if (currentJob == null || !string.Equals(currentJob.Id, change.JobId, StringComparison.Ordinal))
            return;

        // Captured before the job is replaced and passed on in ApplyCompleted as
        // PreviousActiveElevationId.
        var previousActiveElevationId = _appService.ActiveElevation?.Id;

        try
        {
            // The patch client is stopped and given the fetched job as its saved state before the
            // in-memory job is replaced.
            _apiClient.JobPatchClient.StopAndAbandon();
            _apiClient.JobPatchClient.SetSavedJobState(fetched);

            _appService.Job = fetched.Job;
            DocumentReplaced?.Invoke(this, new RemoteJobDocumentReplacedEventArgs(fetched.Job, change));

            // Dirty flags are set on the fetched job before ProcessElevations runs on it.
            MarkDirty(fetched.Job, elevationIds, dirtyAll);

            await _appService.ProcessElevations(0, false);

            _eventAggregator.GetEvent<JobContentSyncedEvent>().Publish(fetched.Job);

            ApplyCompleted?.Invoke(this, new RemoteJobApplyCompletedEventArgs
            {
                FetchFailed = false,
                Job = fetched.Job,
                PreviousActiveElevationId = previousActiveElevationId,
                Notification = change
            });
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, false,
                new Dictionary<string, object>
                {
                    { "Operation", "RemoteJobSyncService" },
                    { "JobId", change.JobId }
                });

            // Any failure after the fetch is also reported as FetchFailed, without the job or the
            // previous elevation id.
            ApplyCompleted?.Invoke(this, new RemoteJobApplyCompletedEventArgs
            {
                FetchFailed = true,
                Notification = change
            });
        }
    }

    /// <summary>
    /// Example: with elevations A, B and C, ids {B} flag only B. Ids {B, X}, where X no longer
    /// exists in the fetched job, flag all three, as do an empty set or dirtyAll.
    /// </summary>
    private static void MarkDirty(Job job, HashSet<string> elevationIds, bool dirtyAll)
    {
        if (job.Elevations.Count == 0)
            return;

        if (dirtyAll || elevationIds.Count == 0)
        {
            foreach (var elevation in job.Elevations)
                elevation.IsDirty = true;
            return;
        }

        var remainingIds = job.Elevations.Select(e => e.Id).ToHashSet(StringComparer.Ordinal);
        if (elevationIds.Any(id => !remainingIds.Contains(id)))
        {
            foreach (var elevation in job.Elevations)
                elevation.IsDirty = true;
            return;
        }

        foreach (var elevation in job.Elevations)
        {
            if (elevationIds.Contains(elevation.Id))
                elevation.IsDirty = true;
        }
    }
}
