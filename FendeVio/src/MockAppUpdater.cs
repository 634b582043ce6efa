using System.Reflection;
using System.Windows;
using FendeVio.UI.Common.Utils;

namespace FendeVio.App;

/// <summary>
/// Debug/testing implementation of IAppUpdater.
/// Simulates update discovery and install behavior without touching Velopack.
/// </summary>
internal sealed class MockAppUpdater : IAppUpdater
{
    private readonly bool _pretendUpdateAvailable;

    public MockAppUpdater(bool pretendUpdateAvailable)
    {
        _pretendUpdateAvailable = pretendUpdateAvailable;
    }

    /// <summary>
    /// Always reports installed so the update paths run without a real install.
    /// </summary>
    public bool IsInstalled => true; // pretend managed install exists

    public string? CurrentVersion =>
        Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3);

    public async Task<IAppUpdate?> CheckForUpdatesAsync()
    {
        await Task.Delay(300); // simulate network

        if (!_pretendUpdateAvailable)
            return null;

        // Any value returned here is treated as newer by callers; no comparison is made.
        return new MockAppUpdate("16.99.99");
    }

    public async Task DownloadUpdatesAsync(IAppUpdate update, Action<int>? progress = null)
    {
        // IGNORE the passed update; simulate download progress only
        foreach (var percent in new[] { 25, 50, 75, 100 })
        {
            await Task.Delay(500);
            progress?.Invoke(percent);
        }
    }

    public void ApplyUpdatesAndRestart(IAppUpdate update)
    {
        // IGNORE the passed update; simulate updater part only
        ForcedShutdown.Begin();
        Application.Current.MainWindow?.Close();
    }

    public void Dispose()
    {
    }

    private sealed class MockAppUpdate : IAppUpdate
    {
        public MockAppUpdate(string targetVersion)
        {
            TargetVersion = targetVersion;
        }

        public string TargetVersion { get; }
    }
}
