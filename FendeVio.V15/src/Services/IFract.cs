/*
 * Measurement helpers for COM that parse a measurement string to a double, truncate, format a
 * decimal as a fraction, and round.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Services
{
    [Guid("071EF2B7-E44B-476F-8144-69B637AC4224")]
    [ComVisible(true)]
    public interface IFract
    {
        double FractStrToDouble(string measurementStr, int decExpX = 0);
        double Trunc(double X);
        /// <summary>
        /// By default feet are not shown and the largest denominator is 64.
        /// </summary>
        string MakeFraction(double DecimalNumber, bool showFeet = false, short LargestDenominator = 64);
        double Round32nd(double value, int precision);
        double RoundToNearestFractionalPrecision(double value, int precision = 0);
    }
}
