using System;
using System.Windows;
using System.Windows.Data;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    /// <summary>
    /// converts the an elevation type to a visibility that can be bound to the UI to show something only if some elevation type value matches
    /// </summary>
    public class IsElevationTypeConverter : IValueConverter
    {
        /// <summary>
        /// Visible only when both the bound value and the converter parameter are
        /// ElevationTypesEnum values and they match. A parameter given as a plain XAML string is
        /// not an enum, so it always collapses.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ElevationTypesEnum)
            {
                ElevationTypesEnum elevationType = (ElevationTypesEnum)value;

                if (parameter is ElevationTypesEnum)
                {
                    ElevationTypesEnum elevationTypeParam = (ElevationTypesEnum)parameter;

                    if (elevationType == elevationTypeParam)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
