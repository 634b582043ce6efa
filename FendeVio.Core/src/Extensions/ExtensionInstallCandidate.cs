namespace FendeVio.Core.Extensions;

/// <summary>
/// A feed extension that would be staged, and why.
/// </summary>
public class ExtensionInstallCandidate
{
    /// <summary>The feed entry describing what would be staged.</summary>
    public ExtensionFeedEntry Entry { get; set; } = new();

    /// <summary>Why this candidate would be staged.</summary>
    public ExtensionInstallReason Reason { get; set; }

    /// <summary>Name to show the user: the feed's name, falling back to the extension's folder.</summary>
    public string DisplayName => Entry.Name ?? Entry.Folder ?? Entry.Id ?? "Extension";
}
