/*
 * Converts between devDept transformations and a 16-value row-major array for storage, where
 * identity is stored as null. Rotate and flip helpers each left-multiply a rotation onto the
 * current transform, so each new step is composed onto the earlier ones. The remaining methods
 * read a transform's XY behaviour for 2D use: a WPF render matrix, the profile's on-screen axes
 * and its swapped or unswapped size.
 */
using System;
using System.Windows.Media;
using devDept.Geometry;
using FendeVio.Core.Processing;
using WpfMatrix = System.Windows.Media.Matrix;

namespace FendeVio.Core.Fabrication
{
    /// <summary>
    /// Composes fabrication transforms; each operation applies onto the current transformation.
    /// </summary>
    public static class FabricationTransformHelper
    {
        public static Transformation GetTransformation(double[] matrix)
        {
            // Null or wrong-length input reads back as identity, which matches ToStorageMatrix
            // returning null for identity.
            if (matrix == null || matrix.Length != 16)
                return Transformation.CreateIdentity();

            // Stored matrices are row-major.
            return new Transformation(matrix, true);
        }

        public static double[] ToStorageMatrix(Transformation transformation)
        {
            double[] values = transformation.MatrixAsVectorByRow;
            // Within 1e-10 of identity returns null; otherwise Clone gives the caller its own
            // array.
            return IsIdentityMatrix(values) ? null : (double[])values.Clone();
        }

        public static Transformation ApplyRotate90Clockwise(Transformation current)
        {
            // A negative angle about Z turns clockwise when looking down from +Z: (1, 0, 0) goes
            // to (0, -1, 0).
            return Transformation.CreateRotation(-Math.PI / 2.0, Vector3D.AxisZ) * current;
        }

        public static Transformation ApplyRotate90CounterClockwise(Transformation current)
        {
            return Transformation.CreateRotation(Math.PI / 2.0, Vector3D.AxisZ) * current;
        }

        public static Transformation ApplyFlipX(Transformation current)
        {
            // A half turn about Y maps (x, y, z) to (-x, y, -z), mirroring X in plan.
            return Transformation.CreateRotation(Math.PI, Vector3D.AxisY) * current;
        }

        public static Transformation ApplyFlipY(Transformation current)
        {
            // A half turn about X maps (x, y, z) to (x, -y, -z), mirroring Y in plan.
            return Transformation.CreateRotation(Math.PI, Vector3D.AxisX) * current;
        }

        public static Transform ToWpfRenderTransform(Transformation transformation)
        {
            double[] v = transformation.MatrixAsVectorByRow;
            // Uses only the upper-left 2×2 block (row-major indices 0, 1, 4, 5); translation and Z
            // are dropped.
            return new MatrixTransform(new WpfMatrix(v[0], v[1], v[4], v[5], 0, 0));
        }

        public static void GetOrientedProfileAxes(
            Transformation fabricationTransform,
            out Vector3D right,
            out Vector3D up)
        {
            right = fabricationTransform * Vector3D.AxisX;
            up = fabricationTransform * Vector3D.AxisY;
        }

        public static (double sizeX, double sizeY) GetOrientedProfileSize(
            Transformation fabricationTransform,
            double defaultSizeX,
            double defaultSizeY)
        {
            GetOrientedProfileAxes(fabricationTransform, out Vector3D right, out _);

            // When the transformed X axis points more along Y, the profile is turned a quarter, so
            // sizes swap: defaults (800, 50) after a 90° turn give (50, 800). Ties keep the
            // original order.
            if (Math.Abs(right.Y) > Math.Abs(right.X))
            {
                return (Math.Abs(defaultSizeY), Math.Abs(defaultSizeX));
            }

            return (Math.Abs(defaultSizeX), Math.Abs(defaultSizeY));
        }

        private static bool IsIdentityMatrix(double[] matrix)
        {
            if (matrix.Length != 16)
                return false;

            // Index i is row i / 4, column i % 4, so only indices 0, 5, 10 and 15 must be 1.
            for (int i = 0; i < 16; i++)
            {
                int row = i / 4;
                int column = i % 4;
                double expected = row == column ? 1.0 : 0.0;
                if (Math.Abs(matrix[i] - expected) > 1e-10)
                    return false;
            }

            return true;
        }
    }
}
