/*
 * Describes one extension as loaded from its extension.json. It carries the extension's identity,
 * the assembly file name used to find its loaded code, the host version it must match, its menu
 * entries and the contracts it declares. The contract catalog reads Enabled and Provides, and the
 * installer compares HostVersion with AppVersion.Current.
 */
namespace FendeVio.Core.Extensions;

/// <summary>
/// Manifest for FendeVio 16 extensions.
/// </summary>
public class ExtensionManifest
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Version { get; set; }
    public string? Description { get; set; }
    public string? Author { get; set; }

    /// <summary>Diagnostic identifier only — never used to resolve a type.</summary>
    public string? QualifiedAssemblyName { get; set; }

    /// <summary>Exact assembly file name.</summary>
    public string? AssemblyFileName { get; set; }

    /// <summary>Host version the extension targets.</summary>
    public string? HostVersion { get; set; }

    /// <summary>
    /// Defaults to true, so a manifest object created without setting this field counts as enabled.
    /// </summary>
    public bool Enabled { get; set; } = true;
    public bool RequiresAdmin { get; set; }

    public List<ExtensionMenuItem> MenuItems { get; set; } = new();
    /// <summary>
    /// Starts empty, but a deserialized null can still replace it, which is why GetDeclared checks
    /// Provides for null.
    /// </summary>
    public List<ProvidedContract> Provides { get; set; } = new();

    // Members the editor uses.
    /// <summary>An entitlement the company must hold for the extension to be shown; none when empty.</summary>
    public string? RequiresEntitlement { get; set; }

    /// <summary>Whether the extension is loaded as soon as the user signs in.</summary>
    public bool LoadOnSignIn { get; set; }
}

/// <summary>One contract implementation an extension provides.</summary>
public class ProvidedContract
{
    /// <summary>The stable contract identifier (for example "FendeVio.DatabaseAdmin.v1").</summary>
    public string? Contract { get; set; }

    /// <summary>Extension-scoped implementation id.</summary>
    public string? Id { get; set; }

    /// <summary>Optional display name for listing surfaces.</summary>
    public string? DisplayName { get; set; }
}
