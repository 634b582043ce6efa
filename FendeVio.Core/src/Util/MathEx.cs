using System;
using System.Collections.Generic;
using System.Windows;

namespace FendeVio.Core.Util
{
    public static class MathEx
    {
        /// <summary>
        /// Rounds a value to the nearest fraction of 1 / 2^|precision|.
        /// For example, a precision of 0 would round to the nearest integer and a precision of -2 rounds to the nearest quarter (34.3 becomes 34.25)
        /// </summary>
        /// <param name="value">The value to round</param>
        /// <param name="precision">The power of two of the fraction to round the value to; its sign is ignored</param>
        public static double RoundToPrecision(double value, int precision)
        {
            if (value == 0)
                return 0;

            // Math.Round without a mode rounds halves to even, so 2.5 becomes 2 here while every
            // other precision rounds halves away from zero.
            if (precision == 0)
                return Math.Round(value);

            // For example, precision -3 gives div 8, and 34.3 * 8 = 274.4, which rounds to 274,
            // and 274 / 8 = 34.25.
            var div = Math.Abs(Math.Pow(2, Math.Abs(precision)));
            return Math.Round(value * div, MidpointRounding.AwayFromZero) / div;
        }

        /// <summary>
        /// Truncate a double toward zero to an int
        /// </summary>
        public static int Truncate(double value)
        {
            if (value >= 0)
                return (int)Math.Floor(value);
            else
                return (int)Math.Ceiling(value);
        }

        /// <summary>
        /// Rounds a value down to a fraction of 1 / 2^|precision|.
        /// For example, a precision of 0 would round down to the integer and a precision of -2 rounds down to the quarter (34.3 becomes 34.25)
        /// </summary>
        /// <param name="value">The value to round</param>
        /// <param name="precision">The power of two of the fraction to round the value to, can only be 0 or -6 - -1 </param>
        public static double RoundDownToPrecision(double value, int precision)
        {
            // Floor rounds toward negative infinity, so at precision -2 the value -1.3 becomes
            // -1.5 rather than -1.25.
            if (value == 0)
                return 0;

            var divisor = 16d;
            // Because out-of-range values are coerced to -4 here, the switch's default branch
            // cannot be reached.
            if (precision < -6 || precision > 0) // Must be 0 or -1 - -6, default is -4
                precision = -4; // Return a default to handle any saved (to database) values for precision that are different than 0,-1..-6
            switch (precision)
            {
                case 0:
                    {
                        return Math.Floor(value);
                    }
                case -1:
                    {
                        divisor = 2;
                        break;
                    }
                case -2:
                    {
                        divisor = 4;
                        break;
                    }
                case -3:
                    {
                        divisor = 8;
                        break;
                    }
                case -4:
                    {
                        divisor = 16;
                        break;
                    }
                case -5:
                    {
                        divisor = 32;
                        break;
                    }
                case -6:
                    {
                        divisor = 64;
                        break;
                    }
                default:
                    {
                        throw new InvalidOperationException("Invalid precision value passed to Round32nd()");
                    }
            }

            return Math.Floor(value * divisor) / divisor;

        }

        /// <summary>
        /// Rounds to nearest 32nd Inch
        /// </summary>
        /// <param name="value">The value to round</param>
        public static double RoundTo32nd(double value)
        {
            if (value == 0)
                return 0;

            return Math.Round(value * 32, MidpointRounding.AwayFromZero) / 32;
        }

        /// <summary>
        /// Rounds to nearest 64th Inch
        /// </summary>
        /// <param name="value">The value to round</param>
        /// <summary>Imperial sizes snap to a 64th of an inch; metric sizes are rounded to 4 places.</summary>
        public static double RoundTo64th(double value, bool isMetric)
        {
            return isMetric ? RoundToPrecision(value, 4) : RoundTo64th(value);
        }

        public static double RoundTo64th(double value)
        {
            if (value == 0)
                return 0;

            return Math.Round(value * 64, MidpointRounding.AwayFromZero) / 64;
        }

        /// <summary>
        /// Checks if two values differ by less than a 64th of an inch.
        /// </summary>
        /// <param name="a">Double a</param>
        /// <param name="b">Double b</param>
        public static bool AreApproximatelySame(this double a, double b)
        {
            // The bound is strict, so values exactly 1/64 apart count as different.
            return Math.Abs(a - b) < (1.0 / 64.0);
        }

        /// <summary>
        /// Checks if two values differ by at most a 16th of an inch.
        /// </summary>
        public static bool AreWithinASixteenth(double a, double b)
        {
            return Math.Abs(a - b) <= (1.0 / 16.0);
        }

        // Helper to group numbers
        public static IEnumerable<IEnumerable<int>> GroupConsecutiveNumbers(this int[] numbers)
        {
            List<List<int>> segments = new List<List<int>>();
            List<int> segment = new List<int>();
            for (int i = 0; i < numbers.Length; i++)
            {
                segment.Add(numbers[i]);
                if (i + 1 == numbers.Length ||
                numbers[i + 1] != (numbers[i] + 1))
                {
                    segments.Add(segment);
                    segment = new List<int>();
                }
            }
            return segments;
        }
    }

}
