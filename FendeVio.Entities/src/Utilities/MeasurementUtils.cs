using System;

namespace FendeVio.Utilities
{
    /// <summary>
    /// Writes inches as fraction text, the way measurements are shown and printed: 2.5 gives
    /// 2 1/2", and with showFeet 14.5 gives 1'-2 1/2" and 24 gives 2'.
    /// </summary>
    public static class MeasurementUtils
    {
        /// <summary>
        /// The fraction is reduced and at most 1/largestDenominator fine. With roundToNearest the
        /// value is rounded to the nearest such fraction (2.999 at 64 gives 3"), else it is
        /// truncated (2 63/64").
        /// </summary>
        public static string ToFraction(double value, bool showFeet, short largestDenominator, bool roundToNearest)
        {
            if (largestDenominator < 1 || largestDenominator > 64)
                throw new ArgumentException("Denominator must be between 1 and 64", nameof(largestDenominator));

            var sign = value < 0 ? "-" : "";
            var scaled = Math.Abs(value) * largestDenominator;
            var units = (long)(roundToNearest ? Math.Round(scaled, MidpointRounding.AwayFromZero) : Math.Floor(scaled));
            if (units == 0)
                return "0\"";

            var inches = units / largestDenominator;
            var numerator = units % largestDenominator;
            var denominator = (long)largestDenominator;
            if (numerator > 0)
            {
                var a = denominator;
                var b = numerator;
                while (b != 0)
                {
                    var t = a % b;
                    a = b;
                    b = t;
                }
                numerator /= a;
                denominator /= a;
            }
            var fraction = numerator > 0 ? numerator + "/" + denominator : "";

            var text = "";
            if (showFeet && inches >= 12)
            {
                text = (inches / 12) + "'";
                inches %= 12;
                if (inches == 0 && fraction.Length == 0)
                    return sign + text;
                text += "-";
            }
            if (inches > 0)
                text += inches + (fraction.Length > 0 ? " " : "");
            return sign + text + fraction + "\"";
        }
    }
}
