// Stand-in for VectorDraw's geometry library: only the members this tree calls.
using System;
using System.Collections.Generic;
using System.Text;

namespace VectorDraw.Geometry
{
    /// <summary>Tolerances used when comparing values.</summary>
    public static class Globals
    {
        public static double DefaultScaleEquality = 1e-9;
        public static double DefaultLinearEquality = 1e-9;
        public static double DefaultPointEquality = 1e-9;
        public static double DefaultPointOnPlaneEquality = 1e-9;
        public static double DefaultBulgeEquality = 1e-9;
        public static double DefaultIntersectEquality = 1e-9;
        public static double DefaultAngularEquality = 1e-9;
        public static double DefaultAreaEquality = 1e-9;
        public static double DefaultTextSizeEquality = 1e-9;
        public static double Default3DMatrixEquality = 1e-9;
        public static double Default2DMatrixEquality = 1e-9;
    }

    /// <summary>A point in drawing units.</summary>
    public class gPoint
    {
        public double x;
        public double y;
        public double z;

        public gPoint()
        {
        }

        /// <summary>A point on the x axis.</summary>
        public gPoint(double x)
        {
            this.x = x;
        }

        public gPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public gPoint(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public gPoint(gPoint other)
        {
            x = other.x;
            y = other.y;
            z = other.z;
        }

        public double Distance2D(gPoint other) => Math.Sqrt((other.x - x) * (other.x - x) + (other.y - y) * (other.y - y));

        public gPoint Clone() => new gPoint(this);

        public override string ToString() => $"{x},{y},{z}";
    }

    /// <summary>A direction.</summary>
    public class Vector : gPoint
    {
        public Vector()
        {
        }

        public Vector(double x, double y, double z) : base(x, y, z)
        {
        }
    }

    /// <summary>A list of points.</summary>
    public class gPoints : List<gPoint>
    {
        public gPoints()
        {
        }

        public gPoints(IEnumerable<gPoint> points) : base(points)
        {
        }

        /// <summary>Repeats the first point at the end, when it is not there already.</summary>
        public void makeClosed()
        {
            if (Count > 1)
            {
                var first = this[0];
                var last = this[Count - 1];
                if (first.x != last.x || first.y != last.y || first.z != last.z)
                    Add(new gPoint(first));
            }
        }
    }

    /// <summary>An axis-aligned box; empty until a point is added.</summary>
    public class Box
    {
        public Box()
        {
            IsEmpty = true;
        }

        public Box(gPoint lowerLeft, gPoint upperRight)
        {
            IsEmpty = true;
            AddPoint(lowerLeft);
            AddPoint(upperRight);
        }

        public bool IsEmpty { get; private set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double Top { get; set; }

        public double ZMin { get; set; }
        public double ZMax { get; set; }

        public double Width => IsEmpty ? 0 : Right - Left;
        public double Height => IsEmpty ? 0 : Top - Bottom;
        public gPoint MidPoint => new gPoint((Left + Right) / 2, (Bottom + Top) / 2);

        public void AddPoint(gPoint point)
        {
            if (IsEmpty)
            {
                Left = Right = point.x;
                Bottom = Top = point.y;
                ZMin = ZMax = point.z;
                IsEmpty = false;
                return;
            }
            Left = Math.Min(Left, point.x);
            Right = Math.Max(Right, point.x);
            Bottom = Math.Min(Bottom, point.y);
            Top = Math.Max(Top, point.y);
            ZMin = Math.Min(ZMin, point.z);
            ZMax = Math.Max(ZMax, point.z);
        }

        public void AddBox(Box box)
        {
            if (box == null || box.IsEmpty)
                return;
            AddPoint(new gPoint(box.Left, box.Bottom, box.ZMin));
            AddPoint(new gPoint(box.Right, box.Top, box.ZMax));
        }
    }

    /// <summary>A 4x4 transformation matrix applied to points (row vector times matrix).</summary>
    public class Matrix
    {
        private double[,] m = Identity();

        public Matrix()
        {
        }

        public Matrix(Matrix other)
        {
            m = (double[,])other.m.Clone();
        }

        private static double[,] Identity()
        {
            var identity = new double[4, 4];
            for (int i = 0; i < 4; i++)
                identity[i, i] = 1;
            return identity;
        }

        public void TranslateMatrix(double dx, double dy, double dz) => Multiply(new[,] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { dx, dy, dz, 1.0 } });

        public void TranslateMatrix(gPoint offset) => TranslateMatrix(offset.x, offset.y, offset.z);

        public void ScaleMatrix(double sx, double sy, double sz) => Multiply(new[,] { { sx, 0, 0, 0 }, { 0, sy, 0, 0 }, { 0, 0, sz, 0 }, { 0, 0, 0, 1.0 } });

        /// <summary>Rotates about the z axis by an angle in radians.</summary>
        public void RotateZMatrix(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            Multiply(new[,] { { c, s, 0, 0 }, { -s, c, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1.0 } });
        }

        private void Multiply(double[,] other)
        {
            var result = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        result[i, j] += m[i, k] * other[k, j];
            m = result;
        }

        /// <summary>Writes the transformed source point into destination.</summary>
        public void TransformPt(gPoint source, gPoint destination)
        {
            var result = Transform(source);
            destination.x = result.x;
            destination.y = result.y;
            destination.z = result.z;
        }

        public gPoint Transform(gPoint p)
        {
            return new gPoint(
                p.x * m[0, 0] + p.y * m[1, 0] + p.z * m[2, 0] + m[3, 0],
                p.x * m[0, 1] + p.y * m[1, 1] + p.z * m[2, 1] + m[3, 1],
                p.x * m[0, 2] + p.y * m[1, 2] + p.z * m[2, 2] + m[3, 2]);
        }
    }

    /// <summary>A list of bytes.</summary>
    public class ByteArray : List<byte>
    {
        public ByteArray()
        {
        }

        public ByteArray(byte[] bytes) : base(bytes)
        {
        }

        public string ToEncodedString(Encoding encoding) => encoding.GetString(ToArray());

        public string ToHexString()
        {
            var sb = new StringBuilder(Count * 2);
            foreach (var b in this)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
    }

    /// <summary>A list of doubles.</summary>
    public class DoubleArray : List<double>
    {
        public DoubleArray(double[] values) : base(values)
        {
        }
    }
}

namespace VectorDraw.Geometry.LUnits
{
    /// <summary>Linear units of a drawing (callers spell some members more than one way).</summary>
    public enum LUnitType
    {
        vdScientific = 1,
        vdDecimal = 2,
        vdEngineering = 3,
        vdArchitectural = 4,
        Architectural = 4,
        ARCHITECTURAL = 4,
        vdFractional = 5
    }

    /// <summary>Which zeros a measurement leaves out.</summary>
    public enum LZeroSuppression
    {
        vdNone = 0
    }

    /// <summary>How fractions are stacked.</summary>
    public enum FractionalTypeEnum
    {
        vdFTEND = 0
    }
}
