/*
 * Builds display part numbers from a part number, an optional finish suffix and an optional
 * stock-length suffix. The format is chosen per database file by SetPartNumberFormatForDb. Because
 * it is kept in static fields, it applies to the whole process and must be set before
 * GetFullPartNumber is called.
 */
using System;
using FendeVio.Entities;

namespace FendeVio.Services.Processing
{
    public class ReportHelpers
    {
        private static string stockLengthFormat;
        private static string fullPartNumberFormat;

        public static string GetFullPartNumber(Part part, Finish finish, double stockLength)
        {
            string partNumber = part.PartNumber;
            // The finish suffix is added only when the part has more than one finish. A null
            // finish gives null, which string.Format renders as empty.
            string partSuffix = part.Finishes.Count <= 1 ? string.Empty : finish?.PartSuffix;
            string suffix = stockLength > 0 ? GetStockLengthString(stockLength) : string.Empty;
            // With the default two-placeholder format, the stock-length suffix is computed but
            // never placed in the output.
            string full = string.Format(fullPartNumberFormat, partNumber, partSuffix, suffix);
            return full;
        }

        private static string GetStockLengthString(double stockLength)
        {
            if (stockLength <= 0)
            {
                return string.Empty;
            }

            // The length is rounded up to a whole number, so 100.2 becomes 101. The
            // feet-and-inches branch then gives 101 / 12 = 8 and 101 % 12 = 5, shown as "0805".
            int length = (int)Math.Ceiling(stockLength);

            if (stockLengthFormat == "ffii")
            {
                int feet = length / 12;
                int inches = length % 12;

                return $"{feet:00}{inches:00}";
            }

            if (string.IsNullOrEmpty(stockLengthFormat))
            {
                return string.Empty;
            }

            throw new FormatException("The Stock Length Part Suffix Format of '" + stockLengthFormat + "' is not a valid.");
        }

        public static void SetPartNumberFormatForDb(string dbFilePath)
        {
            stockLengthFormat = null;
            fullPartNumberFormat = "{0}{1}";
            // Paths that contain this substring, in any letter case, switch to the feet-and-inches
            // length suffix and a three-part format.
            if (dbFilePath.IndexOf("ykk", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                stockLengthFormat = "ffii";
                fullPartNumberFormat = "{0}{1}{2}";
            }
        }
    }
}
