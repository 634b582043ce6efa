using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Data.Services;

namespace FendeVio.Core.Infrastructure
{
    /// <summary>
    /// Describes an available app update. Produced by <see cref="IAppUpdateCheckService"/>'s background
    /// poll (which surfaces the automatic-update popup) and by its on-demand check (which surfaces a
    /// footer pill / dialog); the UI layer treats the two identically.
    /// </summary>
    public sealed class AppUpdateInfo
    {
        /// <summary>
        /// The version of the running client.
        /// </summary>
        public string CurrentVersion { get; init; } = "";

        /// <summary>
        /// The posted version the running client is measured against - used by the
        /// automatic-update popup and the on-demand update-available pill.
        /// </summary>
        public string LatestVersion { get; init; } = "";

        /// <summary>
        /// The ordered release-notes entries (one bullet per line).
        /// </summary>
        public IReadOnlyList<string> ReleaseNotes { get; init; } = System.Array.Empty<string>();

        /// <summary>
        /// True when the update must be installed before use; false for an update that can wait
        /// for the next startup.
        /// </summary>
        public bool RestartRequired { get; init; } = true;
    }

    /// <summary>
    /// Manages the silent version check that drives the automatic app-update popup, plus the on-demand
    /// check behind the Settings ribbon's update pill and the About dialog button.
    /// </summary>
    public interface IAppUpdateCheckService
    {
        /// <summary>
        /// Starts the silent initial check and arms the recurring poll.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the recurring poll started by <see cref="Start"/>.
        /// </summary>
        void Stop();

        /// <summary>
        /// On-demand check behind the Settings ribbon's update pill and the About dialog button:
        /// fetches the posted version and compares it with the current version. Never restarts.
        /// </summary>
        Task CheckNowAsync();

        /// <summary>
        /// Immediate full check from the footer pill when the user clicks the Install Updates and
        /// Restart button: re-runs the update check and, when an update is available, offers to
        /// install it and restart FendeVio.
        /// </summary>
        Task ApplyUpdateAndRestartAsync();
    }
}
