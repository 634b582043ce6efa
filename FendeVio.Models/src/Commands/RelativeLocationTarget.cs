namespace FendeVio.Models.Commands;
/// <summary>
/// Panel is zero and therefore the default target.
/// </summary>
public enum RelativeLocationTarget
{
    /// <summary>
    /// Indicates that the destination object should be aligned with the inside of the glass panel.
    /// </summary>
    Panel,

    /// <summary>
    /// Indicates that the destination object should be aligned with the inside of the two verticals
    /// that contain the glass panel.
    /// </summary>
    Vertical
}
