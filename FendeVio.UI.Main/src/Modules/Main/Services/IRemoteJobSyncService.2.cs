using FendeVio.Api.Models.Notifications;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Story-0.4 per-container holder for the SocketClientHandlers (for the People Pane) state machine. Holds the in-flight SocketClientHandlers notification
/// (the most recent one received), the item a 2-second debounce is waiting on, the last-consumed notification (window-close-while-consumed is a no-op), and the timestamp of the last
/// suppression-flagged notification (mopup echoes are dropped via timestamp comparison).
///
/// Story 45 added an apply pipeline after the debounce fires: Ok refetches plan + scope + rebuilds cache
/// and notifies subscribers via <see cref="ApplyCompleted"/>; Conflict freezes the window with an InfoBar
/// and raises <see cref="DocumentReplaced"/> so the pane can show its own banner; Transient logs and stays silent — the user's next
/// <c>Save</c>/<c>Close</c>/<c>Show</c> surfaces the same signal via the existing ShowMessageBoxError path.
/// </summary>
public interface IRemoteJobSyncService
{
    /// <summary>
    /// Raised on UI thread when SocketClientHandlers pipeline swaps the document and pipeline freezes (acquisition failure or hash divergence).
    /// See <see cref="RemoteJobDocumentReplacedEventArgs"/> for the cause and rebind guidance.
    /// </summary>
    event EventHandler<RemoteJobDocumentReplacedEventArgs>? DocumentReplaced;

    /// <summary>Raised on UI thread when SocketClientHandlers apply path successfully completes and downstream subscribers can refresh.</summary>
    event EventHandler<RemoteJobApplyCompletedEventArgs>? ApplyCompleted;

    /// <summary>
    /// Stage the change and (re)arm the 2s debounce timer.
    /// </summary>
    void Enqueue(JobChangedNotification change);

    /// <summary>
    /// Story 0.13: SocketClientHandlers "Their version" button. Discards the local in-memory mutations, refetches the job + children from Cosmos, refreshes JobAssemblySets, clears the conflict/freeze state, and raises <see cref="ApplyCompleted"/> so downstream subscribers (PartsPickerPane) repopulate. The user's "show details" expander renders the freshly-fetched data.
    /// </summary>
    Task ApplyTakingTheirsAsync(JobChangedNotification change);

    /// <summary>
    /// Story 41b.7: bracket the REST-initiated edit pipeline so its <c>_mongoService.SaveSectionAsync</c> → MongoDB change stream → SocketClientHandlers notification loop closes. Call before invoking the mutation; while active, SocketClientHandlers skips the pane-replace + new-person popup — <c>PartsPickerPane.ViewModel</c>'s pending-mutation sweep is how the local cache converges, and the Person Pane doesn't actually represent another user.
    /// </summary>
    void BeginLocalApply(JobChangedNotification change);

    /// <summary>
    /// Reverses the local-apply marker and lets the suppression-debounce sweep run.
    /// The caller hands in the captured loading guard and activation state, publishing UI changes only after this cleanup.
    /// </summary>
    void EndLocalApply(JobChangedNotification change, string previousActiveElevationId, bool failed);
}
