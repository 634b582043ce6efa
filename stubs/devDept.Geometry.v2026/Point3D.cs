// Stand-in for devDept Eyeshot 2026 geometry (devDept.Geometry): only the members this tree calls, with
// real maths. Points and vectors are mutable reference types, as the code expects.
namespace devDept.Geometry
{
    public enum linearUnitsType { Unitless, Millimeters, Centimeters, Meters, Kilometers, Inches, Feet, Miles, Microinches, Mils, Yards, Decimal }

    public class Point2D : ICloneable
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2D() { }
        public Point2D(double x, double y) { X = x; Y = y; }
        public static Point2D Origin => new(0, 0);

        public double DistanceTo(Point2D other) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
        public virtual object Clone() => new Point2D(X, Y);

        public static Point2D operator +(Point2D a, Vector2D b) => new(a.X + b.X, a.Y + b.Y);
        public static Point2D operator -(Point2D a, Vector2D b) => new(a.X - b.X, a.Y - b.Y);
        public static Vector2D operator -(Point2D a, Point2D b) => new(a.X - b.X, a.Y - b.Y);
        public static Point2D operator *(Point2D a, double d) => new(a.X * d, a.Y * d);

        public override string ToString() => $"{X}, {Y}";

        public static double Distance(Point2D a, Point2D b) => a.DistanceTo(b);
    }

    /// <summary>A point in space; a 2D point with a Z.</summary>
    public class Point3D : Point2D, IEquatable<Point3D>
    {
        public double Z { get; set; }

        public Point3D() { }
        public Point3D(double x, double y) { X = x; Y = y; }
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3D(double[] coordinates)
        {
            X = coordinates[0];
            Y = coordinates[1];
            Z = coordinates.Length > 2 ? coordinates[2] : 0;
        }

        /// <summary>A new point at the origin (points are mutable, so each call gives its own).</summary>
        public static Point3D Origin => new(0, 0, 0);

        /// <summary>This point as a vector from the origin.</summary>
        public Vector3D AsVector => new(X, Y, Z);

        public double this[int index]
        {
            get => index switch { 0 => X, 1 => Y, 2 => Z, _ => throw new IndexOutOfRangeException() };
            set { switch (index) { case 0: X = value; break; case 1: Y = value; break; case 2: Z = value; break; default: throw new IndexOutOfRangeException(); } }
        }

        public double DistanceTo(Point3D other)
        {
            var dx = X - other.X; var dy = Y - other.Y; var dz = Z - other.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static double Distance(Point3D a, Point3D b) => a.DistanceTo(b);

        public static Point3D MidPoint(Point3D a, Point3D b) => new((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);

        /// <summary>Moves this point by the transformation.</summary>
        public void TransformBy(Transformation transformation)
        {
            var p = transformation.Apply(X, Y, Z);
            X = p.x; Y = p.y; Z = p.z;
        }

        public override object Clone() => new Point3D(X, Y, Z);

        public static Point3D operator +(Point3D a, Point3D b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3D operator +(Point3D a, Vector3D b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3D operator -(Point3D a, Point3D b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3D operator -(Point3D a, Vector3D b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3D operator -(Point3D a) => new(-a.X, -a.Y, -a.Z);
        public static Point3D operator *(Point3D a, double d) => new(a.X * d, a.Y * d, a.Z * d);
        public static Point3D operator *(double d, Point3D a) => new(a.X * d, a.Y * d, a.Z * d);
        public static Point3D operator /(Point3D a, double d) => new(a.X / d, a.Y / d, a.Z / d);

        public bool Equals(Point3D other) => other is not null && X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Point3D p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => $"{X}, {Y}, {Z}";

        /// <summary>A copy of <paramref name="other"/>.</summary>
        public Point3D(Point3D other) : this(other.X, other.Y, other.Z) { }
    }

    public class Vector2D : ICloneable
    {
        public double X;
        public double Y;

        public Vector2D() { }
        public Vector2D(double x, double y) { X = x; Y = y; }
        public Vector2D(Point2D from, Point2D to) { X = to.X - from.X; Y = to.Y - from.Y; }

        public double Length => Math.Sqrt(X * X + Y * Y);
        /// <summary>The angle from the X axis, in radians (-π, π].</summary>
        public double Angle => Math.Atan2(Y, X);

        public void Normalize()
        {
            var length = Length;
            if (length == 0) return;
            X /= length; Y /= length;
        }

        public virtual object Clone() => new Vector2D(X, Y);

        public static Vector2D operator *(Vector2D a, double d) => new(a.X * d, a.Y * d);
        public static Vector2D operator +(Vector2D a, Vector2D b) => new(a.X + b.X, a.Y + b.Y);
        public static Vector2D operator -(Vector2D a, Vector2D b) => new(a.X - b.X, a.Y - b.Y);

        public static Vector2D Subtract(Point2D a, Point2D b) => new(a.X - b.X, a.Y - b.Y);

        public static Vector2D AxisX => new(1, 0);
        public static Vector2D AxisY => new(0, 1);

        /// <summary>The angle (radians, counter-clockwise positive) that turns <paramref name="a"/> onto <paramref name="b"/>.</summary>
        public static double SignedAngleBetween(Vector2D a, Vector2D b) => Math.Atan2(a.X * b.Y - a.Y * b.X, a.X * b.X + a.Y * b.Y);
    }

    public class Vector3D : ICloneable
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3D() { }
        public Vector3D(double x, double y) { X = x; Y = y; }
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3D(Point3D from, Point3D to) { X = to.X - from.X; Y = to.Y - from.Y; Z = to.Z - from.Z; }

        public static Vector3D AxisX => new(1, 0, 0);
        public static Vector3D AxisY => new(0, 1, 0);
        public static Vector3D AxisZ => new(0, 0, 1);
        public static Vector3D Zero => new(0, 0, 0);

        /// <summary>The length; setting it rescales the vector, keeping its direction.</summary>
        public double Length
        {
            get => Math.Sqrt(X * X + Y * Y + Z * Z);
            set
            {
                var length = Length;
                if (length == 0) return;
                var factor = value / length;
                X *= factor; Y *= factor; Z *= factor;
            }
        }

        /// <summary>The angle of the vector's projection on the XY plane from the X axis, in radians (-π, π]
        /// (a -0 Y counts as 0, so a leftward vector is always π).</summary>
        public double Angle => Math.Atan2(Y == 0 ? 0.0 : Y, X);

        public void Normalize()
        {
            var length = Length;
            if (length == 0) return;
            X /= length; Y /= length; Z /= length;
        }

        public void Negate() { X = -X; Y = -Y; Z = -Z; }

        /// <summary>Turns the vector round (same as <see cref="Negate"/>).</summary>
        public void Reverse() => Negate();

        public static Vector3D Cross(Vector3D a, Vector3D b)
            => new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static double Dot(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public void TransformBy(Transformation transformation)
        {
            var v = transformation.ApplyToVector(X, Y, Z);
            X = v.x; Y = v.y; Z = v.z;
        }

        public virtual object Clone() => new Vector3D(X, Y, Z);

        public static Vector3D operator +(Vector3D a, Vector3D b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator -(Vector3D a, Vector3D b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3D operator -(Vector3D a) => new(-a.X, -a.Y, -a.Z);
        public static Vector3D operator *(Vector3D a, double d) => new(a.X * d, a.Y * d, a.Z * d);
        public static Vector3D operator *(double d, Vector3D a) => new(a.X * d, a.Y * d, a.Z * d);
        public static Vector3D operator /(Vector3D a, double d) => new(a.X / d, a.Y / d, a.Z / d);

        public override string ToString() => $"{X}, {Y}, {Z}";

        /// <summary>A screen point as a vector (Z 0).</summary>
        public static implicit operator Vector3D(System.Drawing.Point p) => new(p.X, p.Y, 0);

        /// <summary>The vector's X and Y.</summary>
        public static explicit operator Vector2D(Vector3D v) => new(v.X, v.Y);
    }
}
