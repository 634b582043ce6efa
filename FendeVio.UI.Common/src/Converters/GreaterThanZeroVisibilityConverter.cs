/*
 * Maps an integer to Visible when it is greater than zero and to Collapsed otherwise, with null
 * treated the same as zero. The inversion used is InvertVisibility, flipped once more when the
 * binding parameter parses as true, so the property and the parameter combine like an exclusive
 * or.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace FendeVio.UI.Common.Converters
{
    public class GreaterThanZeroVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Setting for inverting the visibility state, defaults to false (no inversion)
        /// </summary>
        public bool InvertVisibility { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool invertSetting = InvertVisibility;

            // For example, InvertVisibility false with parameter "True" inverts the result.
            // InvertVisibility true with "True" cancels out, so positive values are shown. An
            // absent parameter, or one that parses as false, leaves the property's setting in
            // place.
            string invertParameter = parameter as string;

            if (invertParameter != null && Boolean.Parse(invertParameter))
            {
                invertSetting = !InvertVisibility;
            }

            // Null takes the same path as zero or a negative number: Collapsed, or Visible when
            // inverted.
            if (value == null)
            {
                if (invertSetting)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }

            // The value must be a boxed int for this cast. Without inversion, 3 gives Visible,
            // while 0 or -1 fall through to Collapsed.
            if ((int)value > 0)
            {
                if (invertSetting)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }

            if (invertSetting)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
