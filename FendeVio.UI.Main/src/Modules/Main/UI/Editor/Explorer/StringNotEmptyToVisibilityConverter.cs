/*
 * Value converter that shows an element only when the bound value is a string containing some
 * non-whitespace text.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class StringNotEmptyToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-string values count as empty because the as cast yields null; a bound number and
            // whitespace-only text both give Collapsed.
            if (string.IsNullOrWhiteSpace(value as string))
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
