using System.Reflection;

namespace FendeVio.Core.Extensions;

/// <summary>
/// Represents information about a discovered extension.
/// </summary>
public class ExtensionInfo
{
    /// <summary>
    /// Gets or sets the extension manifest.
    /// </summary>
    public ExtensionManifest Manifest { get; set; } = new();

    /// <summary>
    /// Gets or sets the path to the extension folder.
    /// </summary>
    public string ExtensionPath { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether the manifest was successfully loaded.
    /// </summary>
    public bool IsManifestLoaded { get; set; }

    /// <summary>
    /// Gets or sets whether the assembly was loaded.
    /// </summary>
    public bool IsAssemblyLoaded { get; set; }

    /// <summary>
    /// Gets or sets whether the extension's host version does not match the current host version.
    /// </summary>
    public bool IsVersionMismatch { get; set; }

    /// <summary>
    /// Gets or sets any error message.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the loaded assembly reference.
    /// </summary>
    public Assembly? LoadedAssembly { get; set; }
}
