/*
 * Formats an area held in a double as text. When the boolean is true it divides by 1,000,000 and
 * adds " m²"; otherwise it divides by 144 and adds " ft²".
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
namespace FendeVio.Modules.Main.Converters
{
    public class SquareBaseUnitToSquareLargeUnitConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Exactly two bound values are required, a double and then a bool. Any other shape
            // returns the text "bind error" instead of throwing.
            if (values.Length != 2)
                return "bind error";

            double sqMm;
            bool includeUnit;

            var val = values[0];
            if (val is double)
            {
                sqMm = (double)val;

                val = values[1];
                if (val is bool)
                {
                    includeUnit = (bool)val;
                    if (includeUnit)
                        return $"{Math.Round(sqMm / 1000000)} m²";
                    else if (parameter != null)
                    {
                        int decimals;
                        // The parameter sets how many decimals the ft² value keeps, and unparsable
                        // text falls back to 0. For example, 300 with "1" gives 2.1 ft².
                        if (!int.TryParse((string)parameter, out decimals))
                            decimals = 0;
                        return $"{Math.Round(sqMm / 144, decimals)} ft²";
                    }
                    else
                        return $"{Math.Round(sqMm / 144)} ft²";
                }
            }
            return "bind error";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
