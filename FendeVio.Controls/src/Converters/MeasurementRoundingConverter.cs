using System;
using System.Globalization;
using System.Windows.Data;
using FendeVio.Utilities;

namespace FendeVio.Controls.Converters
{
    /// <summary>
    /// Shows a measurement in inches as a fraction rounded to the nearest 1/64" and reads typed text back
    /// into inches. Text that is no measurement throws, which the editor binding shows as a validation error.
    /// </summary>
    public class MeasurementRoundingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            return MeasurementUtils.ToFraction(System.Convert.ToDouble(value, culture), false, 64, true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return MeasurementParser.ParseMeasurement(value as string ?? string.Empty);
        }
    }
}
