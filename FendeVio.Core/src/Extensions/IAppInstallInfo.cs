namespace FendeVio.Core.Extensions;

/// <summary>How the application was installed, exposed read-only to extensions.</summary>
public interface IAppInstallInfo
{
    /// <summary>True when the application was installed through its managed install flow.</summary>
    bool IsManagedInstall { get; }
}
