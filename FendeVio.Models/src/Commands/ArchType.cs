namespace FendeVio.Models.Commands;

/// <summary>
/// Specifies the different types of arches available to be used in the CAD system.
/// </summary>
public enum ArchType
{
    /// <summary>
    /// A center arch has a single radius with the origin of the circle on top of the origin of the wall.
    /// </summary>
    Center, // One radius

    /// <summary>
    /// A left corner round has a single radius that is used to define a section of a rectangle from the left end of the top to the left end of the bottom.
    /// </summary>
    LeftCornerRadius, // Left radius

    /// <summary>
    /// A right corner round has a single radius that is used to define a section of a rectangle that begins at the right end of the top and ends at the right end of the bottom.
    /// </summary>
    RightCornerRadius, // Right radius

    /// <summary>
    /// A double corner round has two radii, that are used to define an arch that is the shape of a rectangle with corners rounded from the top left, to the top right, to the bottom left, to the bottom right.
    /// </summary>
    DoubleCornerRadius, // Left and right radius

    // Members the screens use.
    Straight,
    TrackHeadRunsContinuous,
    StudHeadRunsContinuous,
}
