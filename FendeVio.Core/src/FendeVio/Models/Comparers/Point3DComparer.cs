/*
 * Compares devDept Point3D values with a per-axis tolerance, so that points differing only by tiny
 * floating-point amounts count as equal.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace FendeVio.Models.Comparers
{
    public class Point3DComparer : IEqualityComparer<Point3D>
    {
        public const double EPSILON = 0.00001;

        public const int ROUND_PRECISION = 5;

        public bool Equals(Point3D p1, Point3D p2)
        {
            // Each axis must differ by strictly less than EPSILON; a difference of exactly 0.00001
            // on any axis makes the points unequal.
            if (Math.Abs(p1.X - p2.X) < EPSILON &&
                Math.Abs(p1.Y - p2.Y) < EPSILON &&
                Math.Abs(p1.Z - p2.Z) < EPSILON)
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(Point3D point)
        {
            if (point == null)
            {
                return 0;
            }
            // Each coordinate is rounded to five decimals, matching EPSILON, before hashing, and
            // the three hashes are combined with XOR; a null point hashes to 0.
            int hashProductName = Math.Round(point.X, ROUND_PRECISION).GetHashCode();
            int hashProductCode = Math.Round(point.Y, ROUND_PRECISION).GetHashCode();
            int hashProductCodeK = Math.Round(point.Z, ROUND_PRECISION).GetHashCode();

            return hashProductName ^ hashProductCode ^ hashProductCodeK;
        }
    }
}
