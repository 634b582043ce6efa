/*
 * Models one piece of a horizontal's back member as a region plus two vertex chains, LeftPoints
 * and RightPoints, split relative to a run direction. The region-based constructors derive both
 * chains through GetLeftRightPoints. That method handles a triangle by its apex and extreme X, and
 * any other polygon by walking its vertices and switching side at edges that run along or against
 * the direction. The point-based constructor works the other way, rebuilding the region from two
 * given chains and taking the direction from their last points. Chains from the region path come
 * back sorted by descending Y, so First is the top and Last the bottom of each side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Util;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;

namespace FendeVio.Core.Metadata
{
    public class MetaHorizontalFragment
    {

        /// <summary>
        /// Same as the next constructor, but leaves ParentHorizontal unset.
        /// </summary>
        public MetaHorizontalFragment(Region region, Vector3D direction, TrianglePointDirection tpd = TrianglePointDirection.NotATriangle)
        {
            Region = region;
            Direction = direction;

            var (leftPoints, rightPoints) = GetLeftRightPoints(region, direction, tpd);
            LeftPoints = leftPoints;
            RightPoints = rightPoints;
            this.TrianglePointDirection = tpd;

        }

        public MetaHorizontalFragment(Region region, Vector3D direction, MetaHorizontal parentHorizontal, TrianglePointDirection tpd = TrianglePointDirection.NotATriangle)
        {
            Region = region;
            Direction = direction;
            ParentHorizontal = parentHorizontal;
            var (leftPoints, rightPoints) = GetLeftRightPoints(region, direction, tpd);
            LeftPoints = leftPoints;
            RightPoints = rightPoints;
            this.TrianglePointDirection = tpd;
        }
        public MetaHorizontalFragment(List<Point3D> leftPoints, List<Point3D> rightPoints)
        {
            this.LeftPoints = leftPoints;
            this.RightPoints = rightPoints;
            // Left points in descending Y, then right points in ascending Y, trace the outline in
            // one turn, and the first left point is added again to close the path. Example: left
            // (0,2),(0,0) and right (10,2),(10,0) give (0,2),(0,0),(10,0),(10,2),(0,2).
            var OrderedLeftPoints = leftPoints.OrderByDescending(p => p.Y);
            var OrderedRightPoints = rightPoints.OrderBy(p => p.Y);
            List<Point3D> polyPoints = new List<Point3D>();

            polyPoints.AddRange(OrderedLeftPoints);
            polyPoints.AddRange(OrderedRightPoints);
            polyPoints.Add(OrderedLeftPoints.First());

            var path = new LinearPath(polyPoints);
            Region = new Region(path);
            // Direction runs from the last left point to the last right point in the order given,
            // not the sorted order; with the lists above it is (10, 0). TrianglePointDirection and
            // ParentHorizontal are not set here.
            Direction = new Vector3D(leftPoints.Last(), rightPoints.Last());
        }

        public MetaHorizontal ParentHorizontal { get; set; }
        public List<Point3D> LeftPoints { get; set; }
        public List<Point3D> RightPoints { get; set; }

        public TrianglePointDirection TrianglePointDirection { get; set; }

        private static Tuple<List<Point3D>, List<Point3D>> GetLeftRightPoints(Region region, Vector3D direction, TrianglePointDirection tpd = TrianglePointDirection.NotATriangle)
        {
            // Vertices are built on demand when the region has not been regenerated yet.
            if (region.Vertices == null)
            {
                region.Regen(0.01);
            }
            // At least three vertices are needed; DetermineStartingSide also reads the
            // second-to-last vertex.
            if (region.Vertices?.Length < 3)
            {
                throw new ArgumentException("region vertices should contain more then 2 points");
            }
            List<Point3D> leftPoints = new List<Point3D>();
            List<Point3D> rightPoints = new List<Point3D>();
            if (tpd != TrianglePointDirection.NotATriangle)
            {
                var polyPoints = region.Vertices.Clone() as Point3D[];
                List<Point3D> points = polyPoints.ToList();
                // For Top the apex is the highest vertex, and for any other triangle value it is
                // the lowest; the sort puts it last, and it is added to both chains.
                if (tpd == TrianglePointDirection.Top)
                {
                    points = points.OrderBy(vertices => vertices.Y).ToList();
                }
                else
                {
                    points = points.OrderByDescending(vertices => vertices.Y).ToList();
                }
                leftPoints.Add(points.Last());
                rightPoints.Add(points.Last());
                points.Remove(points.Last());

                // Of the two vertices left after the apex, the one with the smaller X goes to the
                // left chain and the one with the larger X to the right.
                points = points.OrderBy(v => v.X).ToList();
                leftPoints.Add(points.First());
                rightPoints.Add(points.Last());
            }
            else
            {
                // Seeds the side flag for vertex 0; the loop may override it at each vertex, and
                // otherwise the flag carries over from the previous vertex.
                var startingSide = DetermineStartingSide(region.Vertices, direction);           //Used to define the starting the starting side 
                Vector3D oppsiteDirection = (Vector3D)direction.Clone();
                oppsiteDirection.Reverse();                                                     //used to determine when to switch side based to which vertex the next one is heading towards
                // Example with direction (1,0) and vertices (0,0),(10,0),(10,2),(0,2): (0,0)
                // leaves along the direction, so it goes left; (10,0) is entered along it, so
                // right; (10,2) leaves against it, so right; (0,2) is entered against it, so left.
                // After sorting, left is (0,2),(0,0) and right is (10,2),(10,0).
                for (int i = 0; i < region.Vertices.Length; i++)
                {
                    Point3D prev = i == 0 ? region.Vertices.Last() : region.Vertices[i - 1];    //Getting the point prior to the vertex to help calculate its direction
                    Point3D active = region.Vertices[i];
                    Point3D next = i + 1 < region.Vertices.Count() ? region.Vertices[i + 1] : region.Vertices[0];
                    Vector3D nextVertexDirect = new Vector3D(active, next);                     //direction to the next vertices
                    Vector3D prevVertexDirect = new Vector3D(prev, active);                     //Direction from the previous vertex

                    #region 270pl //if the the angle's of the nextVertexDirection or prevVertexDirect are the same, switch the side
                    //This is being done to match the 270pl logic.
                    //until all glass comands are deprecated the Glass 270pl needs to be upheld to export the correct geomtry in our glass reports


                    bool isSameAngle = MathEx.AreApproximatelySame(nextVertexDirect.Angle, direction.Angle);
                    // The tests against the opposite direction compare absolute angles, so an
                    // angle and its negative count as the same.
                    bool isOppositeAngle = MathEx.AreApproximatelySame(Math.Abs(prevVertexDirect.Angle), Math.Abs(oppsiteDirection.Angle));
                    if (isSameAngle || isOppositeAngle)
                    {
                        startingSide = true;
                    }
                    else
                    {
                        bool isOppsiteAngle = MathEx.AreApproximatelySame(Math.Abs(nextVertexDirect.Angle), Math.Abs(oppsiteDirection.Angle));
                        bool isSameAngle2 = MathEx.AreApproximatelySame(prevVertexDirect.Angle, direction.Angle);
                        if (isOppsiteAngle || isSameAngle2)
                        {
                            startingSide = false;
                        }
                    }
                    #endregion

                    // In a three-vertex region, a vertex whose incoming and outgoing edges both
                    // differ from the direction is the apex; it joins both chains whatever the
                    // side flag says.
                    if (region.Vertices.Length == 3 && !MathEx.AreApproximatelySame(nextVertexDirect.Angle, direction.Angle) && !MathEx.AreApproximatelySame(prevVertexDirect.Angle, direction.Angle))
                    {
                        leftPoints.Add(active);
                        rightPoints.Add(active);
                    }
                    else if (startingSide)
                    {
                        leftPoints.Add(active);
                    }
                    else
                    {
                        rightPoints.Add(active);
                    }
                }
            }

            // This sort is what lets callers treat First as the top point and Last as the bottom
            // point of each chain.
            leftPoints = leftPoints.OrderByDescending(p => p.Y).ToList();
            rightPoints = rightPoints.OrderByDescending(p => p.Y).ToList();

            return Tuple.Create(leftPoints, rightPoints);
        }

        /// <summary>
        /// Looks at the edges around vertex 0. If the edge leaving vertex 0 runs along the
        /// direction, it starts on the left; if the edge into vertex 0, or the edge before that,
        /// does, it starts on the right. When none of these match, it defaults to left.
        /// </summary>
        static bool DetermineStartingSide(Point3D[] vertices, Vector3D direction)
        {
            var verticesCount = vertices.Length;
            var tempPrev = vertices[verticesCount - 2];
            var prev = vertices[verticesCount - 1];
            var active = vertices[0];
            var next = vertices[1];

            var v = new Vector3D(active, next);  // Getting the direction of Next vertex
            var v1 = new Vector3D(prev, active); // Getting the direction of prev vertex
            var v2 = new Vector3D(tempPrev, prev);
            if (MathEx.AreApproximatelySame(direction.Angle, v.Angle))
            {
                return (true);
            }
            else if (MathEx.AreApproximatelySame(direction.Angle, v1.Angle))
            {
                return (false);
            }
            else if (MathEx.AreApproximatelySame(direction.Angle, v2.Angle))
            {
                return (false);
            }

            return (true);
        }
        public Region Region { get; set; }
        public Vector3D Direction { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays 0 until assigned.
        /// </summary>
        public int FragmentIndex{ get; set; }
    }

}
