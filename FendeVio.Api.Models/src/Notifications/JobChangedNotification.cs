using System;
using System.Collections.Generic;

namespace FendeVio.Api.Models.Notifications;

/// <summary>
/// Lightweight notification that a job changed.
/// Carries no patch payload.
/// </summary>
public sealed class JobChangedNotification
{
    /// <summary>
    /// String fields default to empty rather than null; AffectedElevationIds may stay null.
    /// </summary>
    public string JobId { get; set; } = "";
    public string DatasetId { get; set; } = "";
    public string Actor { get; set; } = "";
    public string SessionId { get; set; } = "";
    public string CorrelationId { get; set; } = "";
    public string Command { get; set; } = "";
    public DateTime OccurredAt { get; set; }
    /// <summary>
    /// The job's token after the change (what a save by this session would have answered).
    /// </summary>
    public int Token { get; set; }
    public List<string>? AffectedElevationIds { get; set; } = null;
}
