using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FendeVio.Core.Infrastructure.Diagnostics;

/// <summary>The areas the debug trace is written for.</summary>
public enum DebugCategory
{
    Default,
    Info,
    Warning,
    Error,
    Critical,
    Performance,
    UI,
    UiEvents,
    Visual,
    Editor,
    Docking,
    ActiveElevation,
    ElevationExplorer,
    MetaPanel,
    LaborRulesets,
    Configuration,
    Font,
    FromVendor,
    EntityNotFound,
}

/// <summary>
/// Writes diagnostic lines to the trace listeners, tagged with their category. A category can be
/// switched off; a message given as a function is only built when its category is on.
/// </summary>
public static class DebugTracer
{
    private static readonly HashSet<DebugCategory> Disabled = new();

    public static void Enable(DebugCategory category, bool enabled)
    {
        lock (Disabled)
        {
            if (enabled) Disabled.Remove(category);
            else Disabled.Add(category);
        }
    }

    public static bool IsEnabled(DebugCategory category)
    {
        lock (Disabled)
            return !Disabled.Contains(category);
    }

    public static void Write(DebugCategory category, string message)
    {
        if (IsEnabled(category))
            Trace.WriteLine(message, category.ToString());
    }

    public static void Write(DebugCategory category, Func<string> message)
    {
        if (IsEnabled(category))
            Trace.WriteLine(message(), category.ToString());
    }
}
