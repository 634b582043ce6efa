/*
 * Produces the overall dimensions for an elevation: the frame opening's width along the top and
 * its height along the right. When enabled, it then adds one height for each distinct mid-rail
 * centre, measured up from the lowest part. DimensionLayout is bounded by the extent of all parts.
 * NextRow is called after each dimension on a side, so the next dimension on that side is offset
 * outward instead of drawn on top of it.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Core.Entrances.Geometry;
using FendeVio.Core.Util;
using FendeVio.Models;

namespace FendeVio.Core.Drawing;

public class EntranceDimensionBuilder
{
    public IList<Entity> Build(
        EntranceElevationGeometry geometry,
        RoamingDrawingSettings settings,
        bool isMetric)
    {
        var entities = new List<Entity>();
        var frame = geometry.FirstOfKind(EntrancePartKind.FrameOpening);
        // Without a usable frame opening, no dimensions are drawn at all, including mid-rail
        // heights.
        if (frame == null || frame.Width <= 0 || frame.Height <= 0) return entities;

        var fineParts = geometry.ElevationParts.ToList();
        if (fineParts.Count == 0) return entities;
        var left   = fineParts.Min(p => p.X);
        var right  = fineParts.Max(p => p.Right);
        var top    = fineParts.Max(p => p.Top);
        var finish = fineParts.Min(p => p.Y);

        var layout = new DimensionLayout(settings, isMetric, false);
        layout.SetBounds(left, finish, right, top);

        entities.Add(layout.Create(
            DimensionSide.Top,
            new Point3D(frame.X, top),
            new Point3D(frame.Right, top)));
        layout.NextRow(DimensionSide.Top);

        entities.Add(layout.Create(
            DimensionSide.Right,
            new Point3D(right, frame.Y),
            new Point3D(right, frame.Top)));
        layout.NextRow(DimensionSide.Right);

        if (settings?.ShowDimensionsForMidRailHeights == true)
        {
            AddMidRailHeights(entities, geometry, layout, right, finish);
        }

        return entities;
    }

    private static void AddMidRailHeights(
        IList<Entity> entities,
        EntranceElevationGeometry geometry,
        DimensionLayout layout,
        double right,
        double finishFloor)
    {
        foreach (var centre in MidRailCentres(geometry))
        {
            // A centre at or below the floor line would give a zero or reversed dimension, so it
            // is skipped without advancing the row.
            if (centre <= finishFloor)
            {
                continue;
            }

            var dimension = layout.Create(
                DimensionSide.Right,
                new Point3D(right, finishFloor),
                new Point3D(right, centre));
            dimension.TextLocation = elementPositionType.Left;
            entities.Add(dimension);
            layout.NextRow(DimensionSide.Right);
        }
    }

    private static IEnumerable<double> MidRailCentres(EntranceElevationGeometry geometry)
    {
        var centres = new List<double>();
        // Rails are sorted by bottom edge and near-equal centres are merged. Two leaves with rails
        // at the same height therefore produce one dimension, and the rows stack outward starting
        // from the lowest rail.
        foreach (var rail in geometry.OfKind(EntrancePartKind.LeafMidRail).OrderBy(p => p.Y))
        {
            var centre = rail.Y + (rail.Height / 2.0);
            if (!centres.Any(c => MathEx.AreApproximatelySame(c, centre)))
            {
                centres.Add(centre);
            }
        }

        return centres;
    }
}
