/*
 * Builds snap candidates for the measure tool, picks the one that best fits a cursor position, and
 * draws its marker. GetSnapPoints and GetSnapPointsFor turn lines, linear paths, regions,
 * composite curves and meshes into End, Mid and Center points, pass each through AddIfValid
 * against an optional elevation region, and drop points that share X and Y. ResolveSnap compares
 * those candidates with the cursor in screen pixels. When none is close enough, it falls back to
 * perpendicular projections onto entities or an outline, found through ConsiderVertices and
 * ConsiderSegment. DisplaySnappedVertex then draws a symbol chosen by snap type at the chosen
 * point. ExcludeEdgeHuggingSnapPoints is read inside AddIfValid, so it must be set before
 * candidates are built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.MeasureTool
{
    /// <summary>
    /// Keeps no geometry between calls: each method works from its arguments, and only
    /// ExcludeEdgeHuggingSnapPoints carries a setting from one call to the next.
    /// </summary>
    public class Snapping
    {
        /// <summary>
        /// Size passed to the DrawingGeometryHelper symbol calls and to CreateQuad/CreateTriangle;
        /// the circle gets half of it, 12, as its argument.
        /// </summary>
        private const int snapSymbolSize = 24;

        /// <summary>
        /// Default screen radius, in pixels, used for nearest-point snaps.
        /// </summary>
        public const double SNAP_APERTURE_PIXELS = 25;

        /// <summary>
        /// Default screen radius, in pixels, used for End/Mid/Center (vertex-style) snaps.
        /// </summary>
        public const double VERTEX_SNAP_APERTURE_PIXELS = 60;

        /// <summary>
        /// When <see cref="ExcludeEdgeHuggingSnapPoints"/> is set, snap candidates that
        /// fall within this distance (inches, drawing units) of the selected elevation's
        /// outline are rejected.
        /// </summary>
        public const double EDGE_EXCLUSION_INCHES = 2.5;

        /// <summary>
        /// When set, <see cref="AddIfValid"/> also rejects any candidate snap point inside the
        /// selected elevation that sits within <see cref="EDGE_EXCLUSION_INCHES"/> of its outline.
        /// </summary>
        public bool ExcludeEdgeHuggingSnapPoints { get; set; }

        #region ObjectSnapPoints

        /// <summary>
        /// Collects End, Mid and Center candidates from the given entities or, when entities is
        /// null, from those crossing a 100 by 100 window around mouseLocation. Returns null when
        /// that lookup finds nothing or activeDrawing is null, and an empty list when entities
        /// exist but no point passes AddIfValid. The metadata's elevation region filters every
        /// candidate, and its caulk joints widen paths and regions before their points are taken.
        /// </summary>
        public List<SnapPoint> GetSnapPoints(Point mouseLocation, FendeVio.Modules.Main.UI.Cad.DrawingViewportLayout activeDrawing, Core.Metadata.ElevationMetadata metadata, bool excludeLites = false, bool expandByCaulk = true, IList<devDept.Eyeshot.Entities.Entity> entities = null)
        {

            // A caller's List is used as the same instance, so the lite removal below changes that
            // list; any other IList is copied first, and null falls back to the cursor window
            // lookup.
            List<devDept.Eyeshot.Entities.Entity> entitys = entities as List<devDept.Eyeshot.Entities.Entity> ?? entities?.ToList() ?? GetNestedEntity(mouseLocation, activeDrawing);
            var elevationRegion = metadata?.ElevationRegion;

            if (entitys == null)
            {
                return null;
            }
            if (excludeLites)
            {
                // Lites are gathered into a separate list first, because removing items from a
                // list while a foreach enumerates it would throw.
                var tt = entitys.Where(e => e.EntityData is Core.Metadata.MetaLite).ToList();
                foreach (var item in tt)
                {
                    entitys.Remove(item);
                }
            }

            List<SnapPoint> snapPoints = new List<SnapPoint>();
            // All three flags stay true here, so every branch below always produces each snap kind
            // it handles.
            var snapEnd = true;
            var snapMid = true;
            var snapCenter = true;

            foreach (var snapItem in entitys)
            {
                if (snapItem == null)
                {
                    continue;
                }
                if (snapItem is devDept.Eyeshot.Entities.Line)
                {
                    var line = (devDept.Eyeshot.Entities.Line)snapItem;
                    if (snapEnd)
                    {
                        AddIfValid(snapPoints, line.StartPoint, objectSnapType.End, elevationRegion);
                        AddIfValid(snapPoints, line.EndPoint, objectSnapType.End, elevationRegion);
                    }
                    if (snapMid)
                    {
                        AddIfValid(snapPoints, line.MidPoint, objectSnapType.Mid, elevationRegion);
                    }
                }
                else if (snapItem is devDept.Eyeshot.Entities.LinearPath || snapItem is devDept.Eyeshot.Entities.Region)
                {
                    devDept.Eyeshot.Entities.LinearPath linePath;
                    if (snapItem is devDept.Eyeshot.Entities.Region region)
                    {
                        // A region contributes its outline as a path, plus its area centroid as a
                        // Center snap; the centroid comes from the unexpanded region, before the
                        // caulk widening below.
                        linePath = new devDept.Eyeshot.Entities.LinearPath(region.GetOutline());
                        if (snapCenter)
                        {
                            region.GetArea(out var center);
                            AddIfValid(snapPoints, center, objectSnapType.Center, elevationRegion);
                        }

                    }
                    else
                    {
                        linePath = (devDept.Eyeshot.Entities.LinearPath)snapItem;
                    }
                    // Widening needs metadata for the four caulk joint values; without it, or with
                    // expandByCaulk false, snaps sit on the entity's own vertices.
                    if (expandByCaulk && metadata != null)
                    {
                        var top = metadata.CaulkJoints.Top;
                        var bottom = metadata.CaulkJoints.Bottom;
                        var left = metadata.CaulkJoints.Left;
                        var right = metadata.CaulkJoints.Right;
                        linePath = Core.Metadata.Generators.GeneratorHelpers.ExpandPointsForLinearPath(linePath, top, bottom, left, right);
                    }

                    if (snapMid)
                    {
                        // Walks consecutive vertex pairs, so a path with n vertices yields n-1
                        // midpoints and a single vertex yields none.
                        for (int v = 0; v < linePath.Vertices.Length - 1; v++)
                        {
                            // The start vertex is cloned so that moving it half the segment length
                            // along the segment's angle leaves the path's own vertex in place. For
                            // (0,0) to (10,0) the angle is 0 and the distance is 5, so the Mid
                            // lands at (5,0).
                            var midPoint = (devDept.Geometry.Point3D)linePath.Vertices[v].Clone();
                            var vertexPoint = linePath.Vertices[v + 1];
                            var quote = new devDept.Geometry.Vector3D(midPoint, vertexPoint);
                            double distance = midPoint.DistanceTo(vertexPoint) / 2d;
                            Core.Metadata.Generators.GeneratorHelpers.TransformPointOnAngleAxis(quote.Angle, distance, midPoint);
                            AddIfValid(snapPoints, midPoint, objectSnapType.Mid, elevationRegion);

                        }
                    }
                    if (snapEnd)
                    {
                        foreach (var vertex in linePath.Vertices)
                        {
                            AddIfValid(snapPoints, vertex, objectSnapType.End, elevationRegion);
                        }
                    }
                }
                else if (snapItem is devDept.Eyeshot.Entities.CompositeCurve compositeCurve)
                {
                    if (snapEnd)
                    {
                        foreach (var segment in compositeCurve.CurveList)
                        {
                            AddIfValid(snapPoints, segment.EndPoint, objectSnapType.End, elevationRegion);
                            // The first curve's start point is added once per segment; the repeats
                            // share X and Y and collapse to one in the pass after the loop.
                            AddIfValid(snapPoints, compositeCurve.CurveList[0].StartPoint, objectSnapType.End, elevationRegion);
                        }
                    }
                }
                else if (snapItem is devDept.Eyeshot.Entities.Mesh)
                {
                    var mesh = (devDept.Eyeshot.Entities.Mesh)snapItem;
                    if (snapEnd)
                    {
                        // Every mesh vertex becomes an End candidate; meshes give no Mid or Center
                        // points.
                        for (int v = 0; v < mesh.Vertices.Length; v++)
                        {
                            var vertex = mesh.Vertices[v];
                            AddIfValid(snapPoints, vertex, objectSnapType.End, elevationRegion);
                        }
                    }
                }

            }

            // Removes a point while another with the same X and Y remains, comparing exact doubles
            // and ignoring Z and Type. Stepping i back after a removal rechecks the slot the next
            // item shifted into. For [A, B, A] the first A goes, leaving [B, A], so the last-added
            // copy of each position survives, with its type.
            for (int i = 0; i < snapPoints.Count(); i++)
            {
                if (snapPoints.Where(p => p.X == snapPoints[i].X &&
                    p.Y == snapPoints[i].Y).Count() > 1)
                {
                    snapPoints.Remove(snapPoints[i]);
                    i--;
                }
            }

            return snapPoints.ToList();

        }

        /// <summary>
        /// Builds End and Mid snap candidates for the supplied entities, keeping only points
        /// that lie on or inside the optional elevation region.
        /// </summary>
        public List<SnapPoint> GetSnapPointsFor(Point mouseLocation, FendeVio.Modules.Main.UI.Cad.DrawingViewportLayout activeDrawing, List<devDept.Eyeshot.Entities.Entity> entities, devDept.Eyeshot.Entities.Region elevationRegion = null)
        {
            // Follows the same steps as GetSnapPoints but takes the entities and region directly.
            // It adds no Center snaps, skips caulk widening and lite removal, and returns a list,
            // possibly empty, for any non-null entities.
            var snapPoints = new List<SnapPoint>();
            var snapEnd = true;
            var snapMid = true;

            foreach (var entity in entities)
            {
                if (entity == null)
                {
                    continue;
                }

                if (entity is devDept.Eyeshot.Entities.Line line)
                {
                    if (snapEnd)
                    {
                        AddIfValid(snapPoints, line.StartPoint, objectSnapType.End, elevationRegion);
                        AddIfValid(snapPoints, line.EndPoint, objectSnapType.End, elevationRegion);
                    }
                    if (snapMid)
                    {
                        AddIfValid(snapPoints, line.MidPoint, objectSnapType.Mid, elevationRegion);
                    }
                }
                else if (entity is devDept.Eyeshot.Entities.LinearPath || entity is devDept.Eyeshot.Entities.Region)
                {
                    // Regions are read through their outline; a LinearPath is used as it is.
                    var path = entity is devDept.Eyeshot.Entities.Region outlineRegion
                        ? new devDept.Eyeshot.Entities.LinearPath(outlineRegion.GetOutline())
                        : (devDept.Eyeshot.Entities.LinearPath)entity;

                    if (snapMid)
                    {
                        for (int index = 0; index < path.Vertices.Length - 1; index++)
                        {
                            // Same half-segment step as in GetSnapPoints; the clone keeps the
                            // path's vertex unchanged.
                            var segmentMid = (devDept.Geometry.Point3D)path.Vertices[index].Clone();
                            var segmentEnd = path.Vertices[index + 1];
                            var direction = new devDept.Geometry.Vector3D(segmentMid, segmentEnd);
                            double halfLength = segmentMid.DistanceTo(segmentEnd) / 2d;
                            Core.Metadata.Generators.GeneratorHelpers.TransformPointOnAngleAxis(direction.Angle, halfLength, segmentMid);
                            AddIfValid(snapPoints, segmentMid, objectSnapType.Mid, elevationRegion);
                        }
                    }
                    if (snapEnd)
                    {
                        foreach (var vertex in path.Vertices)
                        {
                            AddIfValid(snapPoints, vertex, objectSnapType.End, elevationRegion);
                        }
                    }
                }
                else if (entity is devDept.Eyeshot.Entities.CompositeCurve composite)
                {
                    if (snapEnd)
                    {
                        foreach (var curve in composite.CurveList)
                        {
                            AddIfValid(snapPoints, curve.EndPoint, objectSnapType.End, elevationRegion);
                            AddIfValid(snapPoints, composite.CurveList[0].StartPoint, objectSnapType.End, elevationRegion);
                        }
                    }
                }
                else if (entity is devDept.Eyeshot.Entities.Mesh mesh)
                {
                    if (snapEnd)
                    {
                        foreach (var vertex in mesh.Vertices)
                        {
                            AddIfValid(snapPoints, vertex, objectSnapType.End, elevationRegion);
                        }
                    }
                }
            }

            // Same X/Y de-duplication as in GetSnapPoints, keeping the last-added copy of each
            // position.
            for (int i = 0; i < snapPoints.Count(); i++)
            {
                var current = snapPoints[i];
                if (snapPoints.Count(p => p.X == current.X && p.Y == current.Y) > 1)
                {
                    snapPoints.Remove(current);
                    i--;
                }
            }

            return snapPoints.ToList();
        }

        /// <summary>
        /// Returns the snap candidate that best matches the cursor. Vertex-style candidates within
        /// their aperture win first (by priority, then screen distance); otherwise the nearest point
        /// on the supplied entities or outline within the nearest-point aperture is returned.
        /// Returns null when nothing is within reach.
        /// </summary>
        /// <param name="vertexSnaps">Pre-computed End/Mid/Center snap candidates.</param>
        /// <param name="vertexAperturePixels">
        /// Radius, in pixels, used for End/Mid/Center (vertex-style) snaps. Defaults to
        /// <see cref="VERTEX_SNAP_APERTURE_PIXELS"/>.
        /// </param>
        /// <param name="nearestAperturePixels">
        /// Radius, in pixels, used for the fallback (nearest-point) snap. Defaults to
        /// <see cref="SNAP_APERTURE_PIXELS"/>.
        /// </param>
        /// <param name="midAperturePixels">
        /// Optional radius, in pixels, used instead of the vertex aperture for Mid and Center snaps.
        /// </param>
        public SnapPoint ResolveSnap(List<SnapPoint> vertexSnaps, devDept.Geometry.Point3D worldLocation,
            FendeVio.Modules.Main.UI.Cad.DrawingViewportLayout activeDrawing,
            devDept.Eyeshot.Entities.Region nearestOutline = null,
            double? vertexAperturePixels = null,
            double? nearestAperturePixels = null,
            double? midAperturePixels = null,
            IList<devDept.Eyeshot.Entities.Entity> nearestEntities = null)
        {
            // Null apertures fall back to the class defaults of 60 and 25 pixels.
            double vertexAperture = vertexAperturePixels ?? VERTEX_SNAP_APERTURE_PIXELS;
            double nearestAperture = nearestAperturePixels ?? SNAP_APERTURE_PIXELS;
            // The cursor and every candidate are compared in screen pixels, so the apertures keep
            // the same on-screen size at any zoom.
            devDept.Geometry.Point3D onScreen = activeDrawing.WorldToScreen(worldLocation);

            SnapPoint vertexBest = null;
            double vertexBestPriority = double.MaxValue;
            double vertexBestScreenDistance = double.MaxValue;
            if (vertexSnaps != null)
            {
                foreach (var candidate in vertexSnaps)
                {
                    double screenDistance = activeDrawing.WorldToScreen((devDept.Geometry.Point3D)candidate).DistanceTo(onScreen);
                    // Mid and Center snaps use their own aperture when one is supplied.
                    double appertureToUse = vertexAperture;
                    // With midAperturePixels set to 20 and the default vertex aperture of 60, a
                    // Mid 30 pixels away is skipped while an End 30 pixels away stays eligible.
                    if (midAperturePixels.HasValue && (candidate.Type == objectSnapType.Mid || candidate.Type == objectSnapType.Center))
                    {
                        appertureToUse = midAperturePixels.Value;
                    }
                    if (screenDistance > appertureToUse)
                    {
                        continue;
                    }

                    // Priority wins before distance: an End 50 pixels away beats a Mid 5 pixels
                    // away, and screen distance only separates candidates of equal priority.
                    int priority = SnapPriority(candidate.Type);
                    if (priority < vertexBestPriority ||
                        (priority == vertexBestPriority && screenDistance < vertexBestScreenDistance))
                    {
                        vertexBestPriority = priority;
                        vertexBestScreenDistance = screenDistance;
                        vertexBest = candidate;
                    }
                }
            }
            // Any vertex-style hit ends the search; the nearest-point fallback runs only when no
            // such candidate is inside its aperture.
            if (vertexBest != null)
            {
                return vertexBest;
            }

            SnapPoint nearestOverall = null;
            double nearestOverallScreenDistance = double.MaxValue;

            // Entity and outline projections are both measured in pixels against nearestAperture.
            // The outline point replaces the entity point only when it is strictly closer, so a
            // tie keeps the entity point.
            var nearestOnEntities = GetNearestPointOnEntities(worldLocation, nearestEntities);
            if (nearestOnEntities != null)
            {
                double entityScreenDistance = activeDrawing.WorldToScreen((devDept.Geometry.Point3D)nearestOnEntities).DistanceTo(onScreen);
                if (entityScreenDistance <= nearestAperture)
                {
                    nearestOverall = nearestOnEntities;
                    nearestOverallScreenDistance = entityScreenDistance;
                }
            }

            var nearestOnOutline = GetNearestPointOnOutline(worldLocation, nearestOutline);
            if (nearestOnOutline != null)
            {
                double outlineScreenDistance = activeDrawing.WorldToScreen((devDept.Geometry.Point3D)nearestOnOutline).DistanceTo(onScreen);
                if (outlineScreenDistance <= nearestAperture && outlineScreenDistance < nearestOverallScreenDistance)
                {
                    nearestOverall = nearestOnOutline;
                    nearestOverallScreenDistance = outlineScreenDistance;
                }
            }

            // Null when neither projection is within nearestAperture, or when neither source was
            // supplied.
            return nearestOverall;
        }

        /// <summary>
        /// Returns every entity crossing a square window centered on the cursor.
        /// </summary>
        public List<devDept.Eyeshot.Entities.Entity> GetEntitiesUnderCursor(Point mouseLocation, FendeVio.Modules.Main.UI.Cad.DrawingViewportLayout activeDrawing)
        {
            // Returns null, not an empty list, when nothing crosses the window or activeDrawing is
            // null.
            return GetNestedEntity(mouseLocation, activeDrawing);
        }

        /// <summary>
        /// Returns the closest point lying exactly on one of the supplied drawing entities
        /// (perpendicular projection onto each entity's segments), choosing the overall nearest
        /// across all of them. Handles lines, linear paths, regions, hatches and composite
        /// curves. Returns null when no entities were supplied or none yielded a point.
        /// </summary>
        public SnapPoint GetNearestPointOnEntities(devDept.Geometry.Point3D worldPoint, IList<devDept.Eyeshot.Entities.Entity> entities)
        {
            // With at least one entity, best starts unset, and each supported type feeds its
            // segments through ConsiderSegment, which keeps the closest 3D projection across all
            // entities.
            if (entities == null || entities.Count == 0)
            {
                return null;
            }

            devDept.Geometry.Point3D best = null;
            double bestDistSq = double.MaxValue;

            foreach (var entity in entities)
            {
                if (entity is devDept.Eyeshot.Entities.Line line)
                {
                    ConsiderSegment(worldPoint, line.StartPoint, line.EndPoint, ref best, ref bestDistSq);
                    continue;
                }
                if (entity is devDept.Eyeshot.Entities.LinearPath linearPath)
                {
                    // Open paths are measured only between consecutive vertices; IsClosed adds the
                    // edge from the last vertex back to the first.
                    ConsiderVertices(worldPoint, linearPath.Vertices, linearPath.IsClosed, ref best, ref bestDistSq);
                    continue;
                }
                if (entity is devDept.Eyeshot.Entities.Region region)
                {
                    ConsiderVertices(worldPoint, region.GetOutline(), closed: true, ref best, ref bestDistSq);
                    continue;
                }
                if (entity is devDept.Eyeshot.Entities.Hatch hatch)
                {
                    // Hatches with fewer than two vertices are skipped; any other hatch's outline
                    // is treated as closed.
                    if (hatch.Vertices != null && hatch.Vertices.Length > 1)
                    {
                        ConsiderVertices(worldPoint, hatch.GetOutline(), closed: true, ref best, ref bestDistSq);
                    }
                    continue;
                }
                if (entity is devDept.Eyeshot.Entities.CompositeCurve composite)
                {
                    // Each composite piece is measured as the straight chord from its start point
                    // to its end point, so a curved piece counts only by that chord.
                    foreach (var segment in composite.CurveList)
                    {
                        ConsiderSegment(worldPoint, segment.StartPoint, segment.EndPoint, ref best, ref bestDistSq);
                    }
                }
            }

            // The result is a new Nearest point. Entities of other types add nothing, and when
            // only zero-length segments were seen the result is null.
            return best != null ? new SnapPoint(best, objectSnapType.Nearest) : null;
        }

        /// <summary>
        /// Returns the closest point lying exactly on one of the supplied region's outline
        /// edges (perpendicular projection onto each segment).
        /// </summary>
        public SnapPoint GetNearestPointOnOutline(devDept.Geometry.Point3D worldPoint, devDept.Eyeshot.Entities.Region region)
        {
            if (region == null)
            {
                return null;
            }
            // Point3D arrays implement IList, so the outline goes straight to the list overload.
            return GetNearestPointOnOutline(worldPoint, (IList<devDept.Geometry.Point3D>)region.GetOutline());
        }

        /// <summary>
        /// Same as <see cref="GetNearestPointOnOutline(devDept.Geometry.Point3D,devDept.Eyeshot.Entities.Region)"/> but takes an already-extracted
        /// outline polyline, treated as closed.
        /// </summary>
        public SnapPoint GetNearestPointOnOutline(devDept.Geometry.Point3D worldPoint, IList<devDept.Geometry.Point3D> outline)
        {
            // Fewer than two points give no segment, so there is nothing to project onto.
            if (outline == null || outline.Count < 2)
            {
                return null;
            }

            devDept.Geometry.Point3D best = null;
            double bestDistSq = double.MaxValue;

            for (int i = 0; i < outline.Count; i++)
            {
                var a = outline[i];
                // The modulo wraps the last index back to 0, which adds the closing edge. If the
                // outline already repeats its first point, that edge has zero length and
                // ConsiderSegment skips it.
                var b = outline[(i + 1) % outline.Count];

                ConsiderSegment(worldPoint, a, b, ref best, ref bestDistSq);
            }

            return best != null ? new SnapPoint(best, objectSnapType.Nearest) : null;
        }

        /// <summary>
        /// Projects worldPoint onto every segment of the supplied vertex chain (optionally closed
        /// back to its first vertex) and folds the closest projection found into
        /// best/bestDistSq.
        /// </summary>
        private static void ConsiderVertices(devDept.Geometry.Point3D worldPoint, IList<devDept.Geometry.Point3D> vertices, bool closed, ref devDept.Geometry.Point3D best, ref double bestDistSq)
        {
            if (vertices == null || vertices.Count < 2)
            {
                return;
            }

            for (int i = 0; i < vertices.Count - 1; i++)
            {
                ConsiderSegment(worldPoint, vertices[i], vertices[i + 1], ref best, ref bestDistSq);
            }

            // The closing edge needs at least three vertices and a last vertex that is not already
            // on the first; a two-vertex chain would only retrace its single segment.
            if (closed && vertices.Count > 2)
            {
                var first = vertices[0];
                var last = vertices[vertices.Count - 1];
                if (first.DistanceTo(last) > double.Epsilon)
                {
                    ConsiderSegment(worldPoint, last, first, ref best, ref bestDistSq);
                }
            }
        }

        /// <summary>
        /// Projects worldPoint onto the supplied segment and keeps whichever projection ends up
        /// closest to worldPoint in 3D space so far.
        /// </summary>
        private static void ConsiderSegment(devDept.Geometry.Point3D worldPoint, devDept.Geometry.Point3D a, devDept.Geometry.Point3D b, ref devDept.Geometry.Point3D best, ref double bestDistSq)
        {
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            double dz = b.Z - a.Z;
            double lengthSq = dx * dx + dy * dy + dz * dz;
            // Zero-length segments are skipped, which also avoids dividing by lengthSq below.
            if (lengthSq <= double.Epsilon)
            {
                return;
            }

            // t is where worldPoint projects onto a-to-b, as a fraction of the segment. For
            // a=(0,0,0), b=(10,0,0) and worldPoint (4,3,0), t=40/100=0.4, the foot is (4,0,0) and
            // distSq is 9; for worldPoint (-2,1,0), t=-0.2 clamps to 0 and the foot is a.
            double t = ((worldPoint.X - a.X) * dx + (worldPoint.Y - a.Y) * dy + (worldPoint.Z - a.Z) * dz) / lengthSq;
            if (t < 0)
            {
                t = 0;
            }
            else if (t > 1)
            {
                t = 1;
            }

            double px = a.X + t * dx;
            double py = a.Y + t * dy;
            double pz = a.Z + t * dz;

            double distX = worldPoint.X - px;
            double distY = worldPoint.Y - py;
            double distZ = worldPoint.Z - pz;
            double distSq = distX * distX + distY * distY + distZ * distZ;

            // The strict comparison keeps the first of equally distant projections; distances stay
            // squared because only their order matters.
            if (distSq < bestDistSq)
            {
                bestDistSq = distSq;
                best = new devDept.Geometry.Point3D(px, py, pz);
            }
        }

        /// <summary>
        /// Draws the marker for snap with the drawing's render context, using the given color or
        /// lime green, line size 2, and a depth test state set before any drawing. The marker is
        /// centered at the snap's screen position, truncated to whole pixels.
        /// </summary>
        public void DisplaySnappedVertex(SnapPoint snap, FendeVio.Modules.Main.UI.Cad.DrawingViewportLayout activeDrawing, Color? color = null)
        {
            if (activeDrawing == null)
            {
                return;
            }
            var renderer = activeDrawing.RenderContext;
            if (color != null)
            {
                renderer.SetColorWireframe((Color)color, false);
                renderer.SetLineSize(2, true, false);
            }
            else
            {
                renderer.SetColorWireframe(Color.LimeGreen, false);
                renderer.SetLineSize(2, true, false);
            }
            renderer.SetState(devDept.Graphics.depthStencilStateType.DepthTestLess, false);
            var onScreen = activeDrawing.WorldToScreen(snap);
            // End draws a square, Mid a triangle, Center a circle and Nearest an hourglass; any
            // other type, None included, falls back to the triangle.
            switch (snap.Type)
            {
                case objectSnapType.End:
                    DrawQuad(new Point((int)onScreen.X, (int)onScreen.Y), renderer);
                    break;
                case objectSnapType.Mid:
                    DrawTriangle(new Point((int)onScreen.X, (int)onScreen.Y), renderer);
                    break;
                case objectSnapType.Center:
                    DrawCircle(new Point((int)onScreen.X, (int)onScreen.Y), renderer);
                    break;
                case objectSnapType.Nearest:
                    DrawHourglass(new Point((int)onScreen.X, (int)onScreen.Y), renderer);
                    break;
                default:
                    DrawTriangle(new Point((int)onScreen.X, (int)onScreen.Y), renderer);
                    break;
            }
        }

        /// <summary>
        /// Keeps the point when no region is given, or when it lies within 0.0125 drawing units of
        /// the region's contour; contour points bypass the edge exclusion. Points strictly inside
        /// are kept unless ExcludeEdgeHuggingSnapPoints is set and the point lies less than 2.5
        /// from the outline: a vertex 1 inch inside an edge is dropped, one 3 inches inside is
        /// kept. Points outside the region are discarded.
        /// </summary>
        public void AddIfValid(List<SnapPoint> snapPoints, devDept.Geometry.Point3D startPoint, objectSnapType type
            , devDept.Eyeshot.Entities.Region elevationRegion)
        {
            if (elevationRegion == null)
            {
                snapPoints.Add(new SnapPoint(startPoint, type));
                return;
            }
            if (elevationRegion.IsPointOnContour(startPoint, .0125))
            {
                snapPoints.Add(new SnapPoint(startPoint, type));
                return;
            }
            if (elevationRegion.IsPointInside(startPoint))
            {
                if (ExcludeEdgeHuggingSnapPoints)
                {
                    var nearest = GetNearestPointOnOutline(startPoint, elevationRegion);
                    if (nearest != null && startPoint.DistanceTo(nearest) < EDGE_EXCLUSION_INCHES)
                    {
                        return;
                    }
                }
                snapPoints.Add(new SnapPoint(startPoint, type));
            }
        }

        public List<SnapPoint> OrderedByDistance(List<SnapPoint> snapPoints, devDept.Geometry.Point3D mouseLocation, FendeVio.Modules.Main.UI.Cad.DrawingViewportLayout activeDrawing)
        {
            // Sorts by 3D world distance to mouseLocation, closest first; ties keep their input
            // order because OrderBy is a stable sort.
            return snapPoints.OrderBy(p => p.DistanceTo(mouseLocation)).ToList();
        }

        private List<devDept.Eyeshot.Entities.Entity> GetNestedEntity(Point mousPos, FendeVio.Modules.Main.UI.Cad.DrawingViewportLayout activeDrawing)
        {
            if (activeDrawing == null)
            {
                return null;
            }
            // Point is a struct, so flipping Y to count from the viewport's bottom edge leaves the
            // caller's value unchanged; the 100 by 100 window is then centered on the flipped
            // point.
            mousPos.Y = (activeDrawing.Size.Height - mousPos.Y);
            var snapArea = new Rectangle(mousPos.X - 50, mousPos.Y - 50, 100, 100);
            // The crossing query reports indexes into activeDrawing.Entities, which the loop below
            // turns back into entity objects.
            activeDrawing.GetCrossingEntities(snapArea, activeDrawing.Entities, false, out var entityselected, true, null);
            if (entityselected != null && entityselected.Length != 0)
            {
                var list = new List<devDept.Eyeshot.Entities.Entity>();
                foreach (var entity in entityselected)
                {
                    list.Add(activeDrawing.Entities[entity]);
                }
                return list;
            }
            return null;
        }

        /// <summary>
        /// Lower values win when several candidates are inside the cursor aperture —
        /// endpoints/vertices take precedence over centers and midpoints.
        /// </summary>
        private static int SnapPriority(objectSnapType type)
        {
            // Nearest ranks 2 and any other type 3, so candidates of those types in ResolveSnap's
            // vertex list lose to every End, Mid or Center inside its aperture.
            switch (type)
            {
                case objectSnapType.End:
                    return 0;
                case objectSnapType.Mid:
                case objectSnapType.Center:
                    return 1;
                case objectSnapType.Nearest:
                    return 2;
                default:
                    return 3;
            }
        }

        public void DrawQuad(Point onScreen, devDept.Graphics.RenderContextBase renderContext)
        {
            DrawingGeometryHelper.DrawSquare(renderContext, onScreen, snapSymbolSize);
        }

        private void DrawTriangle(Point onScreen, devDept.Graphics.RenderContextBase renderContext)
        {
            DrawingGeometryHelper.DrawTriangle(renderContext, onScreen, snapSymbolSize);
        }

        private void DrawCircle(Point onScreen, devDept.Graphics.RenderContextBase renderContext)
        {
            DrawingGeometryHelper.DrawCircle(renderContext, onScreen, snapSymbolSize / 2);
        }

        private void DrawHourglass(Point onScreen, devDept.Graphics.RenderContextBase renderContext)
        {
            DrawingGeometryHelper.DrawHourglass(renderContext, onScreen, snapSymbolSize);
        }

        /// <summary>
        /// CreateQuad and CreateTriangle build the same symbols as path entities, at the same size,
        /// instead of drawing them.
        /// </summary>
        public devDept.Eyeshot.Entities.LinearPath CreateQuad(Point onScreen)
        {
            return DrawingGeometryHelper.CreateSquarePath(onScreen, snapSymbolSize);
        }

        public devDept.Eyeshot.Entities.LinearPath CreateTriangle(Point onScreen)
        {
            return DrawingGeometryHelper.CreateTrianglePath(onScreen, snapSymbolSize);
        }

        #endregion
    }

    /// <summary>
    /// A Point3D that also records which snap kind produced it. The copy constructor takes only X,
    /// Y and Z from the source point, so the new object is separate from it, and neither
    /// constructor sets Entity.
    /// </summary>
    public class SnapPoint : devDept.Geometry.Point3D
    {

        public SnapPoint() : base()
        {
            Type = objectSnapType.None;
        }
        public SnapPoint(devDept.Geometry.Point3D point3D, objectSnapType objectSnapType) : base(point3D.X, point3D.Y, point3D.Z)
        {
            Type = objectSnapType;
        }
        public objectSnapType Type;
        public devDept.Eyeshot.Entities.Entity Entity { get; set; }

        public override string ToString()
        {
            // Appends the snap type after the base point text, separated by a pipe.
            return base.ToString() + " | " + Type.ToString();
        }

    }
}
