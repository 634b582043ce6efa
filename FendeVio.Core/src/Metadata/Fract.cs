using ValvoTec.Controls.Input;

namespace FendeVio.Core.Metadata
{
    /// <summary>
    /// Inch values as fraction text for drawings and reports; the maths is that of
    /// <see cref="MeasurementUtils"/>.
    /// </summary>
    public static class Fract
    {
        /// <summary>Decimal inches as fraction text, e.g. 14.5 gives 14 1/2" (1'-2 1/2" with feet).</summary>
        public static string MakeFraction(double decimalNumber, bool showFeet = false, int largestDenominator = 64)
        {
            return MeasurementUtils.MakeFraction(decimalNumber, showFeet, (short)largestDenominator);
        }

        /// <summary>Floors to a power-of-two fraction: 0 = whole, -1 = halves, down to -5 = 1/32.</summary>
        public static double RoundDownToPrecision(double value, int precision)
        {
            return MeasurementUtils.RoundDownToPrecision(value, precision);
        }
    }
}
