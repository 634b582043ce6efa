using System;

namespace FendeVio.Models;

/// <summary>
/// Lightweight projection of an <see cref="UpdatePost"/> for list views
/// (left pane of the Updates window) — omits the HTML body.
/// </summary>
public class UpdatePostSummary
{
    public string? Id { get; set; }
    public string? Title { get; set; }
    public string? Subtitle { get; set; }
    /// <summary>The chosen date marked as the post's date.</summary>
    public DateTime PostDate { get; set; }
    public string? AppVersion { get; set; }
    public string? VersionRange { get; set; }
    /// <summary>True if the post carries a poll (affects prompt/nag behavior).</summary>
    public bool HasPoll { get; set; }
    /// <summary>True once the author has published (made it visable to clients) — optional affordance for inline admin editing.</summary>
    public bool IsPublished { get; set; }

    /// <summary>
    /// Parameterless constructor kept for deserialization and object initializers.
    /// </summary>
    public UpdatePostSummary()
    {
    }

    public UpdatePostSummary(UpdatePost post)
    {
        // A null post leaves every field at its default rather than throwing, so callers get an
        // empty summary.
        if (post == null) return;
        Id = post.Id;
        Title = post.Title;
        Subtitle = post.Subtitle;
        PostDate = post.PostDate;
        AppVersion = post.AppVersion;
        VersionRange = post.VersionRange;
        // Only the presence of a poll is copied; the poll itself stays on the full post.
        HasPoll = post.Poll != null;
        IsPublished = post.IsPublished;
    }

    /// <summary>Display text for the version, preferring a range when present.</summary>
    public string VersionLabel => !string.IsNullOrWhiteSpace(VersionRange) ? VersionRange : AppVersion;
}
