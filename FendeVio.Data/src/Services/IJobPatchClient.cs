/*
 * Declares a client that sends job changes. It exposes pending and server copies of a job, a token
 * and a running flag. It accepts saved or rebased state, updates, flushes and immediate saves, and
 * raises events for pending, sending, completed and failed updates and for failed reports.
 */
using System;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Services
{
    public interface IJobPatchClient
    {
        Job PendingJob { get; }
        Job ServerJob { get; }
        int Token { get; }
        bool IsRunning { get; }

        event EventHandler JobUpdateCompleted;
        event EventHandler JobUpdatePending;
        event EventHandler JobUpdateSending;
        event EventHandler<JobUpdateFailedEventArgs> JobUpdateFailed;
        event EventHandler<JobUpdateFailedEventArgs> JobReportFailed;

        void SetSavedJobState(JobModel job);
        void RebaseSavedJobState(JobModel job, Job? pendingJob = null);
        Task UpdateJob(Job updatedJob);
        Task<bool> FlushAsync();
        Task<bool> SaveNowAsync(Job updatedJob);
        Task Stop();
        void StopAndAbandon();
        /// <summary>
        /// The callback may be null, and so may the report it returns.
        /// </summary>
        Func<Job, JobReport?>? CaptureJobReport { get; set; }
        Task SendJobReportAsync();
    } // IJobPatchClient
} // namespace FendeVio.Data.Services
