/*
 * Turns an elevation type into a Visibility so an element shows for one type only: the converter
 * parameter holds the enum's integer value as text, such as "1", and a matching value gives
 * Visible, any other Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Models = FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Elevations
{
    public class ElevationTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var elevationType = (Models.ElevationTypesEnum)value;
            var parameterType = (Models.ElevationTypesEnum)int.Parse(parameter.ToString());

            return elevationType == parameterType ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no reverse conversion, so bindings must be one-way.
            throw new NotSupportedException();
        }
    }
}
