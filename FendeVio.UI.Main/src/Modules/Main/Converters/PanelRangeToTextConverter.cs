/*
 * Turns an int array of panel bounds into text and back. Convert shows a single value or
 * "first-last", and ConvertBack rebuilds a one- or two-element array from that text.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace FendeVio.Modules.Main.Converters
{
    public class PanelRangeToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var minmax = value as int[];

            if (minmax == null)
                return null;
            if (minmax.Length == 0)
                return null;
            if (minmax.Length == 1)
                return minmax[0].ToString();

            // Only the first and last elements are used, so [2,5,9] shows as "2-9".
            return $"{minmax.First()}-{minmax.Last()}"; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text))
                return new int[] { }; // empty array

            if (text.Contains("-"))
            {
                // Text that fails to parse leaves 0, so "4-x" becomes [4, 0], and anything after a
                // second '-' is ignored, so "1-2-3" becomes [1, 2].
                Int32.TryParse(text.Split('-')[0], out int min);
                Int32.TryParse(text.Split('-')[1], out int max);
                return new int[] { min, max }; // [Min, Max]
            }

            Int32.TryParse(text, out int val);
            return new int[] { val }; // [Min] == Max 
        }

    }
}
