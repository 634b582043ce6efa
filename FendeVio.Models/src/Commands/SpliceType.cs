namespace FendeVio.Models.Commands;

/// <summary>
/// The supported types of splices that can be used to join members.
/// </summary>
public enum SpliceType
{
    // NOTE: These are written to the file and should not be changed. If they are changed, you'll want to make sure you account for
    // that in the loading.
    Vertical,  // Adapter.
    /// <summary>
    /// Values are written to files by position; each member keeps its place or loading breaks.
    /// </summary>
    Horizontal, // Glass stops.
    Receptor, // Receptor
    SillHead, // Sillhead joint.
    // Members the screens use.
    AllPanel,
    HorizontalMitered,
}
