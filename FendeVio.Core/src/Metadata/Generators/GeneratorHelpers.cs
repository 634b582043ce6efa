/*
 * Geometry helpers for the metadata generators. They find a framing system's default assembly of a
 * given type, compute tilted lengths, and translate points in place along angles. They also offset
 * closed regions and paths by a separate margin per side, and prune collinear or repeated points.
 * ExpandPoints is built on GetDirectionLength and TransformPointOnAngleAxis, and
 * ExpandPointsForLinearPath wraps ExpandPoints.
 */
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using System;
using System.Collections.Generic;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Point = devDept.Geometry.Point3D;
using System.Linq;

namespace FendeVio.Core.Metadata.Generators
{
    public class GeneratorHelpers
    {
        /// <summary>
        /// Returns the assembly of the given type whose Order is 0. If none exists, a fresh one
        /// from AssemblyFactory is returned with profile 0 for a caulk joint or the system profile
        /// otherwise. That fresh assembly is not added to the system's assemblies.
        /// </summary>
        public FramingSystemComponent GetDefaultAssemblyByType(FramingSystem framingSystem, AssemblyType assemblyType)
        {
            FramingSystemComponent component = framingSystem.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0);

            if (component == null)
            {
                component = (FramingSystemComponent)AssemblyFactory.Create(assemblyType);

                if (assemblyType == AssemblyType.CaulkJoint)
                {
                    //Default caulking should always be 0
                    component.Profile = 0;
                }
                else
                {
                    component.Profile = framingSystem.Profile;
                }
            }

            return component;
        }

        /// <summary>
        /// Divides length by the cosine of the angle of the vector from point1 to point2, so length
        /// 2 at 60 degrees gives 4. Unlike the vector overload, it has no special case for a
        /// vertical angle.
        /// </summary>
        public static double GetVerticalShiftLengthFromTwoPoints(double length, Point point1, Point point2)
        {
            Vector3D vector = new Vector3D(point1, point2);

            double dividend = Math.Cos(vector.Angle);

            return length / dividend;
        }

        public static double GetVerticalShiftLengthFromVector(double length, double angle)
        {
            // At a vertical angle the cosine is near zero, so the length is returned unchanged.
            if (MathEx.AreApproximatelySame(angle, Math.PI / 2))
            {
                return length;
            }

            var dividend = Math.Cos(angle);
            return length / dividend;
        }

        /// <summary>
        /// alpha is half of what remains of pi after both absolute vector angles are taken away.
        /// The point moves by length / sin(alpha) at vector1's angle minus alpha. Example: two
        /// horizontal vectors give alpha pi/2, a shift equal to length, and direction -pi/2,
        /// straight down.
        /// </summary>
        public static void TransformPointDownFromTwoVectors(double length, Vector3D vector1, Vector3D vector2, Point pointToTransform)
        {
            double alpha = (Math.PI - (Math.Abs(vector1.Angle) + Math.Abs(vector2.Angle))) / 2;
            double hypotenuse = length / Math.Sin(alpha);

            double heightAngle = vector1.Angle - alpha;

            Vector3D dirV = new Vector3D(Math.Cos(heightAngle), Math.Sin(heightAngle));
            dirV.Length = hypotenuse;

            Transformation t = new Transformation();
            t.Translation(dirV);

            pointToTransform.TransformBy(t);
        }

        /// <summary>
        /// Mirrors the downward version but moves at |alpha + vector1 angle|. Two horizontal
        /// vectors give direction pi/2, straight up by length.
        /// </summary>
        public static void TransformPointUpFromTwoVectors(double length, Vector3D vector1, Vector3D vector2, Point pointToTransform)
        {
            double alpha = (Math.PI - (Math.Abs(vector1.Angle) + Math.Abs(vector2.Angle))) / 2;
            double hypotenuse = length / Math.Sin(alpha);

            double heightAngle = Math.Abs(alpha + vector1.Angle);

            Vector3D dirV = new Vector3D(Math.Cos(heightAngle), Math.Sin(heightAngle));
            dirV.Length = hypotenuse;

            Transformation t = new Transformation();
            t.Translation(dirV);

            pointToTransform.TransformBy(t);
        }

        /// <summary>
        /// Translates the point in place by lengthToTransform along the given angle in the XY
        /// plane.
        /// </summary>
        public static void TransformPointOnAngleAxis(double angle, double lengthToTransform, Point pointToTransform)
        {
            Vector3D dirV = new Vector3D(Math.Cos(angle), Math.Sin(angle));
            dirV.Length = lengthToTransform;

            Transformation t = new Transformation();
            t.Translation(dirV);

            pointToTransform.TransformBy(t);
        }

        /// <summary>
        /// Regenerates the region, then moves each vertex three times. First it moves perpendicular
        /// to the incoming edge by that edge's margin, then along the incoming edge by a tangent
        /// term, then along it again by the outgoing edge's margin over a cosine term. Example: in
        /// a counterclockwise rectangle, corner (10,0) lies between the bottom edge and the right
        /// edge. The tangent term there is 0, so the corner moves to (10 + right, -bottom).
        /// </summary>
        public static Region ExpandPoints(Region region, double top, double bottom, double left, double right,
                                            List<Circle> developerCircles)
        {
            region.Regen(0.01);

            Point[] vertices = region.Vertices;
            List<Point> expandedPoints = new List<Point>();

            for (int i = 0; i < region.Vertices.Length; i++)
            {
                Point member1 = (Point)vertices[i].Clone();

                // Indices wrap around. The first vertex's incoming edge starts at the last vertex,
                // and the last vertex's outgoing edge ends at the first.
                Vector3D prevVec = i > 0 ? new Vector3D(vertices[i - 1], vertices[i]) :
                    new Vector3D(vertices[vertices.Length - 1], vertices[i]);

                Vector3D nextVec = i < vertices.Length - 1 ? new Vector3D(vertices[i], vertices[i + 1]) :
                    new Vector3D(vertices[i], vertices[0]);

                double prevDirLength = GetDirectionLength(prevVec, top, bottom, left, right);
                double nextDirLength = GetDirectionLength(nextVec, top, bottom, left, right);

                // The incoming edge turned a quarter turn clockwise, which points outward for a
                // counterclockwise outline.
                Vector3D directionVector = new Vector3D(prevVec.Y, -prevVec.X);

                TransformPointOnAngleAxis(directionVector.Angle, prevDirLength, member1);

                double topOrBottomToVectorAngle = nextVec.Angle - (prevVec.Angle + Math.PI / 2);
                double offsetLength = prevDirLength * Math.Tan(topOrBottomToVectorAngle);

                TransformPointOnAngleAxis(prevVec.Angle, offsetLength, member1);

                double cosAngle = Math.Cos(prevVec.Angle + Math.Abs(nextVec.Angle - Math.PI / 2));
                double nextDirLength2 = nextDirLength / Math.Abs(cosAngle);

                TransformPointOnAngleAxis(prevVec.Angle, nextDirLength2, member1);

                expandedPoints.Add(member1);
            }

            // The first point is appended again to close the path before the region is built.
            expandedPoints.Add(expandedPoints[0]);

            return new Region(new LinearPath(expandedPoints));
        }

        /// <summary>
        /// Chooses an edge's margin from its direction. Straight up uses right, straight down uses
        /// left, leftward edges (|angle| &gt; pi/2) use top, and all others use bottom. On a
        /// counterclockwise outline these are the right, left, top and bottom sides.
        /// </summary>
        private static double GetDirectionLength(Vector3D direction, double top, double bottom, double left, double right)
        {
            if (MathEx.AreApproximatelySame(direction.Angle, Math.PI / 2))
            {
                return right;
            }

            if (MathEx.AreApproximatelySame(direction.Angle, -Math.PI / 2))
            {
                return left;
            }

            if (Math.Abs(direction.Angle) > Math.PI / 2)
            {
                return top;
            }

            return bottom;
        }

        /// <summary>
        /// Removes intermediate points that have the same vector as the points immediately before and after. 
        /// </summary>
        public static void RemoveIntermediatePointsWithSameVector(IList<Point> points)
        {
            // Checks each point that has neighbours at i-1 and i+1, so the first and last points
            // are never removed. A point is removed when the directions i-1 to i and i to i+1
            // match approximately, or when its X and Y equal either neighbour's. Example:
            // (0,0),(5,0),(10,0) loses (5,0). i steps back after a removal so the point that moves
            // into slot i is checked too.
            for (int i = 0; i < points.Count; i++)
            {
                Point prev = points[i];
                Point current = i + 1 < points.Count ? points[i + 1] : null;
                Point next = i - 1 >= 0 ? points[i - 1] : null;

                if (current != null && next != null)
                {
                    var angle1 = new Vector3D(next, prev).Angle;
                    var angle2 = new Vector3D(prev, current).Angle;

                    if (MathEx.AreApproximatelySame(angle1, angle2))
                    {
                        points.RemoveAt(i);
                        i--;
                    }
                    //Removes duplicates
                    else if (prev.X == current.X && prev.Y == current.Y || prev.X == next.X && prev.Y == next.Y)
                    {
                        points.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
    

        /// <summary>
        /// The closed path offset outward by the margins, edge by edge as <see cref="ExpandPoints"/> offsets a region.
        /// </summary>
        public static LinearPath ExpandPointsForLinearPath(LinearPath path, double top, double bottom, double left, double right)
            => new LinearPath(ExpandPoints(new Region(path), top, bottom, left, right, new List<Circle>()).GetOutline());
    }
}
