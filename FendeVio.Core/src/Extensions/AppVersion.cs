/*
 * Resolves the running host's version once, on first read of Current, and caches it for every
 * later caller. Resolve prefers the entry assembly's informational version cut at the first '+'.
 * It falls back to the three-part assembly version (major.minor.build), and to "0.0.0" when there
 * is no entry assembly or no version at all.
 */
using System.Reflection;

namespace FendeVio.Core.Extensions;

/// <summary>
/// The running application's version identity, resolved once from the entry assembly's
/// informational version. Prerelease labels remain as they are. The first '+' separates build
/// metadata and is removed because it is not a stable version component.
/// </summary>
public static class AppVersion
{
    private static readonly Lazy<string> _current = new(Resolve);

    /// <summary>The running host's version (<c>X.Y.Z</c>; prerelease labels kept as authored).</summary>
    public static string Current => _current.Value;

    private static string Resolve()
    {
        var informational = Assembly.GetEntryAssembly()
            ?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;
        if (string.IsNullOrWhiteSpace(informational))
        {
            return Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "0.0.0";
        }

        // Build metadata (+…) after an optional prerelease (-…) is dropped.
        var plus = informational.IndexOf('+');
        // Example: "16.2.0-beta+abc123" yields "16.2.0-beta"; a string with no '+' is returned
        // whole.
        return plus >= 0 ? informational[..plus] : informational;
    }
}
