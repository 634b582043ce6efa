namespace FendeVio.Modules.Reports.Data.FinalGlass;

/// <summary>
/// Selects how the final-glass report renders the per-cut location cell.
/// </summary>
public enum GlassLocationFormat
{
    /// <summary>Default behavior: the cell shows the elevation mark and the location.</summary>
    ElevationMarkAndLocation = 0,

    /// <summary>Cell shows only the elevation mark; user-entered location is omitted.</summary>
    ElevationMarkOnly = 1,
}
