/*
 * Turns two bound values into display text. When both are ints, a start of -1 shows as end plus
 * one and any other start shows as itself; a non-int end shows the start, and a non-int start
 * shows nothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge;

public class MergeCommandNegativeOneConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter,
                          CultureInfo culture)
    {
        var startValue = values[0];
        if (startValue is int start)
        {
            var endValue = values[1];
            if (endValue is int end)
            {
                // Example: start -1 with end 4 gives "5", while start 2 with end 4 gives "2".
                var returnValue = start == -1 ? end + 1 : start;
                return returnValue.ToString();
            }
            return values[0].ToString();
        }
        else return string.Empty;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
