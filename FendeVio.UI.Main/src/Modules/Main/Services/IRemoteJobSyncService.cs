using System.Threading.Tasks;
using FendeVio.Api.Models.Notifications;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Applies remote <see cref="JobChangedNotification"/> events to the currently open job.
/// </summary>
public interface IRemoteJobSyncService
{
    /// <summary>Queue a change for debounced application.</summary>
    void Enqueue(JobChangedNotification change);

    /// <summary>Apply immediately — Take Theirs from a notification row.</summary>
    Task ApplyTakingTheirsAsync(JobChangedNotification change);

    /// <summary>
    /// Fires before the open job's document is replaced.
    /// </summary>
    event System.EventHandler<RemoteJobDocumentReplacedEventArgs> DocumentReplaced;

    /// <summary>Fires when applying a change has finished, failed or hit a conflict.</summary>
    event System.EventHandler<RemoteJobApplyCompletedEventArgs> ApplyCompleted;

    /// <summary>
    /// Raises <see cref="DocumentReplaced"/> for the open job when it matches the change.
    /// </summary>
    void BeginLocalApply(JobChangedNotification change);

    /// <summary>
    /// Raises ApplyCompleted with the current job and the given outcome; pairs with
    /// BeginLocalApply.
    /// </summary>
    void EndLocalApply(JobChangedNotification change, string previousActiveElevationId, bool failed);
}
