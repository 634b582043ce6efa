namespace FendeVio.Models.Commands;
/// <summary>
/// Center is zero and therefore the default alignment.
/// </summary>
public enum RelativeLocationAlignment
{
    /// <summary>
    /// Indicates that the source points of the destination object should be aligned with the center
    /// of the points of the object they are being aligned with.
    /// </summary>
    Center,

    /// <summary>
    /// Indicates that the left point of the destination object should be aligned with the left points of
    /// the destination's element.
    /// </summary>
    Left,

    /// <summary>
    /// Indicates that the right point of the destination object should be aligned with the right points of
    /// the destination's element.
    /// </summary>
    Right
}
