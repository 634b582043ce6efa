/*
 * Declares two contracts: one exposes a job's pending and server copies, accepts job updates and
 * raises an event at each update stage; the other hands out an HttpClient.
 */
using System;
using System.Threading.Tasks;
using FendeVio.Models;
using FendeVio.Data.Contracts;


namespace FendeVio.Data.Services;


public interface IJobPatchClient
{
    event EventHandler JobUpdateCompleted;
    event EventHandler JobUpdatePending;
    event EventHandler JobUpdateSending;
    event EventHandler<JobUpdateFailedEventArgs> JobUpdateFailed;

    Job PendingJob { get; }
    Job ServerJob { get; }

    int Token { get; }

    void SetSavedJobState(JobModel job);

    Task UpdateJob(Job updatedJob);
    /// <summary>
    /// Stop returns a Task the caller can await, while StopAndAbandon is synchronous and returns
    /// nothing.
    /// </summary>
    Task Stop();
    void StopAndAbandon();
}

public interface IAuthenticatedApiHttpClientFactory
{
    System.Net.Http.HttpClient CreateClient();
}
