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
    Stock, // Splices of stock lengths at the selected verticals.
    Sections, // Splices between sections at the selected verticals.,
    // Members the v16 engine (027) uses.
    Mullion,
    Occurance,
    // Members the screens use.
    AllPanel,
    Glide,
    HorizontalBackMember,
    HorizontalMitered,
}
