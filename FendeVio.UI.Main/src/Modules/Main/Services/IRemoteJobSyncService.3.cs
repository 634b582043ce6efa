using System;
using FendeVio.Api.Models.Notifications;

namespace FendeVio.Modules.Main.Services;

public interface IRemoteJobSyncService
{
    /// <summary>
    /// Raised after the live job document has been replaced by a remote change.
    /// </summary>
    event EventHandler<RemoteJobDocumentReplacedEventArgs> DocumentReplaced;

    /// <summary>
    /// Raised once a queued remote change has been processed, whether or not the document was
    /// replaced.
    /// </summary>
    event EventHandler<RemoteJobApplyCompletedEventArgs> ApplyCompleted;

    /// <summary>
    /// Changes are queued and applied in order, not on the calling thread.
    /// </summary>
    void Enqueue(JobChangedNotification change);
}
