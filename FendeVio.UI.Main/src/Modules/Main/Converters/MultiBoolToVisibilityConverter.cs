/*
 * Collapses an element when any bound boolean is true and shows it when all are false, or the
 * reverse when the parameter is "Invert".
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;

namespace FendeVio.Modules.Main.Converters
{
    public class MultiBoolToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-boolean value, such as an unset binding, yields Collapsed. An empty array
            // passes this check and, having no true entry, gives Visible.
            if (values.All(v => v is bool))
            {
                bool result = values.Cast<bool>().Any(b => b);
                if (parameter != null && parameter.ToString() == "Invert")
                {
                    result = !result; // Invert the logic if parameter is Invert
                }

                return result ? Visibility.Collapsed : Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
