/*
 * Socket hub client contract: initialize, lock or unlock a job, clean up, and check connection;
 * LockJob's force defaults to false.
 */
using FendeVio.Api.Models.Socket;

namespace FendeVio.Modules.Main.Services;

public interface ISocketClientService
{
    Task Initialize();
    Task UnlockJob();
    Task CleanUpConnection();
    Task<JobLockResponse> LockJob(string jobId, bool force = false);

    bool IsHubConnected();
}
