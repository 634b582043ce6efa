using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JsonDiffPatchDotNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FendeVio.Data.Contracts;
using FendeVio.Models;
using FendeVio.Models.Json;

namespace FendeVio.Data.Services;

/// <summary>
/// Debounces job edits and sends them as JSON diffs against ServerJob, using the server token. Only
/// one send runs at a time, guarded by semaphore. PendingJob, ServerJob and currentPatchTask are
/// changed under sourceLock. After each accepted patch, a job report is sent.
/// </summary>
public class JobUpdateDispatcher : IJobPatchClient
{
    public event EventHandler JobUpdateCompleted;
    public event EventHandler JobUpdatePending;
    public event EventHandler JobUpdateSending;
    public event EventHandler<JobUpdateFailedEventArgs> JobUpdateFailed;
    public event EventHandler<JobUpdateFailedEventArgs> JobReportFailed;

    /// <summary>
    /// Milliseconds to wait after the last edit before a batch is sent.
    /// </summary>
    const int DEBOUNCE_TIME = 3000;

    public Job PendingJob { get; private set; }

    public Job ServerJob { get; private set; }

    public int Token { get; private set; }

    /// <summary>
    /// Stop and StopAndAbandon null the debounce dispatcher; SetSavedJobState and
    /// RebaseSavedJobState create it again.
    /// </summary>
    public bool IsRunning => _debounceDispatcher != null;

    private object sourceLock = new object();

    private readonly IApiClient _apiClient;
    private DebounceDispatcher _debounceDispatcher;
    private SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
    private Task<int> currentPatchTask;

    // Job report state: the last report accepted by the server (the patch base), the token it was
    // accepted at, whether a report is owed for the current saved job, and a generation that strands
    // in-flight passes from an earlier batch.
    private JObject _acceptedJobReport;
    private int _acceptedJobReportToken;
    private bool _jobReportOwed;
    private int _jobReportGeneration;

    // Captures the job report for a saved job. A null result means there is nothing to send.
    public Func<Job, JobReport> CaptureJobReport { get; set; }

    public JobUpdateDispatcher(IApiClient apiClient) {
        _apiClient = apiClient;
    }


    // Updates or creates a new job.
    public Task UpdateJob(Job updatedJob) {
        var jobToSave = PrepareForSave(updatedJob, nameof(UpdateJob));

        // True if this call armed the debounce. Pending is raised after the lock is
        // released because the event may invoke handlers synchronously.
        bool armedDebounce = false;

        lock (sourceLock) {
            PendingJob = jobToSave;

            // While a patch is in flight, no debounce is armed. RearmIfPending picks up the newest
            // PendingJob when that send finishes.
            if (currentPatchTask == null) {
                // No update currently in-flight, this one can start:
                _debounceDispatcher.Debounce(DEBOUNCE_TIME, async () =>
                {
                    // PendingJob is read when the debounce fires, not when it is armed, so only
                    // the latest edit is sent.
                    await SendOperation(PendingJob);
                });
                armedDebounce = true;
            }
        }

        if (armedDebounce) {
            JobUpdatePending?.Invoke(this, new EventArgs());
        }

        return Task.CompletedTask;
    }

    // Attempts to immediately send a pending update, waiting for the send to
    // complete before returning if it already began.
    //
    // Returns whether the server accepted (or no longer needed) the pending changes.
    public async Task<bool> FlushAsync() {
        using (AgentRequestScope.Suppress()) {
            if (ServerJob == null || _debounceDispatcher == null) {
                return true; // No pending save to complete.
            }

            return await SendNowAsync(replacePending: null);
        }
    }

    public async Task<bool> SaveNowAsync(Job updatedJob) {
        var jobToSave = PrepareForSave(updatedJob, nameof(SaveNowAsync));

        return await SendNowAsync(jobToSave);
    }

    // Performs the common validation and normalization performed before a job
    // is handed to the synchronization pipeline: a replacement full job for
    // UpdateJob() or the job being flushed for SaveNowAsync().
    private Job PrepareForSave(Job updatedJob, string caller) {
        if (updatedJob == null) {
            throw new ArgumentNullException(nameof(updatedJob));
        }

        if (ServerJob == null) {
            throw new InvalidOperationException(
                "SetSavedJobState() must be called before calling " + caller + "(). " +
                "The server job state is not known and a patch cannot be generated.");
        }

        if (_debounceDispatcher == null) {
            throw new InvalidOperationException(
                caller + "() cannot be called after the JobUpdateDispatcher is stopped.");
        }

        // Safety check: make sure all framing systems are valid.
        foreach(var elevation in updatedJob.Elevations) {
            // Every FrameId set on an elevation must match a framing system in the same job.
            // Otherwise the job is refused before any diff is built.
            if(elevation.FrameId != null) {
                var framingSystem = updatedJob.FramingSystems.Any(f => f.Id == elevation.FrameId);
                // If no framing system is found with the ID, the job is in an invalid state.
                if (!framingSystem)
                {
                    throw new Exception($"A recent operation put the job into an invalid state. The framing system for elevation { Elevation.GetMarkAndDescription(elevation) } is missing from the job data. The job must be reopened to continue.");
                }
            }
        }

        updatedJob.LastModified = DateTime.Now;

        // The job is being handed off to the save pipeline, so a private copy
        // is kept; later edits to the caller's job do not leak into it.
        return updatedJob.DeepCopy();
    }

    // Sends the current pending update (now if in-flight). Returns true if
    // the update was sent successfully, false otherwise.
    private async Task<bool> SendNowAsync(Job replacePending) {
        // The debounce is stopped so a timer pass cannot race this direct send. RearmIfPending
        // restores it if work remains.
        _debounceDispatcher?.Stop();

        // Wait for the current update to finish (if not already).
        // If the pending update is being saved already, this will cause it to finish before
        // proceeding.
        await semaphore.WaitAsync();
        bool result;
        try {
            Job send;
            lock (sourceLock) {
                // Replace the pending snapshot only once any running update has finished.
                if (replacePending != null) {
                    PendingJob = replacePending;
                }
                send = PendingJob;
            }
            // No pending job means the server already holds the latest state, so this counts as
            // success.
            result = send != null ? await _SendOperation(send) : true;
        }
        finally {
            semaphore.Release();
        }

        // If an operation didn't actually send, it (or a replacement update)
        // is pending but its debounce was stopped by the flush above.
        RearmIfPending();

        return result;
    }

    public async Task Stop() {
        using (AgentRequestScope.Suppress()) {
        // Pending operations are cancelled since the most recent state is used.
        _debounceDispatcher.Stop();
        // Nulling the dispatcher first makes PrepareForSave reject new edits while the final send
        // runs.
        _debounceDispatcher = null;

        // If there is an update in-flight, wait for it too.
        await semaphore.WaitAsync();
        try {
            if (PendingJob != null) {
                // Send latest pending job.
                await _SendOperation(PendingJob);
            } else {
                // Send any job report still owed.
                await SendJobReportCore();
            }
        }
        catch (Exception) {
            throw;
        }
        finally {
            semaphore.Release();
        }

        // The reset runs only if the final send does not throw. A failed send rethrows and leaves
        // ServerJob and Token in place.
        PendingJob = null;
        ServerJob = null;
        Token = 0;
        ResetJobReportState();
        }
    }

    private async Task SendOperation(Job jobToSave) {
        using (AgentRequestScope.Suppress()) {
        await semaphore.WaitAsync();
        try {
            await _SendOperation(jobToSave);
        }
        finally {
            semaphore.Release();
        }

        // If the last operation failed (or something else came in later),
        // we need to try again.
        RearmIfPending();
        }
    }

    // Arms a new debounce for a pending job left unsent by the just-finished
    // operation. A no-op when nothing is pending.
    private void RearmIfPending() {
        bool armedDebounce = false;

        lock (sourceLock) {
            // The finished send is no longer in flight. Clearing this lets UpdateJob arm its own
            // debounce again.
            currentPatchTask = null;

            if (PendingJob != null && _debounceDispatcher != null) {
                _debounceDispatcher.Debounce(DEBOUNCE_TIME, async () =>
                {
                    await SendOperation(PendingJob);
                });
                armedDebounce = true;
            }
        }

        if (armedDebounce) {
            JobUpdatePending?.Invoke(this, new EventArgs());
        }
    }

    // Locking must be applied at caller.
    private async Task<bool> _SendOperation(Job jobToSave) {
        Job toSave;
        Job serverJob;
        lock (sourceLock) {
            // A queued pass whose job was already sent by a flush, or abandoned, has nothing to do.
            if (!ReferenceEquals(jobToSave, PendingJob) || PendingJob == null || ServerJob == null) {
                return true;
            }

            serverJob = ServerJob;

            // Pending gets set to null BEFORE SendUpdateToApi so that during the async call, a new update can be made.
            toSave = PendingJob;
            // If the send fails and no newer edit came in, the job is restored as pending so it is
            // sent again.
            PendingJob = null;

            currentPatchTask = SendUpdateToApi(toSave, serverJob);
        }

        int token;
        try {
            token = await currentPatchTask;
        }
        catch (Exception) {
            lock (sourceLock) {
                currentPatchTask = null;
            }
            throw;
        }

        // -1 means failure. Token and ServerJob stay unchanged, so the next diff still starts from
        // the last accepted state.
        if (token == -1) {
            lock (sourceLock) {
                if (PendingJob == null && ReferenceEquals(ServerJob, serverJob)) {
                    PendingJob = toSave;
                }
            }
            return false;
        }
        lock (sourceLock) {
            // ServerJob is nulled or replaced during the await only by Stop, StopAndAbandon,
            // SetSavedJobState or RebaseSavedJobState; the result is then dropped.
            if (!ReferenceEquals(ServerJob, serverJob)) {
                // Stopped or reset while the save was in flight.
                return true;
            }
            ServerJob = toSave;
            Token = token;
            _jobReportOwed = true;
        }
        await SendJobReportCore();
        return true;
    }

    // Sends the diff between the server job and the pending job. Returns the new
    // token, or -1 if the save failed.
    private async Task<int> SendUpdateToApi(Job pendingJob, Job serverJob) {
        // A diff between two different jobs would corrupt the server copy, so that is treated as a
        // caller error.
        if (pendingJob.Id != serverJob.Id)
        {
            throw new InvalidOperationException("The saved job and the update do not have the same ID. The current job may not have been set to the JobUpdateDispatcher.");
        }

        // JsonDiffPatchDotNet is used to calculate the diff between previousmost and current jobs.
        var patchOptions = new Options { TextDiff = TextDiffMode.Simple };
        var patch = new JsonDiffPatch(patchOptions);

        var serializerSettings = JsonSettings.CreateJsonSettings();
        // Both sides are serialized with the same settings, so the diff shows only real changes
        // and not formatting differences.
        var serverString = JsonConvert.SerializeObject(serverJob, serializerSettings);
        var pendingString = JsonConvert.SerializeObject(pendingJob, serializerSettings);

        var serverJObject = JObject.Parse(serverString);
        var pendingJObject = JObject.Parse(pendingString);

        var diff = patch.Diff(serverJObject, pendingJObject);

        var request = new JobUpdateRequest
        {
            Token = this.Token,
            Patch = diff,
            UseNewPatchLogic = true
        };

        try
        {
            JobUpdateSending?.Invoke(this, new EventArgs());
            // The server checks request.Token against its own state and returns the next token.
            // Any exception becomes -1 after JobUpdateFailed is raised.
            var result = await _apiClient.Jobs.PatchAsync(serverJob.Id, request);
            JobUpdateCompleted?.Invoke(this, new EventArgs());
            return result;
        }
        catch (Exception ex)
        {
            var wrappedEx = new JobUpdateFailedEventArgs(ex.Message, ex);
            JobUpdateFailed?.Invoke(this, wrappedEx);

            return -1;
        }
    }

    // Sets the in-memory server job state, bringing it in-sync with the server.
    public void SetSavedJobState(JobModel job) {
        // This must be done between Stop() and the next UpdateJob(), otherwise a ton of
        // edge cases show up.
        if (ServerJob != null || Token != 0 || PendingJob != null) {
            // Token 0 counts as reset, so a server token of 0 looks the same as no state at all.
            throw new InvalidOperationException("SetSavedJobState() may only be called after the dispatcher has been initialized or after calling Stop() to reset the dispatcher.");
        }

        // Reset the debounce dispatcher.
        _debounceDispatcher = new DebounceDispatcher();

        // Set the current state of the job that was loaded from the server; a private
        // copy so later local mutations cannot leak into the synchronized state.
        ServerJob = job.Job.DeepCopy();
        Token = job.Token;
        ResetJobReportState();
    }

    // Replaces the saved job state, its token and any pending local job while the
    // dispatcher is running.
    public void RebaseSavedJobState(JobModel job, Job pendingJob = null) {
        if (job?.Job == null) {
            throw new ArgumentNullException(nameof(job));
        }

        // Preserve restart semantics if the dispatcher had already been stopped.
        if (_debounceDispatcher == null) {
            _debounceDispatcher = new DebounceDispatcher();
        }

        ServerJob = job.Job.DeepCopy();
        Token = job.Token;
        // This replaces PendingJob outright, under neither the lock nor the semaphore. An edit
        // queued earlier without a replacement is dropped.
        PendingJob = pendingJob?.DeepCopy();
    }

    // Throws away in-memory send state (pending update, synchronized snapshot and token).
    public void StopAndAbandon() {
        _debounceDispatcher?.Stop();
        _debounceDispatcher = null;
        PendingJob = null;
        ServerJob = null;
        Token = 0;
        ResetJobReportState();
    }

    // Serialized against _SendOperation.
    public async Task SendJobReportAsync() {
        if (!IsRunning)
        {
            return;
        }
        await semaphore.WaitAsync();
        try
        {
            await SendJobReportCore();
        }
        finally
        {
            semaphore.Release();
        }
    }

    // Sends the owed job report for the saved job, either whole or as a patch against the
    // last report the server accepted. Caller must hold the semaphore.
    private async Task SendJobReportCore() {
        Job savedJob;
        int token;
        int generation;
        JObject accepted;
        int acceptedToken;
        lock (sourceLock) {
            // A report is only sent for a saved job with no edits waiting. Otherwise it would
            // describe a state the server has not accepted yet.
            if (!_jobReportOwed || ServerJob == null || PendingJob != null) {
                return;
            }
            savedJob = ServerJob;
            token = Token;
            generation = _jobReportGeneration;
            accepted = _acceptedJobReport;
            acceptedToken = _acceptedJobReportToken;
        }

        try {
            var report = CaptureJobReport?.Invoke(savedJob);
            if (report == null) {
                // Nothing to send.
                return;
            }
            // When the flag is off or cannot be read, the owed report and its patch base are
            // discarded. The next report then goes whole.
            if (!await IsJobReportSavingEnabled()) {
                DropOwedJobReport(generation);
                return;
            }

            var content = JobReportContent.ToJson(report);
            var wholeReport = new JobReportPatchRequest { JobToken = token, Report = report };
            JobReportPatchOutcome outcome;
            if (accepted == null) {
                // No accepted report yet: send the whole report.
                outcome = await PatchJobReport(savedJob.Id, wholeReport);
            } else {
                var patchOptions = new Options { TextDiff = TextDiffMode.Simple };
                var diff = new JsonDiffPatch(patchOptions).Diff(accepted, content);
                // A patch is only sent when it is shorter than the whole report. For example, a
                // 900-character diff against an 800-character report means the whole report goes.
                if (diff != null && !IsSmallerThan(diff, content)) {
                    outcome = await PatchJobReport(savedJob.Id, wholeReport);
                } else {
                    // BaseSourceToken tells the server which stored report the patch was diffed
                    // from.
                    var patchRequest = new JobReportPatchRequest {
                        JobToken = token,
                        BaseSourceToken = acceptedToken,
                        Patch = diff,
                    };
                    outcome = await PatchJobReport(savedJob.Id, patchRequest);
                    // The patch could not be applied to the server's stored report, so the
                    // whole report is sent instead.
                    if (outcome == JobReportPatchOutcome.Unappliable) {
                        outcome = await PatchJobReport(savedJob.Id, wholeReport);
                    }
                }
            }
            if (outcome == JobReportPatchOutcome.Disabled) {
                // Report saving is turned off on the server.
                DropOwedJobReport(generation);
                return;
            }
            if (outcome == JobReportPatchOutcome.Stored) {
                // Other outcomes leave the report owed, so a later pass sends it again.
                MarkJobReportAccepted(generation, token, content);
            }
        }
        catch (Exception ex) {
            JobReportFailed?.Invoke(this, new JobUpdateFailedEventArgs(ex.Message, ex));
        }
    }

    // Bounds the feature-flag read on the report path.
    static readonly TimeSpan JobReportFlagTimeout = TimeSpan.FromSeconds(2);

    // A missing client answers false.
    private async Task<bool> IsJobReportSavingEnabled() {
        var client = _apiClient?.AdminFlags;
        if (client == null) {
            return false;
        }
        using var timeout = new CancellationTokenSource(JobReportFlagTimeout);
        // The flag read is capped at two seconds. A timeout throws here and is reported through
        // JobReportFailed.
        return await client.IsJobReportSavingEnabledAsync(timeout.Token).ConfigureAwait(false);
    }

    private async Task<JobReportPatchOutcome> PatchJobReport(string jobId, JobReportPatchRequest request) {
        return (await _apiClient.Jobs.PatchReportAsync(jobId, request)).Outcome;
    }

    static bool IsSmallerThan(JToken patch, JToken content) {
        // Compact output length is the measure (no whitespace either way).
        return patch.ToString(Formatting.None).Length < content.ToString(Formatting.None).Length;
    }

    // Clears the owed report. Generation-checked: an in-flight pass that outlives a reset
    // must not clear state that now belongs to a newer job.
    void DropOwedJobReport(int generation) {
        lock (sourceLock) {
            if (generation != _jobReportGeneration) {
                return;
            }
            _jobReportOwed = false;
            _acceptedJobReport = null;
            _acceptedJobReportToken = 0;
        }
    }

    // Stores the confirmed report as the accepted patch base, and clears owed once
    // nothing newer has been saved.
    void MarkJobReportAccepted(int generation, int token, JObject content) {
        lock (sourceLock) {
            if (generation != _jobReportGeneration) {
                return;
            }
            _acceptedJobReport = content;
            _acceptedJobReportToken = token;
            // If a newer save moved Token during the send, the report stays owed for that newer
            // job. The accepted base is still updated, so the next send can be a patch.
            if (token == Token) {
                _jobReportOwed = false;
            }
        }
    }

    // The next pass has to open with a whole report. Bumping the generation also strands
    // any in-flight pass from an earlier batch.
    void ResetJobReportState() {
        lock (sourceLock) {
            // Any pass that captured an older generation then finds a mismatch and leaves the new
            // state alone.
            _jobReportGeneration++;
            _acceptedJobReport = null;
            _acceptedJobReportToken = 0;
            _jobReportOwed = false;
        }
    }
}

public class JobUpdateFailedEventArgs : EventArgs
{
    // Message from the exception message itself, or an abstracted message defined by the receiver.
    public string ErrorMessage { get; }

    // Always the original exception, if it occurred.
    public Exception OriginalException { get; }

    public JobUpdateFailedEventArgs(string errorMessage, Exception originalException)
    {
        ErrorMessage = errorMessage;
        OriginalException = originalException;
    }
}
