/*
 * Declares real-time hub operations: initializing, locking a job by id with an optional force,
 * unlocking, checking the connection and cleaning up.
 */
using System.Threading.Tasks;
using FendeVio.Api.Models.Socket;

namespace FendeVio.Modules.Main.Services;

/// <summary>Optional real-time hub wiring.</summary>
public interface ISocketClientService
{
    Task Initialize();

    Task UnlockJob();

    Task CleanUpConnection();

    Task<JobLockResponse> LockJob(string jobId, bool force = false);

    bool IsHubConnected();
}
