using System.Runtime.CompilerServices;
using FendeVio.Models;

namespace FendeVio.Core.Processing
{
    /// <summary>
    /// The report of a job's last completed processing pass, kept with the job's cache: the job
    /// patch client sends it with the job when the job is saved.
    /// </summary>
    public static class CompletedJobReports
    {
        private sealed class Holder
        {
            public string? JobId;
            public JobReport? Report;
        }

        private static readonly ConditionalWeakTable<JobDataCache, Holder> Reports = new();

        /// <summary>Keeps the report of a completed pass (replacing the one before).</summary>
        public static void RememberCompletedJobReport(this JobDataCache cache, string jobId, JobReport report)
        {
            var holder = Reports.GetOrCreateValue(cache);
            holder.JobId = jobId;
            holder.Report = report;
        }

        /// <summary>The report of the job's last completed pass; null when no pass of that job completed.</summary>
        public static JobReport? CompletedJobReportFor(this JobDataCache cache, string jobId)
        {
            return Reports.TryGetValue(cache, out var holder) && holder.JobId == jobId ? holder.Report : null;
        }
    }
}
