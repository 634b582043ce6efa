namespace FendeVio.Models.Commands;

/// <summary>
/// Specify the desired behavior of the <see cref="RakeCommand"/>.
/// </summary>
public enum RakeType
{
    /// <summary>
    /// The drawing area will be deleted from the top level of the wall.
    /// </summary>
    Top,
    /// <summary>
    /// The drawing area will be removed from the bottom level of the wall.
    /// </summary>
    Bottom
}
