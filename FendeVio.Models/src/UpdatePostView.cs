namespace FendeVio.Models;

/// <summary>
/// Detail payload for a single Update — the post plus its (optionally revealed)
/// poll results. PollResults is null when no poll, or when results are hidden from
/// the caller (non-admin voter who hasn't voted yet).
/// </summary>
public class UpdatePostView
{
    /// <summary>
    /// Null-forgiving default: callers must always assign Post before use.
    /// </summary>
    public UpdatePost Post { get; set; } = null!;
    /// <summary>
    /// Null both when the post has no poll and when results are withheld from the caller.
    /// </summary>
    public PollResults? PollResults { get; set; }
}
