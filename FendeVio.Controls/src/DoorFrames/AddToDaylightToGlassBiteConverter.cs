/*
 * A WPF binding converter that halves a float or double on its way to the view and doubles it on
 * its way back, so a bound 3.0 displays as 1.5 and an entered 1.5 is stored as 3.0.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using FendeVio.Entities;


namespace FendeVio.Controls.DoorFrames
{
    public class AddToDaylightToGlassBiteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            float? floatValue = value as float?;
            if (floatValue != null)
            {
                return floatValue / 2f;
            }

            double? doubleValue = value as double?;
            if (doubleValue != null)
            {
                return doubleValue / 2;
            }

            // Null and any other type, such as an int, end up at this exception.
            throw new ArgumentException("Convert only accepts values of type float or double.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return 0f;
            }

            float? floatValue = value as float?;
            if (floatValue != null)
            {
                return floatValue * 2f;
            }

            double? doubleValue = value as double?;
            if (doubleValue != null)
            {
                return doubleValue * 2;
            }

            // A value of any other type yields an int zero.
            return 0;
        }
    }
}
