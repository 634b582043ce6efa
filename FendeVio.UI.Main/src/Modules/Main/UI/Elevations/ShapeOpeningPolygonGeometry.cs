using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using FendeVio.Models;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Elevations;

/// <summary>
/// Appends rake/bulkhead commands derived from the <see cref="ShapeOpening.ShapeVertices"/> of a polygon opening.
/// </summary>
public static class ShapeOpeningPolygonGeometry
{
    private const double ClosedPolygonEps = 0.001;

    /// <summary>
    /// Inserts <see cref="BulkheadCommand"/> for interior vertical risers and <see cref="NewRakeCommand"/> for the
    /// sloped top edge (boundary segment from the right or top bound slanting to the left into the top or left bound).
    /// </summary>
    public static void ApplyPolygonDerivedCommands(ShapeOpening opening, Elevation elevation)
    {
        // Fewer than three vertices is not a polygon; returning here avoids the ArgumentException
        // that CreateClosedPolygonLinearPath would throw.
        if (opening.ShapeVertices == null || opening.ShapeVertices.Length < 3) return;

        var closed = CreateClosedPolygonLinearPath(opening);
        // Regen computes the bounding box; BoxMin and BoxMax read below depend on it, so it must
        // run before the step and rake searches.
        closed.Regen(0);
        IReadOnlyList<BulkheadStep> steps = FindInteriorBulkheadSteps(opening, closed);
        // A bulkhead needs at least two vertical offsets (one panel); without a "verticals" grid,
        // detected steps are dropped and no bulkhead is added.
        if (steps.Count > 0
            && (opening.Grids?.FirstOrDefault(g => g.Name == "verticals")?.Offsets is { Length: >= 2 } verticalOffsets))
        {
            // A set, because steps can cover overlapping panels; each panel is listed once, sorted
            // ascending.
            var panels = new HashSet<int>();
            foreach (BulkheadStep step in steps)
                panels.UnionWith(ResolvePanelsForBulkheadStep(step, verticalOffsets));

            elevation.Commands.Add(new BulkheadCommand
            {
                PanelList = panels.OrderBy(n => n).ToList(),
                BulkheadHeight = steps[0].Height,
            });
        }

        if (!TryFindTopRakeSegment(opening, closed, out ShapeVertex rakeStart, out ShapeVertex rakeEnd)
            || rakeStart is null || rakeEnd is null)
            return;

        var rake = new NewRakeCommand
        {
            IsTopRake = true,
            StartX = rakeStart.X,
            StartY = rakeStart.Y,
            EndX = rakeEnd.X,
            EndY = rakeEnd.Y,
            Points = new List<Tuple<double, double>>
            {
                Tuple.Create(rakeStart.X, rakeStart.Y),
                Tuple.Create(rakeEnd.X, rakeEnd.Y),
            },
        };
        rake.GeneratePointCoordString();
        elevation.Commands.Add(rake);
    }

    /// <summary>Returns whether the closed polygon has a sloped <paramref name="rakeStart"/>→<paramref name="rakeEnd"/> edge going left in X, starting on the right or top bound and ending on the top or left bound.</summary>
    private static bool TryFindTopRakeSegment(
        ShapeOpening opening,
        LinearPath path,
        out ShapeVertex rakeStart,
        out ShapeVertex rakeEnd)
    {
        rakeStart = null!;
        rakeEnd = null!;
        ShapeVertex[] v = opening.ShapeVertices;
        int n = v.Length;
        double minX = path.BoxMin.X;
        double maxX = path.BoxMax.X;
        double maxY = path.BoxMax.Y;

        bool OnRightBound(double x) => Math.Abs(x - maxX) <= ClosedPolygonEps;
        bool OnTopBound(double y) => Math.Abs(y - maxY) <= ClosedPolygonEps;

        bool OnLeftBound(double x) => Math.Abs(x - minX) <= ClosedPolygonEps;

        for (int i = 0; i < n; i++)
        {
            ShapeVertex a = v[i];
            ShapeVertex b = v[(i + 1) % n];
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            // Skips edges not moving left by more than eps, and near-horizontal edges, so only
            // sloped leftward edges qualify.
            if (dx >= -ClosedPolygonEps || Math.Abs(dy) <= ClosedPolygonEps)
                continue;
            // The start may sit on the right bound or the top bound; the end may sit on the top or
            // left bound. The first matching edge in vertex order wins.
            bool rightBand = OnRightBound(a.X) || OnTopBound(a.Y);
            bool leftBand = OnTopBound(b.Y) || OnLeftBound(b.X);
            if (!rightBand || !leftBand)
                continue;
            rakeStart = a;
            rakeEnd = b;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Steps at interior X positions (strictly between the bounding-box min and max X, within <see cref="ClosedPolygonEps"/>).
    /// Upward: vertical edge going up followed by a horizontal edge to the right. Drop: horizontal edge to the right, then downward edge.
    /// </summary>
    private static List<BulkheadStep> FindInteriorBulkheadSteps(ShapeOpening opening, LinearPath path)
    {
        var found = new List<BulkheadStep>();
        ShapeVertex[] v = opening.ShapeVertices;
        int n = v.Length;
        double minX = path.BoxMin.X;
        double maxX = path.BoxMax.X;

        for (int i = 0; i < n; i++)
        {
            ShapeVertex p = v[i];
            ShapeVertex q = v[(i + 1) % n];
            ShapeVertex r = v[(i + 2) % n];
            double d0x = q.X - p.X;
            double d0y = q.Y - p.Y;
            double d1x = r.X - q.X;
            double d1y = r.Y - q.Y;

            // Riser: edge p→q goes straight up and q→r runs right along a horizontal. The riser X
            // must be strictly inside the bounding box, so outer sides never count.
            if (d0y > ClosedPolygonEps && Math.Abs(d0x) <= ClosedPolygonEps)
            {
                double left = p.X;
                if (left > minX + ClosedPolygonEps && left < maxX - ClosedPolygonEps &&
                    d1x > ClosedPolygonEps && Math.Abs(d1y) <= ClosedPolygonEps)
                    found.Add(new BulkheadStep(d0y, left, BulkheadStepKind.RiserUp));
            }

            // Drop: edge p→q runs right horizontally and q→r goes straight down; the step X is
            // where the shelf ends.
            if (Math.Abs(d0y) <= ClosedPolygonEps && d0x > ClosedPolygonEps)
            {
                double right = q.X;
                if (right > minX + ClosedPolygonEps && right < maxX - ClosedPolygonEps &&
                    d1y < -ClosedPolygonEps && Math.Abs(d1x) <= ClosedPolygonEps)
                    found.Add(new BulkheadStep(Math.Abs(d1y), right, BulkheadStepKind.ShelfThenDrop));
            }
        }

        return found;
    }

    private readonly struct BulkheadStep
    {
        public BulkheadStep(double height, double x, BulkheadStepKind kind)
        {
            Height = height;
            X = x;
            Kind = kind;
        }

        public double Height { get; }
        public double X { get; }
        public BulkheadStepKind Kind { get; }
    }

    private enum BulkheadStepKind
    {
        /// <summary>Vertical riser going up; height = vertical span.</summary>
        RiserUp,

        /// <summary>Horizontal shelf then down drop; height = drop depth.</summary>
        ShelfThenDrop,
    }

    /// <summary>
    /// Panels (1-based) affected by a bulkhead step.
    /// </summary>
    private static IEnumerable<int> ResolvePanelsForBulkheadStep(BulkheadStep step, double[] verticalOffsets)
    {
        // N offsets define N-1 panels; e.g. offsets {0, 40, 80, 120} give panels 1 to 3.
        int panelCount = verticalOffsets.Length - 1;

        switch (step.Kind)
        {
            case BulkheadStepKind.RiserUp:
                // A riser affects its nearest panel and every panel to its right. E.g. riser at 42
                // with offsets {0,40,80,120} gives panels 2 and 3.
                int idx = PanelWithLeftEdgeClosestTo(step.X, verticalOffsets);
                for (int p = idx; p <= panelCount; p++)
                    yield return p;

                break;

            case BulkheadStepKind.ShelfThenDrop:
                // A drop affects every panel left of the first panel starting at or after X. E.g.
                // X=80 gives end 3, so panels 1 and 2.
                int end = FirstPanelWithLeftAtOrAfter(step.X, verticalOffsets, ClosedPolygonEps);
                for (int p = 1; p < end; p++)
                    yield return p;

                break;
        }
    }

    /// <summary>Panel (1-based) whose left mullion is nearest the riser X.</summary>
    private static int PanelWithLeftEdgeClosestTo(double x, double[] verticalOffsets)
    {
        int lastPanel = verticalOffsets.Length - 1;
        int index = 1;
        double minOffset = double.MaxValue;
        // The last offset is the right edge of the last panel, not a left edge, so it is excluded.
        // On ties the leftmost panel is kept, because the comparison is strict.
        for (int i = 0; i < lastPanel; i++)
        {
            double offset = Math.Abs(verticalOffsets[i] - x);
            if (offset < minOffset)
            {
                minOffset = offset;
                index = i + 1;
            }
        }

        return index;
    }

    /// <summary>First panel (1-based) whose <paramref name="verticalOffsets"/> left edge is at or right of <paramref name="x"/>.</summary>
    private static int FirstPanelWithLeftAtOrAfter(double x, double[] verticalOffsets, double eps)
    {
        int lastPanel = verticalOffsets.Length - 1;
        for (int i = 0; i < lastPanel; i++)
        {
            // Eps lets a mullion just left of x count as at x.
            if (verticalOffsets[i] >= x - eps)
                return i + 1;
        }

        // When no left edge reaches x, this returns one past the last panel, so the drop covers
        // all panels.
        return lastPanel + 1;
    }

    /// <summary>Closed polyline from <see cref="ShapeOpening.ShapeVertices"/> in order (last side returns to the first vertex).</summary>
    public static LinearPath CreateClosedPolygonLinearPath(ShapeOpening opening)
    {
        ShapeVertex[] vertices = opening.ShapeVertices;
        if (vertices == null || vertices.Length < 3)
            throw new ArgumentException("Polygon openings require at least three shape vertices.", nameof(opening));

        var points = new devDept.Geometry.Point3D[vertices.Length + 1];
        for (int i = 0; i < vertices.Length; i++)
            points[i] = new devDept.Geometry.Point3D(vertices[i].X, vertices[i].Y, 0);
        // The first point is repeated so the path closes back to its start; a clone keeps the two
        // entries separate objects.
        points[vertices.Length] = (devDept.Geometry.Point3D)points[0].Clone();

        return new LinearPath(points);
    }
}
