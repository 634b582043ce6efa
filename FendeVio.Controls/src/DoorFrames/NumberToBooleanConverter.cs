/*
 * Maps numeric flags to bool for binding: a boxed nonzero short or int gives true, and ConvertBack
 * writes -1 for true and 0 otherwise, so -1 reads back as true.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace FendeVio.Controls.DoorFrames
{
    public class NumberToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            short? number = value as short?;

            if (number != null)
            {
                return number != 0;
            }

            int? int1 = value as int?;
            if (int1 != null)
            {
                return int1 != 0;
            }

            // Null, bool, long, double and string values all fall through to false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? boolean = value as bool?;

            if (boolean == true)
            {
                return -1;
            }

            return 0;
        }
    }
}
