using System.Collections.Generic;

namespace FendeVio.Core.Processing.ActionAlerts;

/// <summary>
/// Service for raising, dismissing and resolving <see cref="ActionAlert"/> notifications.
/// </summary>
public interface IActionAlertService
{
    /// <summary>Every raised alert, active and dismissed.</summary>
    IReadOnlyList<ActionAlert> Alerts { get; }

    /// <summary>The alerts that are not dismissed.</summary>
    IReadOnlyList<ActionAlert> ActiveAlerts { get; }

    /// <summary>Raises <paramref name="alert"/>.</summary>
    ActionAlert Raise(ActionAlert alert);

    /// <summary>Dismisses the alert with <paramref name="id"/>; returns false when there is no such alert.</summary>
    bool Dismiss(string id);

    /// <summary>Removes the alert matching the key. Returns true when one was removed.</summary>
    bool Resolve(string code, string? elevationId = null, string? entranceId = null);

    /// <summary>Removes every alert with the given <paramref name="code"/>. Returns the count removed.</summary>
    int ResolveAllWithCode(string code);

    /// <summary>Drops every alert.</summary>
    void ClearAll();

    /// <summary>Finds the alert matching the key, or null.</summary>
    ActionAlert? Find(string code, string? elevationId = null, string? entranceId = null);
}
