using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace FendeVio.Modules.Main.Converters
{
    /// <summary>
    /// Compresses a panel list into range text. [2,3,4,7,9,10,11,13] gives "2-4,7,9-11,13".
    /// </summary>
    public class PanelsToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 2,3,4,7,9,10,11,13
            StringBuilder sb = new StringBuilder();

            // Only a List<int> is accepted. Other collection types give null, and so does an empty
            // list.
            var panels = value as List<int>;
            if (panels == null) return null;
            if (panels.Count == 0) return null;

            // start with the first panel
            int val = panels[0];
            int curStart = val;
            int curEnd = val;

            for (int i = 1; i < panels.Count; ++i)
            {
                // next panel
                val = panels[i]; 
                // Ranges only merge when the next value is exactly one more, so the list is
                // expected sorted and unique. [3,2] gives "3,2".
                if (val == curEnd + 1) 
                    curEnd = val; // extend current range
                else
                {
                    // break cur range
                    WriteRangeToString(sb, curStart, curEnd);

                    // start range at the next panel
                    curStart = curEnd = val;
                }
            }

            // add final range to text
            WriteRangeToString(sb, curStart, curEnd);

            return sb.ToString(); 
        }

        private static void WriteRangeToString(StringBuilder sb, int startPanel, int endPanel)
        {
            // The comma goes in front of every range except the first one.
            if (sb.Length > 0) 
                sb.Append(",");
            if (startPanel == endPanel)
            {
                sb.Append(startPanel);
                return;
            }
            sb.Append(startPanel);
            sb.Append("-");
            sb.Append(endPanel);
        }

        /// <summary>
        /// Expands range text back into a sorted, unique list. "2,7-9,8" gives [2,7,8,9].
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // "2,3,4,7-11,13"
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text))
            {
                // clear all selected panels
                // empty list
                return new List<int>();
            }

            // use of hashset ensures we will have only unique entries
            var vals = new HashSet<int>();

            // Split out the first parts of this text.
            var ranges = text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var range in ranges)
            {
                if (range.Contains("-"))
                {
                    // split the string on the '-'
                    var parts = range.Split('-');
                    // Int32.Parse throws on bad text such as "a-3". A leading minus leaves an
                    // empty first piece, so that throws too.
                    int min = Int32.Parse(parts[0], NumberStyles.Integer);
                    int max = Int32.Parse(parts[1], NumberStyles.Integer);

                    // to use the hash set to get the right result with strictly sequential answers, we need to scan directly
                    if (min <= max)
                    {
                        // A reversed range like "9-7" adds nothing.
                        for (int i = min; i <= max; ++i)
                        {
                            vals.Add(i);
                        }
                    }
                }
                else
                {
                    vals.Add(Int32.Parse(range, NumberStyles.Integer));
                }
            }

            // the expectation is a list result, but in sequential order
            return vals.ToList().OrderBy(x => x).ToList();
        }
    }
}
