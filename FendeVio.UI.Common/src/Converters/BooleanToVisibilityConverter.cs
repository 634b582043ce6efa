using System;
using System.Windows;
using System.Windows.Data;

namespace FendeVio.UI.Common.Converters
{
    /// <summary>
    /// Converter for booleans values to visiblity values.  
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Setting for inverting the visibility state, defaults to false (no inversion)
        /// </summary>
        public bool InvertVisibility { get; set; }

        /// <summary>
        /// Convert a boolean value to visiblity enum.
        /// </summary>
        /// <param name="value">Boolean value to convert</param>
        /// <param name="targetType">Required interface parameter - not used</param>
        /// <param name="parameter">Optional parameter, when the value is set to "Hidden", sets visibility to Hidden instead of collapsed.</param>
        /// <param name="culture">Required interface parameter - not used</param>
        /// <returns>Visibility for the passed bool state.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value shows the element rather than hiding it.
            bool? isVisible = value as bool?;
            if (!isVisible.HasValue)
                return Visibility.Visible;

            // Inversion is applied before the parameter check, so "Hidden" affects whichever state
            // ends up not visible.
            if (InvertVisibility)
                isVisible = !isVisible;

            if (isVisible.Value)
                return Visibility.Visible;
            else return parameter as string == "Hidden" ? Visibility.Hidden : Visibility.Collapsed;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a two-way binding that writes back will throw.
            throw new NotImplementedException();
        }
    }
}
