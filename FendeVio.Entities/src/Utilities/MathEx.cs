using System;

namespace FendeVio.Utilities
{
    /// <summary>
    /// Rounding of measurements to fractions of an inch, where a precision of -n means 1 / 2^n.
    /// </summary>
    public static class MathEx
    {
        /// <summary>
        /// Rounds a value to the nearest fraction of 1 / 2^|precision|; precision 0 rounds to the integer.
        /// </summary>
        public static double RoundToPrecision(double value, int precision)
        {
            if (value == 0)
                return 0;

            if (precision == 0)
                return Math.Round(value);

            var div = Math.Pow(2, Math.Abs(precision));
            return Math.Round(value * div, MidpointRounding.AwayFromZero) / div;
        }

        /// <summary>
        /// Truncates toward zero.
        /// </summary>
        public static int Truncate(double value)
        {
            return value >= 0 ? (int)Math.Floor(value) : (int)Math.Ceiling(value);
        }

        /// <summary>
        /// Rounds a value down to a fraction of 1 / 2^|precision|. Precision must be 0 or -1 to -6; any other
        /// (saved) value is taken as -4, sixteenths. It may be called on the value too.
        /// </summary>
        public static double RoundDownToPrecision(this double value, int precision)
        {
            if (value == 0)
                return 0;

            if (precision < -6 || precision > 0)
                precision = -4;

            return Math.Floor(value * Math.Pow(2, -precision)) / Math.Pow(2, -precision);
        }

    }
}
