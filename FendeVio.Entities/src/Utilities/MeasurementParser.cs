/*
 * Turns feet-and-inches text into a number of inches in three steps: it strips an optional leading
 * minus, takes everything before a foot mark as feet, then reads the rest as a decimal or as a
 * whole number with a fraction, with an optional inch mark. Numbers go through ParseNumber, which
 * accepts only digits and a decimal point in the invariant culture, so a comma decimal or a second
 * sign throws a FormatException.
 */
using System;
using System.Globalization;

namespace FendeVio.Utilities
{
    /// <summary>
    /// Reads a measurement typed or stored as text into inches: "63.5", "63 1/2", "63-1/2\"", "1/2",
    /// "5'", "5' 3 1/2\"", "5'-3\"", and any of these with a leading minus sign. Text that is none of
    /// these throws a FormatException.
    /// </summary>
    public static class MeasurementParser
    {
        public static double ParseMeasurement(string measurement)
        {
            if (measurement == null)
                throw new ArgumentNullException(nameof(measurement));

            var text = measurement.Trim();
            var sign = 1;
            if (text.StartsWith("-"))
            {
                sign = -1;
                text = text.Substring(1).Trim();
            }
            if (text.Length == 0)
                throw new FormatException($"The measurement \"{measurement}\" is not a valid format.");

            double feet = 0;
            var feetMark = text.IndexOf('\'');
            if (feetMark >= 0)
            {
                feet = ParseNumber(text.Substring(0, feetMark), measurement);
                // Any dash or spaces between the foot mark and the inches are dropped, so 5'-3"
                // leaves 3" here.
                text = text.Substring(feetMark + 1).Trim().TrimStart('-').Trim();
            }

            text = text.Trim();
            if (text.EndsWith("\""))
                text = text.Substring(0, text.Length - 1).Trim();

            double inches = 0;
            if (text.Length > 0)
            {
                if (text.Contains("/"))
                {
                    // Splitting on spaces and dashes gives at most a whole part and a fraction: 63
                    // 1/2 gives 63 and 1/2, so 63 + 0.5 = 63.5. Three parts, or a last part that
                    // isn't a/b, throw.
                    var parts = text.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 2)
                        throw new FormatException($"The measurement \"{measurement}\" is not a valid format.");
                    var fraction = parts[parts.Length - 1].Split('/');
                    if (fraction.Length != 2)
                        throw new FormatException($"The measurement \"{measurement}\" is not a valid format.");
                    var denominator = ParseNumber(fraction[1], measurement);
                    if (denominator == 0)
                        throw new FormatException($"The measurement \"{measurement}\" has a zero denominator.");
                    inches = ParseNumber(fraction[0], measurement) / denominator;
                    if (parts.Length == 2)
                        inches += ParseNumber(parts[0], measurement);
                }
                else
                {
                    inches = ParseNumber(text, measurement);
                }
            }
            else if (feetMark < 0)
            {
                // If nothing is left and there was no foot mark, there is no number at all. With a
                // foot mark, 5' is accepted as 5 feet = 60 inches.
                throw new FormatException($"The measurement \"{measurement}\" is not a valid format.");
            }

            // The sign covers feet and inches together: -5' 3 1/2" gives -(60 + 3.5) = -63.5.
            return sign * (feet * 12 + inches);
        }

        private static double ParseNumber(string text, string measurement)
        {
            if (!double.TryParse(text.Trim(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value))
                throw new FormatException($"The measurement \"{measurement}\" is not a valid format.");
            return value;
        }
    }
}
