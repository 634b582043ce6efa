/*
 * Answers whether the app is an updater-managed install, asking a new updater on first read and
 * caching that answer for later reads.
 */
using FendeVio.Core.Extensions;

namespace FendeVio.App;

/// <inheritdoc cref="IAppInstallInfo"/>
internal sealed class AppInstallInfo : IAppInstallInfo
{
    public bool IsManagedInstall => _isManagedInstall.Value;

    private readonly Lazy<bool> _isManagedInstall = new(Resolve);

    private static bool Resolve()
    {
        using var mgr = AppUpdaterFactory.Create();
        return mgr.IsInstalled;
    }
}
