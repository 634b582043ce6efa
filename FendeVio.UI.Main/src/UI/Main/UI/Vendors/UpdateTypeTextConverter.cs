/*
 * Maps a bound value to update-type text: a true bool gives "Major Update", while false, null or
 * any non-bool value gives "Minor Update"; ConvertBack throws, so only one-way bindings work.
 */
using System.Globalization;
using System.Windows.Data;
using System;


namespace FendeVio.UI.Main.UI.Vendors
{
    public class UpdateTypeTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return boolValue ? "Major Update" : "Minor Update";
            }
            return "Minor Update";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
