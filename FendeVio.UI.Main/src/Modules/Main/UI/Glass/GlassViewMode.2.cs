namespace FendeVio.Modules.Main.UI.Glass;

/// <summary>
/// Selects how the glass lists are organized.
/// PerCut expands every quantity into single-cut rows; Grouped collapses identical cut sets
/// into one row per unique set.
/// </summary>
public enum GlassViewMode
{
    /// <summary>
    /// PerCut gives one row per cut, so a quantity of 3 becomes three rows.
    /// </summary>
    PerCut,
    Grouped,
}
