/*
 * Extension methods on Eyeshot Region objects that read a region's regenerated vertex loop and
 * rebuild regions from edge point runs. GetTopBottomPoints walks the closed vertex loop and sorts
 * each corner into an upper or lower run, using the direction angles of its incoming and outgoing
 * segments. It then orders both runs by X and makes them share their end points.
 * CreateRegionFromTopBottomPoints turns such a pair back into a closed LinearPath region, and
 * CreateRegionFromLeftRightPoints does the same for left and right runs. Most methods call
 * Regen(0.01) before reading Vertices; the GetMin/GetMax helpers regenerate only when Vertices is
 * null.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Region = devDept.Eyeshot.Entities.Region;
using FendeVio.Core.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Core.Metadata.Generators
{
    public static class RegionExtensions
    {
        /// <summary>
        /// Returns the regenerated vertices plus a clone of the first one at the end, so n vertices
        /// give n+1 points forming a closed polyline whose closing point is a separate object. An
        /// empty vertex array makes vertices[0] throw.
        /// </summary>
        public static Point3D[] GetOutline(this Region region)
        {
            List<Point3D> outlinePoints = new();
            region.Regen(0.01);
            Point3D[] vertices = region.Vertices;
            foreach (Point3D vertex in vertices)
            {
                outlinePoints.Add(vertex);
            }
            outlinePoints.Add((Point3D)vertices[0].Clone());
            return outlinePoints.ToArray();
        }
        /// <summary>
        /// Classifies each corner by the Vector3D angles of its incoming (pre to vertex) and
        /// outgoing (vertex to next) segments. For the counter-clockwise rectangle
        /// (0,0),(10,0),(10,5),(0,5), the corner (0,0) has incoming -π/2 and outgoing 0, so it goes
        /// to bottom. The corner (10,5) has incoming π/2 and outgoing π, so it goes to top. The
        /// result is bottom {(0,0),(10,0)} and top {(0,5),(10,5)}.
        /// </summary>
        public static (List<Point3D> top, List<Point3D> bottom) GetTopBottomPoints(this Region region)
        {
            region.Regen(0.01);
            List<Point3D> topPoints = new();
            List<Point3D> bottomPoints = new();
            // With fewer than three vertices nothing is classified, the join step below is
            // skipped, and two empty lists come back.
            if (region.Vertices.Length >= 3)
            {
                for (int i = 0; i < region.Vertices.Length; i++)
                {
                    Point3D[] vertices = region.Vertices;
                    var pre = i == 0 ? vertices.Last() : vertices[i - 1];
                    var vertex = vertices[i];
                    var next = i + 1 < vertices.Count() ? vertices[i + 1] : vertices[0];
                    Vector3D prev2Vertex = new(pre, vertex);
                    Vector3D vertex2Next = new(vertex, next);
                    // Corners whose incoming and outgoing angles match lie mid-way along a
                    // straight run and are left out of both lists.
                    if (!prev2Vertex.Angle.AreApproximatelySame(vertex2Next.Angle))
                    {
                        // The branches are tested in order: a vertical outgoing segment decides by
                        // the incoming direction, then a vertical incoming segment decides by the
                        // outgoing one. Otherwise a leftward incoming segment goes to top unless
                        // the outgoing one points along angle 0, and a rightward one goes to
                        // bottom unless the outgoing one points along π.
                        if (vertex2Next.Angle.AreApproximatelySame(Math.PI / 2))
                        {
                            if (Math.Abs(prev2Vertex.Angle) < Math.PI / 2)
                                bottomPoints.Add(vertex);
                            else
                                topPoints.Add(vertex);
                        }
                        else if (vertex2Next.Angle.AreApproximatelySame(-(Math.PI / 2)))
                        {
                            if (Math.Abs(prev2Vertex.Angle) < Math.PI / 2)
                                bottomPoints.Add(vertex);
                            else
                                topPoints.Add(vertex);
                        }
                        else if (prev2Vertex.Angle.AreApproximatelySame(Math.PI / 2))
                        {
                            if (Math.Abs(vertex2Next.Angle) < Math.PI / 2)
                                bottomPoints.Add(vertex);
                            else
                                topPoints.Add(vertex);
                        }
                        else if (prev2Vertex.Angle.AreApproximatelySame(-(Math.PI / 2)))
                        {
                            if (Math.Abs(vertex2Next.Angle) < Math.PI / 2)
                                bottomPoints.Add(vertex);
                            else
                                topPoints.Add(vertex);
                        }
                        else if (Math.Abs(prev2Vertex.Angle) > (Math.PI / 2))
                        {
                            if (vertex2Next.Angle.AreApproximatelySame(0))
                                bottomPoints.Add(vertex);
                            else
                                topPoints.Add(vertex);
                        }
                        else if (Math.Abs(prev2Vertex.Angle) < (Math.PI / 2))
                        {
                            if (vertex2Next.Angle.AreApproximatelySame(Math.PI))
                                topPoints.Add(vertex);
                            else
                                bottomPoints.Add(vertex);
                        }
                    }
                }
            }
            // LINQ OrderBy is stable, so points with equal X keep their loop order until the swap
            // passes below.
            bottomPoints = bottomPoints.OrderBy(v => v.X).ToList();
            topPoints = topPoints.OrderBy(v => v.X).ToList();
            //Reorder duplicate x points
            for (int i = 0; i < topPoints.Count; i++)
            {
                Point3D point = topPoints[i];
                Point3D prePoint = i == 0 ? null : topPoints[i - 1];
                Point3D pre2Point = i < 2 ? null : topPoints[i - 2];
                // In one left-to-right pass, two points sharing X are swapped when the later one
                // is closer in Y to the point before them. For example, (0,5),(4,8),(4,5) becomes
                // (0,5),(4,5),(4,8). Top points compare X exactly; the bottom pass uses
                // AreApproximatelySame.
                if (prePoint != null && pre2Point != null && point.X == prePoint.X && Math.Abs(pre2Point.Y - prePoint.Y) > Math.Abs(pre2Point.Y - point.Y))
                {
                    Point3D temp = topPoints[i - 1];
                    topPoints[i - 1] = topPoints[i];
                    topPoints[i] = temp;
                }
            }
            for (int i = 0; i < bottomPoints.Count; i++)
            {
                Point3D point = bottomPoints[i];
                Point3D prePoint = i == 0 ? null : bottomPoints[i - 1];
                Point3D pre2Point = i < 2 ? null : bottomPoints[i - 2];
                if (prePoint != null && pre2Point != null && point.X.AreApproximatelySame(prePoint.X) && Math.Abs(pre2Point.Y - prePoint.Y) > Math.Abs(pre2Point.Y - point.Y))
                {
                    Point3D temp = bottomPoints[i - 1];
                    bottomPoints[i - 1] = bottomPoints[i];
                    bottomPoints[i] = temp;
                }
            }
            // This runs only when both lists are non-empty and at least one has two or more
            // points, so the [0] and Last() reads below have data.
            if ((bottomPoints.Count > 1 && topPoints.Count > 0) || (topPoints.Count > 1 && bottomPoints.Count > 0))
            {
                // If the first bottom and first top points are not joined by a segment at angle
                // π/2, the run that starts further right gets the other run's first point
                // prepended. So bottom starting at X=0 and top at X=2 puts the bottom point at the
                // head of top.
                if (!new Vector3D(bottomPoints[0], topPoints[0]).Angle.AreApproximatelySame(Math.PI / 2))
                {
                    if (bottomPoints[0].X > topPoints[0].X)
                        bottomPoints.Insert(0, topPoints[0]);
                    else
                        topPoints.Insert(0, bottomPoints[0]);
                }
                // Same join at the right end: the run that ends further left gets the other run's
                // last point appended.
                if (!new Vector3D(bottomPoints.Last(), topPoints.Last()).Angle.AreApproximatelySame(Math.PI / 2))
                {
                    if (bottomPoints.Last().X > topPoints.Last().X)
                        topPoints.Add(bottomPoints.Last());
                    else
                        bottomPoints.Add(topPoints.Last());
                }
            }
            return (topPoints, bottomPoints);
        }

        /// <summary>
        /// Reads indices 0 to 2 with wrap-around, so it expects exactly three vertices, and it does
        /// not call Regen. The outgoing direction can mark a vertex for one list and the incoming
        /// direction for the other, so a vertex may land in both. It appends to the caller's lists,
        /// so earlier contents count toward the result.
        /// </summary>
        private static bool GetTopBottomPointsForTriangleRegion(List<Point3D> topPoints, List<Point3D> bottomPoints, Region region)
        {
            for (int i = 0; i < region.Vertices.Length; i++)
            {
                Point3D vertex = region.Vertices[i];
                Point3D nextVertex = i == 2 ? region.Vertices[0] : region.Vertices[i + 1];
                Point3D prevVertex = i == 0 ? region.Vertices[2] : region.Vertices[i - 1];
                var prev2VertexAngle = new Vector3D(prevVertex, vertex).Angle;
                var vertex2Next = new Vector3D(vertex, nextVertex).Angle;
                bool pointRefersTop = false;
                bool pointRefersBottom = false;
                if (vertex2Next.AreApproximatelySame(Math.PI / 2) || Math.Abs(vertex2Next) < (Math.PI / 2))
                {
                    pointRefersBottom = true;
                }
                if (vertex2Next.AreApproximatelySame(-(Math.PI / 2)) || Math.Abs(vertex2Next) > (Math.PI / 2))
                {
                    pointRefersTop = true;
                }
                if (!Math.Abs(prev2VertexAngle).AreApproximatelySame(Math.PI / 2) && Math.Abs(prev2VertexAngle) > (Math.PI / 2))
                {
                    pointRefersTop = true;
                }
                else if (!Math.Abs(prev2VertexAngle).AreApproximatelySame(Math.PI / 2) && Math.Abs(prev2VertexAngle) < (Math.PI / 2))
                {
                    pointRefersBottom = true;
                }
                if (pointRefersTop)
                {
                    topPoints.Add(vertex);
                }
                if (pointRefersBottom)
                {
                    bottomPoints.Add(vertex);
                }
            }
            // Returns true only for exactly two points in each list after the additions.
            if (topPoints.Count == 2 && bottomPoints.Count == 2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the receiver unchanged when either run has one point or fewer. It trims copies
        /// through GeneratorHelpers.RemoveIntermediatePointsWithSameVector, so the caller's lists
        /// are not changed by that step. The path runs right-to-left along top, then left-to-right
        /// along bottom.
        /// </summary>
        public static Region CreateRegionFromTopBottomPoints(this Region region, List<Point3D> topPoints, List<Point3D> bottomPoints)
        {
            if (topPoints.Count <= 1 || bottomPoints.Count <= 1)
            {
                return region;
            }
            List<Point3D> newTopPoints = topPoints.ToList();
            GeneratorHelpers.RemoveIntermediatePointsWithSameVector(newTopPoints);
            List<Point3D> newBottomPoints = bottomPoints.ToList();
            GeneratorHelpers.RemoveIntermediatePointsWithSameVector(newBottomPoints);
            List<Point3D> regionPoints = new();
            newTopPoints.Reverse();
            // Starts at the last point of the untrimmed bottom run, so the loop ends where it
            // began when the trimmed bottom run still ends at that point.
            regionPoints.Add(bottomPoints.Last());
            foreach (var tP in newTopPoints)
            {
                regionPoints.Add(tP);
            }
            foreach (var bP in newBottomPoints)
            {
                regionPoints.Add(bP);
            }
            return new Region(new LinearPath(regionPoints));
        }

        /// <summary>
        /// Reverses the right edge, then adds the left edge, and repeats the first reversed right
        /// point at the end to close the path. With one point or fewer in either list, the region
        /// comes back unchanged.
        /// </summary>
        /// <summary>
        /// The same, called on a fragment's region with the region to come back unchanged when an
        /// edge has one point or fewer.
        /// </summary>
        public static Region CreateRegionFromLeftRightPoints(this Region current, Region region, List<Point3D> leftPoints, List<Point3D> rightPoints)
            => region.CreateRegionFromLeftRightPoints(leftPoints, rightPoints);

        /// <summary>
        /// The receiver is ignored; the work is done on the region argument, which is also what
        /// comes back unchanged for short runs.
        /// </summary>
        public static Region CreateRegionFromTopBottomPoints(this Region current, Region region, List<Point3D> topPoints, List<Point3D> bottomPoints)
            => region.CreateRegionFromTopBottomPoints(topPoints, bottomPoints);

        /// <summary>
        /// Works on copies, so reversing the right run leaves the caller's list untouched. Two
        /// right points and three left points give a path of six points.
        /// </summary>
        public static Region CreateRegionFromLeftRightPoints(this Region region, List<Point3D> leftPoints, List<Point3D> rightPoints)
        {
            if (leftPoints.Count <= 1 || rightPoints.Count <= 1)
            {
                return region;
            }
            List<Point3D> newLeftPoints = leftPoints.ToList();
            List<Point3D> newRightPoints = rightPoints.ToList();
            List<Point3D> regionPoints = new();
            newRightPoints.Reverse();
            foreach (var rP in newRightPoints)
            {
                regionPoints.Add(rP);
            }
            foreach (var lP in newLeftPoints)
            {
                regionPoints.Add(lP);
            }
            // This point is the right run's original last point, repeated to close the loop.
            regionPoints.Add(newRightPoints.First());
            return new Region(new LinearPath(regionPoints));
        }
        
        /// <summary>
        /// Regenerates only when Vertices is null, so an already populated array is used as it is.
        /// An empty array makes LINQ Min throw InvalidOperationException; the other three helpers
        /// share both behaviours.
        /// </summary>
        public static double GetMinX(this Region region)
        {
            if (region.Vertices == null)
                region.Regen(0.01);
            return region.Vertices.Min(v => v.X);
        }
        public static double GetMaxX(this Region region)
        {
            if (region.Vertices == null)
                region.Regen(0.01);
            return region.Vertices.Max(v => v.X);
        }
        public static double GetMinY(this Region region)
        {
            if (region.Vertices == null)
                region.Regen(0.01);
            return region.Vertices.Min(v => v.Y);
        }
        public static double GetMaxY(this Region region)
        {
            if (region.Vertices == null)
                region.Regen(0.01);
            return region.Vertices.Max(v => v.Y);
        }
    }
}
