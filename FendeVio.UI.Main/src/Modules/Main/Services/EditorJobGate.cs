using FendeVio.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Result of an editor "open this job now" request, with the resolved
/// <see cref="JobId"/> and display metadata the caller surfaces in its confirmation
/// message.
/// </summary>
public sealed class EditorJobOpenOutcome
{
    public bool Succeeded { get; init; }
    public bool WasAlreadyOpen { get; init; }
    /// <summary>
    /// Left null on failure outcomes; only Opened sets JobId, Name and ElevationCount.
    /// </summary>
    public string JobId { get; init; }
    public string Name { get; init; }
    public int ElevationCount { get; init; }

    /// <summary>
    /// Populated only when <see cref="Succeeded"/> is false.
    /// </summary>
    public string? FailureType { get; init; }
    public string? FailureMessage { get; init; }

    public static EditorJobOpenOutcome Opened(Job job, bool wasAlreadyOpen) => new()
    {
        Succeeded = true,
        WasAlreadyOpen = wasAlreadyOpen,
        JobId = job.Id,
        Name = job.Name,
        ElevationCount = job.Elevations.Count,
    };

    public static EditorJobOpenOutcome Failed(string failureType, string failureMessage) => new()
    {
        FailureType = failureType,
        FailureMessage = failureMessage,
    };
}

/// <summary>
/// In-process bridge that lets callers ask the attached editor to open a job. The
/// editor attaches a callback; callers await it through <see cref="OpenAsync"/>.
/// </summary>
public sealed class EditorJobGate : IEditorJobGate
{
    /// <summary>
    /// Only one editor callback is held at a time; a second Attach replaces the first.
    /// </summary>
    private Func<string, bool, CancellationToken, Task<EditorJobOpenOutcome>>? _open;

    public bool IsReady => _open is not null;

    public void Attach(Func<string, bool, CancellationToken, Task<EditorJobOpenOutcome>> open)
    {
        _open = open ?? throw new ArgumentNullException(nameof(open));
    }

    /// <summary>
    /// Equals on delegates compares target and method, so a fresh lambda with the same body does
    /// not count as the attached one.
    /// </summary>
    public void Detach(Func<string, bool, CancellationToken, Task<EditorJobOpenOutcome>> open)
    {
        // Only clear if the caller's delegate is the one currently attached, so an
        // out-of-order Detach can't clobber a fresher Attach.
        if (Equals(_open, open))
        {
            _open = null;
        }
    }

    /// <summary>
    /// Throws when no editor is attached, so callers are expected to check IsReady first.
    /// </summary>
    public Task<EditorJobOpenOutcome> OpenAsync(string jobId, bool takeControl, CancellationToken cancellationToken)
    {
        var open = _open ?? throw new InvalidOperationException("No editor is attached.");
        // The callback's task is returned as is, so its faults and cancellation reach the caller
        // unchanged.
        return open(jobId, takeControl, cancellationToken);
    }
}
