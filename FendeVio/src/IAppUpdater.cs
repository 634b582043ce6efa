/*
 * Declares the updater contract: a check returns an update object carrying its target version, and
 * the download and apply-and-restart methods each take that object back, with download optionally
 * reporting integer progress.
 */
namespace FendeVio.App
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    internal interface IAppUpdate
    {
        string TargetVersion { get; }
    }

    internal interface IAppUpdater : IDisposable
    {
        bool IsInstalled { get; }
        string CurrentVersion { get; }

        Task<IAppUpdate> CheckForUpdatesAsync();

        Task DownloadUpdatesAsync(IAppUpdate update, Action<int>? progress = null);

        void ApplyUpdatesAndRestart(IAppUpdate update);
    }
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
}
