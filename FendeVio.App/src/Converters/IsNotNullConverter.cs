/*
 * WPF value converter that turns any binding value into true when it is not null and false when
 * null; converting back throws NotSupportedException, so it serves one-way bindings.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace FendeVio.App.Converters
{
    public class IsNotNullConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
