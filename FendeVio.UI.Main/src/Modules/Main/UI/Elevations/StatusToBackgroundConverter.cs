/*
 * Colors a status text: "Ready" gives green, any other string red, and null or non-string values
 * transparent, matching the two texts ElevationImportItem.Status produces. There is no reverse
 * conversion.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace FendeVio.Modules.Main.UI.Elevations
{
    public class StatusToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string status)
            {
                return status == "Ready" ? Brushes.Green : Brushes.Red;
            }
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
