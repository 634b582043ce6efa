/*
 * A binding converter that turns a SideliteFillerHandling value into its underlying integer, such
 * as a list index, and turns an integer back into that enum.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using FendeVio.Entities;


namespace FendeVio.Controls.DoorFrames
{
    public class BulkheadFillerHandlingToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SideliteFillerHandling? sideliteFillerHandling = value as SideliteFillerHandling?;
            if (sideliteFillerHandling != null)
            {
                return (int)sideliteFillerHandling.Value;
            }

            // Null or any non-enum value maps to 0.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int? sideliteFillerHandlingAsInt = value as int?;
            if (sideliteFillerHandlingAsInt != null)
            {
                return (SideliteFillerHandling)sideliteFillerHandlingAsInt.Value;
            }

            // A value that is not an int also yields 0.
            return 0;
        }
    }
}
