// Stand-in for devDept Eyeshot 2026 geometry (devDept.Geometry): sizes and unit conversion the shop
// drawings call, with real arithmetic.
namespace devDept.Geometry
{
    /// <summary>The size of a box along X, Y and Z.</summary>
    public class Size3D
    {
        public Size3D() { }
        public Size3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static implicit operator Size3D(Vector3D v) => new(v.X, v.Y, v.Z);
        public static implicit operator Point3D(Size3D s) => new(s.X, s.Y, s.Z);
        public static Size3D operator *(Size3D s, double d) => new(s.X * d, s.Y * d, s.Z * d);
        public static Size3D operator /(Size3D s, double d) => new(s.X / d, s.Y / d, s.Z / d);
    }

    public static class Utility
    {
        /// <summary>The factor that turns a length in <paramref name="from"/> units into <paramref name="to"/> units.</summary>
        public static double GetLinearUnitsConversionFactor(linearUnitsType from, linearUnitsType to)
            => IsUnitless(from) || IsUnitless(to) ? 1 : MillimetersPer(from) / MillimetersPer(to);

        private static bool IsUnitless(linearUnitsType units) => units is linearUnitsType.Unitless or linearUnitsType.Decimal;

        private static double MillimetersPer(linearUnitsType units) => units switch
        {
            linearUnitsType.Millimeters => 1,
            linearUnitsType.Centimeters => 10,
            linearUnitsType.Meters => 1000,
            linearUnitsType.Kilometers => 1_000_000,
            linearUnitsType.Inches => 25.4,
            linearUnitsType.Feet => 304.8,
            linearUnitsType.Yards => 914.4,
            linearUnitsType.Miles => 1_609_344,
            linearUnitsType.Mils => 0.0254,
            linearUnitsType.Microinches => 0.0000254,
            _ => 1,
        };
    }
}
