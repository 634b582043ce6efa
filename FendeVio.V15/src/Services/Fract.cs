/*
 * Provides COM-visible measurement helpers that pass their work to MeasurementParser, MathEx and
 * MeasurementUtils: parsing measurement strings, sign, truncation, rounding and formatting values
 * as fractions.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Utilities;

namespace FendeVio.Services
{
    [Guid("b6efdc8f-184d-4b5e-b114-64235d531bc9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class Fract : IFract
    {
        public double FractStrToDouble(string measurementStr, int decExpX = 0)
        {
            return MeasurementParser.ParseMeasurement(measurementStr);
        }

        public int Sign(double x)
        {
            // Math.Sign returns -1, 0 or 1, and throws ArithmeticException for NaN.
            return Math.Sign(x);
        }

        public double Trunc(double x)
        {
            return MathEx.Truncate(x);
        }

        public double RoundToNearestFractionalPrecision(double value, int precision = 0)
        {
            return MathEx.RoundToPrecision(value, precision);
        }

        public string MakeFraction(double DecimalNumber, bool showFeet = false, short LargestDenominator = 64)
        {
            return MeasurementUtils.ToFraction(DecimalNumber, showFeet, LargestDenominator, true);
        }

        /// <summary>
        /// Rounds down through MathEx.RoundDownToPrecision using the precision the caller passes
        /// in.
        /// </summary>
        public double Round32nd(double value, int precision)
        {
            return MathEx.RoundDownToPrecision(value, precision);
        }
    }
}
