using System;
using System.Windows.Data;

namespace FendeVio.Modules.Main.Converters
{
    /// <summary>
    /// Shows a decimal multiplier as a percentage with three decimals, and reads a percentage back
    /// as a multiplier.
    /// </summary>
    public class PercentFormatConverter : IValueConverter
    {
        // convert multiplier to text
        //  ex:  .999 to 99.900%
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws unless the bound value is a boxed decimal.
            var val = (decimal)value;
            return  val.ToString("P3");
        }

        // convert text to multiplier
        //  ex:  55% to .55
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string strVal = (string)value;
            strVal = strVal.Trim();

            // if we get an empty string, assume empty means 0
            if (string.IsNullOrEmpty(strVal))
            {
                // value was empty
                return 0m;
            }

            // remove any '%' if exists, this simple value parse needs a clean string
            strVal = strVal.Replace("%", "");

            // remove any extra "." marks that would mess up the parse, if the user enters more then 1
            strVal = RemoveExtraPeriods(strVal);

            decimal result;
            // Text that does not parse leaves result at 0, so bad input becomes 0.
            Decimal.TryParse(strVal, out result);

            // "55" or "55%" becomes 0.55. "5.5.5" first becomes "5.55" and then 0.0555.
            return result / 100m;
        }

        // we only want 1 period, the first one is kept
        public string RemoveExtraPeriods(string input)
        {
            // confirm we have a period
            int firstDecimal = input.IndexOf('.');

            // no period, just return
            if (firstDecimal == -1)
                return input;

            // should return a string no "." at all in the second piece
            return input.Substring(0, firstDecimal + 1) + input.Substring(firstDecimal + 1).Replace(".", "");
        }
    }
}
