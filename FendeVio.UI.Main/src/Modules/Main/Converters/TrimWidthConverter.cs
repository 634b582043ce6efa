/*
 * Subtracts an offset from a double dimension. The offset is 10 by default or the integer given as
 * the converter parameter, and non-double values give null.
 */
using System;
using System.Windows.Data;

namespace FendeVio.Modules.Main.Converters;

public class TrimWidthConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is double dimension)
        {
            var offset = 10;
            // int.Parse throws on non-numeric text. For example, 200 with "25" gives 175.
            if (parameter != null)
                offset = int.Parse((string)parameter);

            return dimension - offset;
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
