using System;
using FendeVio.Api.Models.Notifications;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Result of applying a remote job change. Job may be null, for example when FetchFailed is
    /// set. PreviousActiveElevationId lets the caller restore the selected elevation.
    /// </summary>
    public sealed class RemoteJobApplyCompletedEventArgs : System.EventArgs
    {
        public required JobChangedNotification Notification { get; init; }
        public bool FetchFailed { get; init; }
        /// <summary>The remote change touches elevations with unsaved local edits; nothing was applied.</summary>
        public bool Conflict { get; init; }
        public Job? Job { get; init; }
        public string? PreviousActiveElevationId { get; init; }
    }
}
