/*
 * Turns a glass cut's outline into a list of 2D points, shifted so the outline's bounding box
 * starts at the origin, and can write those points as a closed SVG path. Create wraps the points
 * from GetPoints in an outline record. GetPoints first tries TryGetNormalizedContourPoints and
 * falls back to a width-by-height rectangle. AppendSvgPath takes the resulting point list and
 * offsets each point by the padding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FendeVio.Models;
using FendeVio.Reports.Data;

namespace FendeVio.Modules.Main.Reports;

/// <summary>
/// Translates each project's per-location <see cref="GlassCut"/> into the report-local
/// <see cref="GlassLiteOutline"/> DTO consumed by the Glass Sheet Report. Outlines are translated to an
/// origin-anchored bounding box so SVG generation does not need to know about Eyeshot.
/// </summary>
internal static class GlassLiteOutlineMapper
{
    public static GlassLiteOutline Create(
        string elevationMark,
        string locationCode,
        string productId,
        int shapeGroup,
        GlassCut glassCut,
        double width,
        double height)
    {
        return new GlassLiteOutline(elevationMark, locationCode, productId, shapeGroup, GetPoints(glassCut, width, height));
    }

    /// <summary>
    /// The rectangle fallback covers two cases: a contour that is not a single linear path, and one
    /// that gives no vertices.
    /// </summary>
    public static IReadOnlyList<GlassPoint2D> GetPoints(GlassCut glassCut, double width, double height)
    {
        if (TryGetNormalizedContourPoints(glassCut, out var contourPoints))
        {
            return contourPoints;
        }

        return GlassLiteOutlines.Rectangle(width, height);
    }

    public static bool TryGetNormalizedContourPoints(GlassCut glassCut, out IReadOnlyList<GlassPoint2D> points)
    {
        points = Array.Empty<GlassPoint2D>();

        // A null Contour makes the comparison null != 1, which is true, so a cut without a contour
        // returns false in the same way as one with several curves or a non-polyline curve.
        if (glassCut.Contour?.CurveList.Count != 1 ||
            glassCut.Contour.CurveList[0] is not devDept.Eyeshot.Entities.LinearPath originalPath)
        {
            return false;
        }

        // The bounding box is refreshed before BoxMin is read, so the offset matches the current
        // vertices. The path is cloned so that the translation does not move the geometry stored
        // on the cut.
        originalPath.UpdateBoundingBox(new devDept.Eyeshot.TraversalParams(null));
        var translated = (devDept.Eyeshot.Entities.LinearPath)originalPath.Clone();

        // For example, BoxMin (12.5, -3) gives a translation of (-12.5, 3), which puts the
        // lower-left corner at (0, 0). The clone is used untouched when it already sits at the
        // origin.
        if (originalPath.BoxMin.X != 0 || originalPath.BoxMin.Y != 0)
        {
            translated.Translate(-originalPath.BoxMin.X, -originalPath.BoxMin.Y, 0);
        }

        points = ToOpenRing(translated.Vertices);
        return points.Count > 0;
    }

    /// <summary>
    /// The text is written with the invariant culture, so decimals always use a period. For points
    /// (0,0) and (10,0) with padding 5 and 5, the result is "M 5 5 L 15 5 Z". An empty list appends
    /// nothing.
    /// </summary>
    public static void AppendSvgPath(StringBuilder svgPath, IReadOnlyList<GlassPoint2D> points, double padX, double padY)
    {
        if (points.Count == 0)
        {
            return;
        }

        svgPath.Append(FormattableString.Invariant($"M {points[0].X + padX} {points[0].Y + padY} "));
        for (int i = 1; i < points.Count; i++)
        {
            svgPath.Append(FormattableString.Invariant($"L {points[i].X + padX} {points[i].Y + padY} "));
        }

        svgPath.Append('Z');
    }

    private static IReadOnlyList<GlassPoint2D> ToOpenRing(devDept.Geometry.Point3D[] vertices)
    {
        var points = vertices
            .Select(v => new GlassPoint2D(v.X, v.Y))
            .ToList();

        // A closed polyline repeats its first vertex at the end. That vertex is dropped, within a
        // tolerance of 1e-9, because the SVG 'Z' already closes the ring. Z coordinates are
        // discarded.
        if (points.Count > 1 && Near(points[0], points[^1]))
        {
            points.RemoveAt(points.Count - 1);
        }

        return points;
    }

    private static bool Near(GlassPoint2D a, GlassPoint2D b)
    {
        return Math.Abs(a.X - b.X) < 0.000000001 && Math.Abs(a.Y - b.Y) < 0.000000001;
    }
}
