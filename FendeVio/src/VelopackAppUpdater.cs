/*
 * Adapts Velopack's UpdateManager to IAppUpdater, wrapping each UpdateInfo in a private IAppUpdate
 * so that later download and apply calls can unwrap the same object.
 */
using Velopack;
using Velopack.Locators;

namespace FendeVio.App;

/// <summary>
/// IAppUpdater implementation backed by Velopack.
/// </summary>
internal sealed class VelopackAppUpdater : IAppUpdater
{
    private readonly UpdateManager _manager;

    public VelopackAppUpdater(string url, string? channel)
    {
        // Without a channel no options are passed, which leaves the channel choice to Velopack's
        // defaults. The null locator does the same for install detection.
        var options = channel is null
            ? null
            : new UpdateOptions { ExplicitChannel = channel };

        _manager = new UpdateManager(
            urlOrPath: url,
            options: options,
            locator: null);
    }

    public bool IsInstalled => _manager.IsInstalled;

    public string? CurrentVersion => _manager.CurrentVersion?.ToString();

    public async Task<IAppUpdate?> CheckForUpdatesAsync()
    {
        var info = await _manager.CheckForUpdatesAsync();

        return info == null
            ? null
            : new VelopackAppUpdate(info);
    }

    public Task DownloadUpdatesAsync(
        IAppUpdate update,
        Action<int>? progress = null)
    {
        // The cast requires an update returned by this class's CheckForUpdatesAsync. Any other
        // IAppUpdate throws InvalidCastException.
        var velopackUpdate = (VelopackAppUpdate)update;

        return _manager.DownloadUpdatesAsync(
            velopackUpdate.Info,
            progress);
    }

    public void ApplyUpdatesAndRestart(IAppUpdate update)
    {
        var velopackUpdate = (VelopackAppUpdate)update;

        _manager.ApplyUpdatesAndRestart(
            velopackUpdate.Info.TargetFullRelease,
            restartArgs: null);
    }

    public void Dispose()
    {
        // UpdateManager does not require manual disposal.
    }

    private sealed class VelopackAppUpdate : IAppUpdate
    {
        public UpdateInfo Info { get; }

        public VelopackAppUpdate(UpdateInfo info)
        {
            Info = info;
        }

        /// <summary>
        /// Taken from the full release that will be downloaded and applied.
        /// </summary>
        public string TargetVersion =>
            Info.TargetFullRelease.Version.ToString();
    }
}
