using JsonDiffPatchDotNet;
using JsonDiffPatchDotNet.Formatters.JsonPatch;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FendeVio.Data.Contracts.Conversion;
using FendeVio.Models;
using FendeVio.Models.Json;

namespace FendeVio.Data.Services
{
    /// <summary>
    /// Sends debounced JSON patches. Each patch diffs the last acknowledged server state against
    /// the newest pending job. At most one send runs at a time, guarded by the semaphore.
    /// </summary>
    public class JobUpdateDispatcher : IJobPatchClient
    {
        private const int DEBOUNCE_TIME = 3000; // ms

        private readonly IApiClient _apiClient;

        private DebounceDispatcher _debounceDispatcher;

        private Task<int> currentPatchTask;
        /// <summary>
        /// Guards PendingJob, ServerJob and currentPatchTask between UI calls and debounced sends.
        /// </summary>
        private object sourceLock = new object();
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        // Emits when a successful patch is sent to the server
        public event EventHandler JobUpdateCompleted;

        // Emits when there is a change waiting to be sent to the server
        public event EventHandler JobUpdatePending;

        // Emits any time an update is sent to the server (a successful server response is not guaranteed)
        public event EventHandler JobUpdateSending;

        // Emits when the patching process encounters an error
        public event EventHandler<JobUpdateFailedEventArgs> JobUpdateFailed;

        // The update that will be sent to the server after the debounce cooldown period.
        // This value can be updated and sent before the update is sent to the server.
        // The debouncer will be reset each time this value changes.
        public Job PendingJob { get; private set; }

        // A complete deep-copy of the job on the server. This must be set before
        // calling UpdateJob().
        // This value is read when the update has cooled down and is ready to be sent
        // to the server -- use it as a base for the patch.
        // This value is set to the job state that was sent upon a successful job 
        // update submission.
        public Job ServerJob { get; private set; }

        // This value is set to the token value the _server returns_ upon a 
        // successful job update submission.
        public int Token { get; private set; }

        public JobUpdateDispatcher(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public Task UpdateJob(Job updatedJob)
        {
            if (updatedJob == null)
            {
                throw new ArgumentNullException(nameof(updatedJob));
            }

            if (ServerJob == null)
            {
                throw new InvalidOperationException("SetSavedJobState() must be called before calling UpdateJob(). The server job state is not known and a patch cannot be generated.");
            }

            if (_debounceDispatcher == null)
            {
                throw new InvalidOperationException("UpdateJob() cannot be called after the JobUpdateDispatcher is stopped.");
            }
            
            // Sanity check
            foreach(var elevation in updatedJob.Elevations)
            {
                if (elevation.FrameId != null && !updatedJob.FramingSystems.Any(f => f.Id == elevation.FrameId))
                {
                    throw new Exception($"A recent operation put the job into an invalid state. The framing system for elevation {Elevation.GetMarkAndDescription(elevation)} is missing from the job data. The job must be reopened to continue.");
                }
            }

            updatedJob.LastModified = DateTime.Now;

            // The pending state is a snapshot; later edits to the caller's object do not leak into
            // it.
            var updatedJobCopy = updatedJob.DeepCopy();

            bool shouldFireEvent = false;

            lock (sourceLock)
            {
                PendingJob = updatedJobCopy;

                // While a patch is in flight no new debounce starts. When that patch finishes,
                // SendOperation schedules the newest PendingJob.
                if (currentPatchTask == null)
                {
                    // PendingJob is read when the timer fires, so every change replaces the job to
                    // be sent: a burst of edits within 3000 ms sends only the last.
                    _debounceDispatcher.Debounce(DEBOUNCE_TIME, async () => await SendOperation(PendingJob));
                    shouldFireEvent = true;
                }
            }

            if (shouldFireEvent)
            {
                JobUpdatePending?.Invoke(this, new EventArgs());
            }

            return Task.CompletedTask;
        }

        public async Task Stop()
        {
            // Stopping the debouncer first means no new timed send can start while the final flush
            // runs.
            _debounceDispatcher.Stop();
            _debounceDispatcher = null;

            await semaphore.WaitAsync(); // Wait for exclusive access

            try
            {
                if (PendingJob != null)
                {
                    // Flushes the last unsent change so it is not lost on close.
                    await _SendOperation(PendingJob);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                semaphore.Release();
            }

            PendingJob = null;
            ServerJob = null;

            Token = 0;
        }
        
        private async Task SendOperation(Job jobToSave)
        {
            await semaphore.WaitAsync(); // Wait for exclusive access

            try
            {
                await _SendOperation(jobToSave); // Execute async task within the lock
            }
            catch (Exception)
            {
                lock (sourceLock)
                {
                    currentPatchTask = null;
                }
                throw;
            }
            finally
            {
                semaphore.Release(); // Release the lock
            }

            bool shouldFireEvent = false;

            lock (sourceLock)
            {
                // A new debounce is allowed again. Edits made during the send are scheduled here.
                currentPatchTask = null;

                if (PendingJob != null && _debounceDispatcher != null)
                {
                    _debounceDispatcher.Debounce(DEBOUNCE_TIME, async () => await SendOperation(PendingJob));
                    shouldFireEvent = true;
                }
            }
            
            if (shouldFireEvent)
            {
                JobUpdatePending?.Invoke(this, new EventArgs());
            }
        }

        private async Task _SendOperation(Job jobToSave)
        {
            int newToken;
            Job pendingJob;
            Job serverJob;
            lock (sourceLock)
            {
                // If a job was canceled/abandoned after this operation was queued but before it was sent, discard it.
                if (jobToSave != PendingJob || PendingJob == null || ServerJob == null)
                {
                    return;
                }

                serverJob = ServerJob;
                pendingJob = PendingJob;
                // Clearing before the send lets edits arriving mid-flight set a fresh PendingJob.
                // A failed send with no newer edit restores it.
                PendingJob = null;

                currentPatchTask = SendUpdateToApi(pendingJob, serverJob);
            }

            newToken = await currentPatchTask;

            // A failed patch leaves Token and ServerJob unchanged, so the next patch diffs against
            // the last acknowledged state.
            if (newToken == -1)
            {
                // Patch failed
                lock (sourceLock)
                {
                    if (PendingJob == null && ReferenceEquals(ServerJob, serverJob))
                    {
                        PendingJob = pendingJob;
                    }
                }
                return;
            }

            lock (sourceLock)
            {
                if (!ReferenceEquals(ServerJob, serverJob))
                {
                    // A Stop (or a Stop and a new SetSavedJobState) may have been called before the response is received or the patch may have failed.
                    // Either way, do not set the saved job state to a job state that we raced the server on.
                    // 
                    // Re-opening the job should resolve all race conditions.
                    return;
                }

                // The sent job becomes the new diff base, matching what the server now holds.
                ServerJob = pendingJob;
                Token = newToken;
            }
        }

        // Returns the new token, or -1 if there was an error
        private async Task<int> SendUpdateToApi(Job pendingJob, Job serverJob)
        {
            // -- SANITY CHECKS --
            if (pendingJob.Id != serverJob.Id)
            {
                throw new InvalidOperationException("The saved job and the update do not have the same ID. The current job may not have been set to the JobUpdateDispatcher.");
            }
            // -- END SANITY CHECKS --

            JsonDiffPatch jdp = new JsonDiffPatch(new Options() { TextDiff = JsonDiffPatchDotNet.TextDiffMode.Simple });

            var serializerSettings = JsonSettings.CreateJsonSettings();

            string serverJsonString = JsonConvert.SerializeObject(serverJob, serializerSettings);
            string pendingJsonString = JsonConvert.SerializeObject(pendingJob, serializerSettings);

            var serverJobJson = JObject.Parse(serverJsonString);
            var pendingJobJson = JObject.Parse(pendingJsonString);

            JToken patchJToken = jdp.Diff(serverJobJson, pendingJobJson);

            // Compare original job doc and updated job doc, then generate JSON Patch
            JobUpdateRequest jobUpdRq = new JobUpdateRequest()
            {
                Token = this.Token,
                Patch = patchJToken,

                // Use the new server-side logic so we don't get bitten by by FramingSystem self-references.
                UseNewPatchLogic = true
            };

            try
            {
                JobUpdateSending?.Invoke(this, new EventArgs());
                int newToken = await _apiClient.Jobs.PatchAsync(serverJob.Id, jobUpdRq);
                JobUpdateCompleted?.Invoke(this, new EventArgs());
                return newToken;
            }
            catch (Exception ex)
            {
                JobUpdateFailedEventArgs args = new JobUpdateFailedEventArgs(ex.Message, ex);
                JobUpdateFailed?.Invoke(this, args); // Notify about the failure
                return -1;
            }
        }

        public void SetSavedJobState(JobModel job)
        {
            // Only allowed on a fresh or reset dispatcher, so a patch is never built against a
            // mixed base and token.
            if (ServerJob != null || Token != 0 || PendingJob != null)
            {
                throw new InvalidOperationException("SetSavedJobState() may only be called after the dispatcher has been initialized or after calling Stop() to reset the dispatcher.");
            }

            // The dispatcher becomes usable for UpdateJob only from here on.
            _debounceDispatcher = new DebounceDispatcher();

            ServerJob = job.Job.DeepCopy();
            Token = job.Token;
        }

        /// <summary>
        /// Unlike Stop, pending changes are discarded without being sent.
        /// </summary>
        public void StopAndAbandon() {
            if (_debounceDispatcher != null)
            {
                _debounceDispatcher.Stop();
            }

            _debounceDispatcher = null;

            PendingJob = null;
            ServerJob = null;

            Token = 0;
        }
    }

    public class JobUpdateFailedEventArgs : EventArgs
    {
        public string ErrorMessage { get; }
        public Exception OriginalException { get; }

        public JobUpdateFailedEventArgs(string errorMessage, Exception originalException)
        {
            ErrorMessage = errorMessage;
            OriginalException = originalException;
        }
    }
}
