/*
 * Pulls width, height and orientation hints out of a file name, ignoring its folder and extension.
 * Orientation comes from the words Portrait or Landscape. Sizes come from a WxH pair or, failing
 * that, from the first bare numbers in the name. Any part not found is returned as null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace FendeVio.UI.Common
{
    public static class FileNameParsingUtils
    {
        public static (double? width, double? height, bool? isPortrait) ExtractDimensions(string path)
        {
            string fileNameWithExt = Path.GetFileName(path);
            // Null, empty or folder-only paths have no file name, so all three results are null.
            if (string.IsNullOrWhiteSpace(fileNameWithExt))
            {
                return (null, null, null);
            }
            string fileName = Path.GetFileNameWithoutExtension(fileNameWithExt);

            bool? isPortrait = null;
            // Matching ignores case, and Portrait is tested first, so a name holding both words
            // counts as portrait.
            if (fileName.Contains("Portrait", StringComparison.OrdinalIgnoreCase))
            {
                isPortrait = true;
            }
            else if (fileName.Contains("Landscape", StringComparison.OrdinalIgnoreCase))
            {
                isPortrait = false;
            }

            // Buscar patrón tipo 27.5x50.5 o 27.5X50.5
            string pattern = @"(\d+(?:\.\d+)?)\s*[xX]\s*(\d+(?:\.\d+)?)";
            // For "Door 27.5x50.5 Portrait" this yields (27.5, 50.5, true). A minus sign is never
            // matched, so parsed sizes are non-negative.
            Match match = Regex.Match(fileName, pattern);

            if (match.Success && match.Groups.Count >= 3)
            {
                // TryParse reads the number with the invariant culture's format.
                if (double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double width) && double.TryParse(match.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double height))
                {
                    return (width, height, isPortrait);
                }
            }

            // Fallback: if no "WxH" pattern, try parsing two numbers directly (e.g. "12 47")
            MatchCollection matches = Regex.Matches(fileName, @"\d+(?:\.\d+)?");
            // The first two numbers anywhere in the name are used, so "Job12 Win 47" gives width
            // 12 and height 47. With a single number only the width is set, and with none both
            // sizes stay null.
            if (matches.Count >= 2)
            {
                if (double.TryParse(matches[0].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double w) && double.TryParse(matches[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double h))
                {
                    return (w, h, isPortrait);
                }
            }
            else if (matches.Count == 1 && double.TryParse(matches[0].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double w1))
            {
                return (w1, null, isPortrait);
            }

            return (null, null, isPortrait);
        }
    }
}
