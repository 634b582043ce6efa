/*
 * Describes one glass lite's outline for reports: identifying marks, a shape group and an ordered
 * list of 2D points. Rectangle builds the simplest such outline.
 */
namespace FendeVio.Reports.Data;

public sealed record GlassLiteOutline(
    string ElevationMark,
    string LocationCode,
    string ProductId,
    int ShapeGroup,
    IReadOnlyList<GlassPoint2D> Points);

public readonly record struct GlassPoint2D(double X, double Y);

public static class GlassLiteOutlines
{
    /// <summary>
    /// Returns the four corners in order: origin, along the width, the far corner, then up the
    /// height. Sizes are not checked, so zero or negative values pass straight through.
    /// </summary>
    public static IReadOnlyList<GlassPoint2D> Rectangle(double width, double height)
        => [
            new GlassPoint2D(0, 0),
            new GlassPoint2D(width, 0),
            new GlassPoint2D(width, height),
            new GlassPoint2D(0, height)
        ];
}
