namespace FendeVio.Core.Extensions;

/// <summary>
/// One extension's entry in the update feed index: where to fetch its package and how to verify it.
/// </summary>
public class ExtensionFeedEntry
{
    /// <summary>Extension id (from its manifest).</summary>
    public string? Id { get; set; }

    /// <summary>Display name shown in the offer dialog.</summary>
    public string? Name { get; set; }

    /// <summary>Install folder inside the extensions directory.</summary>
    public string? Folder { get; set; }

    /// <summary>Package file name, served from the feed's extensions/ folder.</summary>
    public string? Package { get; set; }

    /// <summary>SHA-256 of the package, verified before install.</summary>
    public string? Sha256 { get; set; }

    /// <summary>Mirrors the extension manifest.</summary>
    public bool RequiresAdmin { get; set; }

    /// <summary>Optional extension id this extension depends on; it is only offered when that extension is being installed or already installed.</summary>
    public string? RequiresExtensionId { get; set; }

    // Members the editor uses.
    /// <summary>An entitlement the company must hold for the extension to be offered; none when empty.</summary>
    public string? RequiresEntitlement { get; set; }
}

/// <summary>The update feed's extension index: host version plus one entry per extension.</summary>
public class ExtensionFeedIndex
{
    /// <summary>The host version the packages were built against. Packages are only offered when it matches the running host version.</summary>
    public string? HostVersion { get; set; }

    /// <summary>Extensions published in the feed, each pinned to <see cref="HostVersion"/>.</summary>
    public List<ExtensionFeedEntry> Extensions { get; set; } = new();
}
