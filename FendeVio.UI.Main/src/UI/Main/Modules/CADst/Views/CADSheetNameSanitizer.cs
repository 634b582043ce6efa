using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Controls;

namespace FendeVio.UI.Main.Modules.CADst.Views
{
    public class CADSheetNameSanitizer
    {
        /// <summary>
        /// Replaces each disallowed character with its own underscore, so "A/B:1" becomes "A_B_1"
        /// and keeps its length. Characters in both lists are harmless in the class. A null name
        /// throws.
        /// </summary>
        public static string SanitizeSheetName(string originalName)
        {
            // Get invalid file name characters using Path.GetInvalidFileNameChars()
            char[] invalidChars = Path.GetInvalidFileNameChars();

            // Additional characters that should also be sanitized for CAD compatibility
            string additionalCharsToSanitize = "<>:\"/\\?*|,=`";

            // Create a regex pattern from both lists of characters
            string pattern = $"[{Regex.Escape(new string(invalidChars))}{Regex.Escape(additionalCharsToSanitize)}]";

            // Replace invalid/special characters with underscores
            return Regex.Replace(originalName, pattern, "_");
        }
    }
}
