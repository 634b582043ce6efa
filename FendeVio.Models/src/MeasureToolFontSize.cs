namespace FendeVio.Models;

/// <summary>
/// The sizes of the elbow joint font that can be selected for use in the result view of the OBA.
/// </summary>
public enum MeasureToolFontSize
{
    /// <summary>
    /// The standard size that we use for most of our applications.
    /// </summary>
    Standard = 0,

    /// <summary>
    /// A slightly larger font size.
    /// </summary>
    Large = 1,

    /// <summary>
    /// A larger font size
    /// </summary>
    Larger = 2,
}
