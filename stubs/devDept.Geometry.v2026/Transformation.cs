// Stand-in for devDept Eyeshot 2026 geometry (devDept.Geometry): only the members this tree calls, with
// real maths. A 4x4 matrix acting on column vectors; a * b applies b first, then a.
namespace devDept.Geometry
{
    public class Transformation : ICloneable
    {
        // Row-major 4x4.
        protected double[,] Matrix = Identity();

        /// <summary>The identity.</summary>
        public Transformation() { }

        /// <summary>From a 4x4 matrix (or 16 values by row); <paramref name="byRow"/> false reads them by column.</summary>
        public Transformation(double[,] matrix) => Matrix = (double[,])matrix.Clone();

        public Transformation(double[] matrix, bool byRow)
        {
            for (var r = 0; r < 4; r++)
                for (var c = 0; c < 4; c++)
                    Matrix[r, c] = byRow ? matrix[r * 4 + c] : matrix[c * 4 + r];
        }

        public Transformation(double[,] matrix, bool byRow)
        {
            for (var r = 0; r < 4; r++)
                for (var c = 0; c < 4; c++)
                    Matrix[r, c] = byRow ? matrix[r, c] : matrix[c, r];
        }

        private static double[,] Identity()
        {
            var m = new double[4, 4];
            for (var i = 0; i < 4; i++) m[i, i] = 1;
            return m;
        }

        public double this[int row, int column]
        {
            get => Matrix[row, column];
            set => Matrix[row, column] = value;
        }

        /// <summary>The 16 values, row by row.</summary>
        public double[] MatrixAsVectorByRow
        {
            get
            {
                var v = new double[16];
                for (var r = 0; r < 4; r++)
                    for (var c = 0; c < 4; c++)
                        v[r * 4 + c] = Matrix[r, c];
                return v;
            }
        }

        /// <summary>Makes this a translation by the vector.</summary>
        public void Translation(Vector3D delta) => Translation(delta.X, delta.Y, delta.Z);

        /// <summary>Makes this a translation by (dx, dy, dz).</summary>
        public void Translation(double dx, double dy, double dz)
        {
            Matrix = Identity();
            Matrix[0, 3] = dx;
            Matrix[1, 3] = dy;
            Matrix[2, 3] = dz;
        }

        /// <summary>Makes this a rotation by <paramref name="angleInRadians"/> about an axis through the origin.</summary>
        public void Rotation(double angleInRadians, Vector3D axis) => Rotation(angleInRadians, axis, Point3D.Origin);

        /// <summary>Makes this a rotation by <paramref name="angleInRadians"/> about an axis through <paramref name="center"/>.</summary>
        public void Rotation(double angleInRadians, Vector3D axis, Point3D center)
        {
            var u = (Vector3D)axis.Clone();
            u.Normalize();
            double c = Math.Cos(angleInRadians), s = Math.Sin(angleInRadians), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            var m = Identity();
            m[0, 0] = t * x * x + c; m[0, 1] = t * x * y - s * z; m[0, 2] = t * x * z + s * y;
            m[1, 0] = t * x * y + s * z; m[1, 1] = t * y * y + c; m[1, 2] = t * y * z - s * x;
            m[2, 0] = t * x * z - s * y; m[2, 1] = t * y * z + s * x; m[2, 2] = t * z * z + c;
            // Rotation about a centre: move the centre to the origin, rotate, move back.
            for (var r = 0; r < 3; r++)
                m[r, 3] = new[] { center.X, center.Y, center.Z }[r] - (m[r, 0] * center.X + m[r, 1] * center.Y + m[r, 2] * center.Z);
            for (var r = 0; r < 3; r++)
                for (var k = 0; k < 3; k++)
                    if (Math.Abs(m[r, k]) < 1e-15) m[r, k] = 0;
            Matrix = m;
        }

        /// <summary>Makes this a scaling about the origin.</summary>
        public void Scaling(double sx, double sy, double sz)
        {
            Matrix = Identity();
            Matrix[0, 0] = sx; Matrix[1, 1] = sy; Matrix[2, 2] = sz;
        }

        public static Transformation CreateIdentity() => new();

        public static Transformation CreateTranslation(double dx, double dy, double dz)
        {
            var t = new Transformation();
            t.Translation(dx, dy, dz);
            return t;
        }

        public static Transformation CreateTranslation(Vector3D delta) => CreateTranslation(delta.X, delta.Y, delta.Z);

        public static Transformation CreateRotation(double angleInRadians, Vector3D axis)
        {
            var t = new Transformation();
            t.Rotation(angleInRadians, axis);
            return t;
        }

        public static Transformation CreateRotation(double angleInRadians, Vector3D axis, Point3D center)
        {
            var t = new Transformation();
            t.Rotation(angleInRadians, axis, center);
            return t;
        }

        internal (double x, double y, double z) Apply(double x, double y, double z)
        {
            var w = Matrix[3, 0] * x + Matrix[3, 1] * y + Matrix[3, 2] * z + Matrix[3, 3];
            if (w == 0) w = 1;
            return ((Matrix[0, 0] * x + Matrix[0, 1] * y + Matrix[0, 2] * z + Matrix[0, 3]) / w,
                    (Matrix[1, 0] * x + Matrix[1, 1] * y + Matrix[1, 2] * z + Matrix[1, 3]) / w,
                    (Matrix[2, 0] * x + Matrix[2, 1] * y + Matrix[2, 2] * z + Matrix[2, 3]) / w);
        }

        internal (double x, double y, double z) ApplyToVector(double x, double y, double z)
            => (Matrix[0, 0] * x + Matrix[0, 1] * y + Matrix[0, 2] * z,
                Matrix[1, 0] * x + Matrix[1, 1] * y + Matrix[1, 2] * z,
                Matrix[2, 0] * x + Matrix[2, 1] * y + Matrix[2, 2] * z);

        /// <summary>The transformation that applies <paramref name="b"/> first, then <paramref name="a"/>.</summary>
        public static Transformation operator *(Transformation a, Transformation b)
        {
            var result = new Transformation();
            for (var r = 0; r < 4; r++)
                for (var c = 0; c < 4; c++)
                {
                    double sum = 0;
                    for (var k = 0; k < 4; k++) sum += a.Matrix[r, k] * b.Matrix[k, c];
                    result.Matrix[r, c] = sum;
                }
            return result;
        }

        /// <summary>The point moved by the transformation (a new point).</summary>
        public static Point3D operator *(Transformation t, Point3D p)
        {
            var r = t.Apply(p.X, p.Y, p.Z);
            return new Point3D(r.x, r.y, r.z);
        }

        /// <summary>The vector turned by the transformation (a new vector; translation does not apply).</summary>
        public static Vector3D operator *(Transformation t, Vector3D v)
        {
            var r = t.ApplyToVector(v.X, v.Y, v.Z);
            return new Vector3D(r.x, r.y, r.z);
        }

        public Point3D Transform(Point3D p) => this * p;

        public virtual object Clone() => new Transformation(Matrix);

        /// <summary>Whether the transformation turns: its 3x3 part has terms off the diagonal.</summary>
        public bool HasRotation
        {
            get
            {
                for (var r = 0; r < 3; r++)
                    for (var c = 0; c < 3; c++)
                        if (r != c && Math.Abs(Matrix[r, c]) > 1e-12) return true;
                return false;
            }
        }
    }

    /// <summary>A translation.</summary>
    public class Translation : Transformation
    {
        public Translation(double dx, double dy, double dz = 0) => Translation(dx, dy, dz);
        public Translation(Vector3D delta) => Translation(delta);
    }

    /// <summary>A rotation about an axis through the origin or a centre.</summary>
    public class Rotation : Transformation
    {
        public Rotation(double angleInRadians, Vector3D axis) => Rotation(angleInRadians, axis);
        public Rotation(double angleInRadians, Vector3D axis, Point3D center) => Rotation(angleInRadians, axis, center);
    }

    /// <summary>A plane given by an origin and two axes.</summary>
    public class Plane : ICloneable
    {
        public Point3D Origin { get; set; }
        public Vector3D AxisX { get; set; }
        public Vector3D AxisY { get; set; }
        public Vector3D AxisZ { get; set; }

        public Plane() : this(new Point3D(), Vector3D.AxisX, Vector3D.AxisY) { }

        public Plane(Point3D origin, Vector3D xAxis, Vector3D yAxis)
        {
            Origin = origin;
            AxisX = (Vector3D)xAxis.Clone(); AxisX.Normalize();
            AxisY = (Vector3D)yAxis.Clone(); AxisY.Normalize();
            AxisZ = Vector3D.Cross(AxisX, AxisY); AxisZ.Normalize();
        }

        /// <summary>The plane through <paramref name="origin"/> with <paramref name="normal"/> as its Z axis.</summary>
        public Plane(Point3D origin, Vector3D normal)
        {
            Origin = origin;
            AxisZ = (Vector3D)normal.Clone(); AxisZ.Normalize();
            var helper = Math.Abs(AxisZ.Z) < 0.9 ? Vector3D.AxisZ : Vector3D.AxisX;
            AxisX = Vector3D.Cross(helper, AxisZ); AxisX.Normalize();
            AxisY = Vector3D.Cross(AxisZ, AxisX); AxisY.Normalize();
        }

        public static Plane XY => new(new Point3D(), Vector3D.AxisX, Vector3D.AxisY);

        public Point3D PointAt(double u, double v)
            => new(Origin.X + AxisX.X * u + AxisY.X * v, Origin.Y + AxisX.Y * u + AxisY.Y * v, Origin.Z + AxisX.Z * u + AxisY.Z * v);

        public Point3D PointAt(Point2D p) => PointAt(p.X, p.Y);

        public virtual object Clone() => new Plane((Point3D)Origin.Clone(), AxisX, AxisY);
    }
}
