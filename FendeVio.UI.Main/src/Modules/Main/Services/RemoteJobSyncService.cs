/*
 * Keeps the open job in step with change notifications from the server. Enqueue drops changes for
 * other jobs, merges their affected elevation ids into shared pending state, keeps the newest
 * change and restarts a debounce timer, so a burst of changes leads to one apply. On each tick,
 * ApplyPendingAsync snapshots and clears that state and passes it to ApplyOneAsync. ApplyOneAsync
 * reports a conflict if unsaved local edits overlap the change, fetches the processed overlay for
 * the change's token, and then either replaces the job or swaps in the server's processed
 * elevations. It then applies the overlay to the cache and resets or rebases the patch client's
 * saved state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Prism.Events;
using FendeVio.Api.Models.Notifications;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Editor;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Applies remote job changes by rebuilding the local processed overlay.
/// </summary>
public sealed class RemoteJobSyncService : IRemoteJobSyncService
{
    /// <summary>
    /// This is the quiet period, in milliseconds, after the last Enqueue. Each call restarts the
    /// timer, so changes arriving 100 ms apart keep postponing the apply until 400 ms pass with
    /// none.
    /// </summary>
    private const int DEBOUNCE_MS = 400;

    private readonly IAppService           _appService;
    private readonly IApiClient            _apiClient;
    private readonly IEventAggregator      _eventAggregator;
    private readonly IErrorLogger          _errorLogger;
    private readonly IErrorListService     _errorListService;
    private readonly IJobProcessingEngine  _processingEngine;

    /// <summary>
    /// Created lazily by EnsureTimer on the first use, then reused for every later debounce.
    /// </summary>
    private DispatcherTimer _debounceTimer;
    /// <summary>
    /// Set when a merged change names no usable elevation id. The conflict check then compares
    /// every elevation instead of only those in _pendingElevationIds.
    /// </summary>
    private bool _dirtyAll;
    /// <summary>
    /// Ids from every change merged since the last snapshot, including changes older than
    /// _lastChange.
    /// </summary>
    private readonly HashSet<string> _pendingElevationIds = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds the newest change by OccurredAt, which is the only one applied per batch. Null means
    /// nothing is waiting.
    /// </summary>
    private JobChangedNotification _lastChange;
    /// <summary>
    /// True while the ApplyPendingAsync loop runs. Enqueue then leaves the timer alone and sets
    /// _queuedDuringApply so the loop runs another round.
    /// </summary>
    private bool _isApplying;
    private bool _queuedDuringApply;

    public RemoteJobSyncService(
        IAppService appService,
        IApiClient apiClient,
        IEventAggregator eventAggregator,
        IErrorLogger errorLogger,
        IErrorListService errorListService,
        IJobProcessingEngine processingEngine)
    {
        _appService = appService;
        _apiClient = apiClient;
        _eventAggregator = eventAggregator;
        _errorLogger = errorLogger;
        _errorListService = errorListService;
        _processingEngine = processingEngine;
    }

    public event EventHandler<RemoteJobDocumentReplacedEventArgs> DocumentReplaced;
    public event EventHandler<RemoteJobApplyCompletedEventArgs> ApplyCompleted;

    public void Enqueue(JobChangedNotification change)
    {
        if (change == null) return;
        if (_appService.Job is not { } job) return;
        if (!string.Equals(job.Id, change.JobId, StringComparison.Ordinal)) return;
        // A change whose token equals the patch client's current token is skipped, unless that
        // token is zero.
        if (change.Token == _apiClient.JobPatchClient.Token && change.Token != 0) return;

        // Ids are merged before the age check, so a change older than _lastChange is not applied
        // but still widens the set of elevations checked for conflicts.
        UnionAffectedIds(change);
        if (_lastChange != null && change.OccurredAt < _lastChange.OccurredAt)
            return;

        _lastChange = change;
        if (_isApplying)
        {
            _queuedDuringApply = true;
            return;
        }

        EnsureTimer();
        // Stopping and then starting restarts the full interval, which produces the debounce.
        _debounceTimer.Stop();
        _debounceTimer.Start();
    }

    /// <summary>
    /// Discards local pending edits and applies the change immediately.
    /// </summary>
    public async Task ApplyTakingTheirsAsync(JobChangedNotification change)
    {
        // Pending local edits are abandoned first. forceTakeTheirs then bypasses both the
        // own-token skip and the conflict check, and dirtyAll is passed with an empty id set. The
        // debounce queue is left as it is.
        _apiClient.JobPatchClient.StopAndAbandon();
        await ApplyOneAsync(change, new HashSet<string>(StringComparer.Ordinal), dirtyAll: true, forceTakeTheirs: true);
    }

    /// <summary>
    /// Raises <see cref="DocumentReplaced"/> for the open job when it matches the change.
    /// </summary>
    public void BeginLocalApply(JobChangedNotification change)
    {
        var job = _appService.Job;
        if (job == null || !string.Equals(job.Id, change.JobId, StringComparison.Ordinal))
            return;

        DocumentReplaced?.Invoke(this, new RemoteJobDocumentReplacedEventArgs(job, change));
    }

    public void EndLocalApply(JobChangedNotification change, string previousActiveElevationId, bool failed)
    {
        // Conflict keeps its default, so only the caller's failed flag distinguishes success from
        // failure here.
        ApplyCompleted?.Invoke(this, new RemoteJobApplyCompletedEventArgs
        {
            FetchFailed = failed,
            Job = _appService.Job,
            PreviousActiveElevationId = previousActiveElevationId,
            Notification = change
        });
    }

    private void UnionAffectedIds(JobChangedNotification change)
    {
        if (change.AffectedElevationIds == null || change.AffectedElevationIds.Count == 0)
        {
            // With no id list at all, the change may touch any elevation.
            _dirtyAll = true;
            return;
        }

        var added = false;
        foreach (var id in change.AffectedElevationIds)
        {
            if (!string.IsNullOrWhiteSpace(id))
            {
                _pendingElevationIds.Add(id);
                added = true;
            }
        }

        // Example: ids ["", " "] add nothing, so the whole job is treated as dirty.
        if (!added)
            _dirtyAll = true;
    }

    private void EnsureTimer()
    {
        if (_debounceTimer != null)
            return;

        // Tick is raised on this dispatcher's thread: the application's dispatcher when there is
        // one, else the calling thread's.
        var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        _debounceTimer = new DispatcherTimer(DispatcherPriority.Background, dispatcher)
        {
            Interval = TimeSpan.FromMilliseconds(DEBOUNCE_MS)
        };
        _debounceTimer.Tick += OnDebounceElapsed;
    }

    /// <summary>
    /// Because this is async void, nothing awaits it. Exceptions from the apply must be caught and
    /// logged here.
    /// </summary>
    private async void OnDebounceElapsed(object sender, EventArgs e)
    {
        // DispatcherTimer repeats, so it is stopped to keep it from ticking again while the apply
        // is awaited.
        _debounceTimer?.Stop();
        try
        {
            await ApplyPendingAsync();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, false, new Dictionary<string, object> { { "Operation", nameof(RemoteJobSyncService) } });
        }
    }

    private async Task ApplyPendingAsync()
    {
        _isApplying = true;
        try
        {
            do
            {
                // The snapshot is taken and the shared state cleared before awaiting. Enqueue
                // calls made during the await then form a fresh batch instead of being lost by a
                // later clear.
                var change = _lastChange;
                var elevationIds = new HashSet<string>(_pendingElevationIds, StringComparer.Ordinal);
                var dirtyAll = _dirtyAll;
                _lastChange = null;
                _pendingElevationIds.Clear();
                _dirtyAll = false;
                _queuedDuringApply = false;

                // Happens when the timer fires with nothing left, e.g. after the loop already
                // consumed the change.
                if (change == null)
                    break;

                // While this is awaited, Enqueue may refill _lastChange and set
                // _queuedDuringApply. The while condition then runs another round at once, without
                // waiting out another debounce.
                await ApplyOneAsync(change, elevationIds, dirtyAll, forceTakeTheirs: false);
            }
            while (_queuedDuringApply || _lastChange != null);
        }
        finally
        {
            _isApplying = false;
            // After a normal exit both are false. So this branch runs only when an exception left
            // the loop with work queued, and that work is tried again after a fresh debounce.
            if (_queuedDuringApply || _lastChange != null)
            {
                _queuedDuringApply = false;
                EnsureTimer();
                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
        }
    }

    /// <summary>
    /// Every exit raises ApplyCompleted except three: when the open job does not match, when the
    /// token is the client's own, or when the overlay is stale.
    /// </summary>
    private async Task ApplyOneAsync(
        JobChangedNotification change,
        HashSet<string> elevationIds,
        bool dirtyAll,
        bool forceTakeTheirs)
    {
        var job = _appService.Job;
        if (job == null || !string.Equals(job.Id, change.JobId, StringComparison.Ordinal))
            return;

        if (change.Token == _apiClient.JobPatchClient.Token && change.Token != 0 && !forceTakeTheirs)
            return;

        // Read before anything may replace the job, then passed in each ApplyCompleted that
        // carries a job.
        var previousActiveElevationId = _appService.ActiveElevation?.Id;
        // Assigned by ReportedConflict, so after the second check it holds the pending edits as
        // they were after the fetch. It decides whether to rebase.
        Job pending = null;

        // Reads the unsaved local edits. A conflict is only possible when there are some; passing
        // null asks the detector to compare every elevation.
        bool ReportedConflict()
        {
            pending = _apiClient.JobPatchClient.PendingJob;
            // Example: ids {A, B} with dirtyAll false compares only A and B. Taking theirs, or
            // having no pending edits, returns false without raising anything.
            if (forceTakeTheirs || pending == null ||
                !RemoteJobConflictDetector.Overlaps(
                    _apiClient.JobPatchClient.ServerJob,
                    pending,
                    dirtyAll || elevationIds.Count == 0
                        ? null
                        : elevationIds.ToList()))
                return false;

            ApplyCompleted?.Invoke(this, new RemoteJobApplyCompletedEventArgs
            {
                Conflict = true,
                Job = job,
                PreviousActiveElevationId = previousActiveElevationId,
                Notification = change
            });
            return true;
        }

        if (ReportedConflict())
            return;

        ProcessedJobApplyDto overlay;
        try
        {
            // The token selects which server state the overlay is built for.
            overlay = await FetchOverlayAsync(change.JobId, change.Token);
        }
        catch (StaleOverlayException)
        {
            // A newer notification already superseded this one; no-op.
            return;
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, false, new Dictionary<string, object>
            {
                { "Operation", nameof(RemoteJobSyncService) },
                { "JobId", change.JobId }
            });
            ApplyCompleted?.Invoke(this, new RemoteJobApplyCompletedEventArgs
            {
                FetchFailed = true,
                Notification = change
            });
            return;
        }

        // The job is read again because it may have been switched or closed while the fetch was
        // awaited.
        job = _appService.Job;
        if (job == null || !string.Equals(job.Id, change.JobId, StringComparison.Ordinal))
            return;

        // Local edits may also have been made while the fetch was awaited, so they are read and
        // checked for conflicts again.
        if (ReportedConflict())
            return;

        // A missing cache is reported the same way as a failed fetch.
        if (_appService.JobDataCache is not { } cache)
        {
            ApplyCompleted?.Invoke(this, new RemoteJobApplyCompletedEventArgs
            {
                FetchFailed = true,
                Notification = change
            });
            return;
        }

        try
        {
            var savedServerJob = _apiClient.JobPatchClient.ServerJob;
            // Local edits are kept only when not taking theirs, edits were pending at the second
            // check, and the patch client holds a saved server job.
            var rebase = !forceTakeTheirs && pending != null && savedServerJob != null;

            // The server's job is taken: whole when no local edit is kept (the elevations it did
            // not process keep what was processed here), else its processed elevations in place
            // of the open job's, which hold no local edit (the conflict check above).
            if (overlay.Job != null && !rebase)
            {
                var previous = cache;
                // JobDataCache is read again after Job is set. The earlier cache, held in
                // previous, supplies its results for elevations the overlay has no artifacts for.
                _appService.Job = job = overlay.Job;
                cache = _appService.JobDataCache;
                cache.ApplyProcessedOverlay(Unprocessed(previous, overlay));
            }
            else
            {
                // Also reached when the overlay has no job. TakeServerElevations then changes
                // nothing.
                TakeServerElevations(cache, overlay);
            }

            // Signal the UI that the job document is being replaced.
            DocumentReplaced?.Invoke(this, new RemoteJobDocumentReplacedEventArgs(job, change));

            // An elevation the overlay brings no metadata for has it generated here.
            foreach (var artifacts in overlay.ElevationArtifacts.Where(a => a.Metadata == null && cache.Elevations.ContainsKey(a.ElevationId)))
            {
                var elevation = cache.Elevations[artifacts.ElevationId];
                // If no framing system matches the elevation's FrameId, null is passed as the
                // framing system.
                await _processingEngine.GenerateElevationMetadata(elevation, job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.Model.FrameId), job);
                // Writing the result onto the artifact lets the overlay applied below, and the
                // published results, include it.
                artifacts.Metadata = elevation.Metadata;
            }

            // Applied after the elevations are taken, so artifacts land on the server's
            // elevations.
            cache.ApplyProcessedOverlay(overlay);
            MergeAlerts(overlay);
            PublishMetadata(job, overlay);
            // With no stock list in the overlay, optimization runs locally over the whole cache.
            if (overlay.StockList == null)
                _processingEngine.OptimizeAll(cache);

            if (!rebase)
            {
                // The applied job, carrying the overlay's token, becomes the saved state. Any
                // pending edits are dropped.
                _apiClient.JobPatchClient.StopAndAbandon();
                _apiClient.JobPatchClient.SetSavedJobState(
                    new JobModel(job) { Token = overlay.Token });
            }
            else
            {
                // The overlay is applied to a copy of the server's job (of the old server state
                // when it sent none) and to the pending edits, so the patch client can keep the
                // local edits on top of the new server state.
                var newServer = (overlay.Job ?? savedServerJob).DeepCopy();
                ApplyOverlayToJob(newServer, overlay);
                ApplyOverlayToJob(pending, overlay);
                _apiClient.JobPatchClient.RebaseSavedJobState(
                    new JobModel(newServer) { Token = overlay.Token },
                    pending);
            }

            // Raised only on success, before ApplyCompleted.
            _eventAggregator.GetEvent<JobContentSyncedEvent>().Publish(job);
            ApplyCompleted?.Invoke(this, new RemoteJobApplyCompletedEventArgs
            {
                FetchFailed = false,
                Job = job,
                PreviousActiveElevationId = previousActiveElevationId,
                Notification = change
            });
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, false, new Dictionary<string, object>
            {
                { "Operation", nameof(RemoteJobSyncService) },
                { "JobId", change.JobId }
            });
            // The fetch already succeeded here, but the failure is still reported with FetchFailed
            // and without a job.
            ApplyCompleted?.Invoke(this, new RemoteJobApplyCompletedEventArgs
            {
                FetchFailed = true,
                Notification = change
            });
        }
    }

    private async Task<ProcessedJobApplyDto> FetchOverlayAsync(string jobId, int token)
    {
        // Relative path resolved against the HttpClient's base address. Example: job id "a/b" with
        // token 7 gives api/Jobs/a%2Fb/processed/7.
        var path = $"api/Jobs/{Uri.EscapeDataString(jobId)}/processed/{token}";
        using var response = await _apiClient.HttpClient.GetAsync(path);
        // HTTP 409 is turned into StaleOverlayException, which ApplyOneAsync treats as a silent
        // no-op.
        if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            throw new StaleOverlayException();
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Processed overlay GET returned {(int)response.StatusCode}");

        var json = await response.Content.ReadAsStringAsync();
        var overlay = ProcessedJobJson.Deserialize<ProcessedJobApplyDto>(json);
        if (overlay == null)
            throw new InvalidOperationException("Processed overlay was empty.");

        return overlay;
    }

    private void MergeAlerts(ProcessedJobApplyDto overlay)
    {
        // Clear buckets for every elevation we are replacing, then add server alerts.
        foreach (var artifacts in overlay.ElevationArtifacts)
            _errorListService.ClearErrorsForElevation(artifacts.ElevationId);

        // All clears happen first. An alert for an elevation without artifacts is added to that
        // elevation's existing alerts.
        foreach (var alert in overlay.Alerts)
        {
            // An unparsable or missing severity leaves default(ErrorSeverity).
            Enum.TryParse<ErrorSeverity>(alert.Severity, out var severity);

            var je = new JobError(alert.Code, alert.Message, alert.Resolution, severity)
            {
                ElevationId = alert.ElevationId,
                Distinction = alert.Distinction
            };
            _errorListService.AddJobError(je);
        }
    }

    private void PublishMetadata(Job job, ProcessedJobApplyDto overlay)
    {
        // An artifact counts as successful only when it carries metadata.
        var results = overlay.ElevationArtifacts.Select(a =>
            new ElevationMetadataGenerationResult(
                a.ElevationId,
                a.Metadata,
                null,
                a.Metadata != null));

        _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>()
            .Publish(new ElevationsMetadataGeneratedEventArgs(job, results));
    }

    /// <summary>
    /// The job is wrapped in a throwaway cache only so the overlay (and the server's elevations)
    /// can be applied to it; the cache itself is discarded.
    /// </summary>
    private static void ApplyOverlayToJob(Job job, ProcessedJobApplyDto overlay)
    {
        var cache = new JobDataCache(job);
        TakeServerElevations(cache, overlay);
        cache.ApplyProcessedOverlay(overlay);
    }

    /// <summary>
    /// Puts the server's copy of each elevation the overlay has artifacts for in the cache's job
    /// (added when the job lacks it), so the artifacts go with the elevation they were made from.
    /// </summary>
    private static void TakeServerElevations(JobDataCache cache, ProcessedJobApplyDto overlay)
    {
        // An overlay without a job takes nothing. Example: server elevations A, B and C with
        // artifacts for A and D take only A.
        foreach (var elevation in overlay.Job?.Elevations.Where(e => overlay.ElevationArtifacts.Any(a => a.ElevationId == e.Id)) ?? [])
        {
            if (cache.Elevations.ContainsKey(elevation.Id))
                cache.ReplaceElevation(elevation.DeepCopy());
            else
                cache.AddElevation(elevation.DeepCopy());
        }
    }

    /// <summary>What was processed here for the elevations the overlay has no artifacts for.</summary>
    private static ProcessedJobApplyDto Unprocessed(JobDataCache cache, ProcessedJobApplyDto overlay) => new()
    {
        ElevationArtifacts = cache.Elevations.Values
            .Where(e => overlay.ElevationArtifacts.All(a => a.ElevationId != e.ElevationId))
            .Select(e => new ProcessedElevationArtifactsDto
            {
                ElevationId = e.ElevationId, Metadata = e.Metadata, Joints = e.Joints, CutList = e.CutList,
                GeneratedCutListItems = e.GeneratedCutListItems, GeneratedMiscPartListItems = e.GeneratedMiscPartListItems,
                GlassCuts = e.GlassCuts, GeneratedGlassCuts = e.GeneratedGlassCuts,
                GeneratedOperableWindows = e.GeneratedOperableWindows, LaborSummary = e.LaborSummary,
            })
            .ToList(),
    };

    /// <summary>
    /// Private marker, thrown only for HTTP 409 and caught only in ApplyOneAsync.
    /// </summary>
    private sealed class StaleOverlayException : Exception;
}
