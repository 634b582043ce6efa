namespace FendeVio.Core.Extensions;

/// <summary>Why an extension is installable: not yet installed, or installed but out of date.</summary>
public enum ExtensionInstallReason
{
    /// <summary>
    /// NotInstalled is the first value and so the default of the enum.
    /// </summary>
    NotInstalled,
    Stale
}
