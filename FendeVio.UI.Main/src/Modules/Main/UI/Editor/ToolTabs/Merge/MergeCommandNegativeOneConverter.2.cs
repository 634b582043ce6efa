/*
 * Turns a panel number and a panel count from a multi-binding into display text, where -1 is shown
 * as one past the count.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge;

public class MergeCommandNegativeOneConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values[0] is int)
        {
            var localVal = (int)values[0];
            if (values[1] is int)
            {
                var totalPanels = (int)values[1];
                // For example -1 with 5 panels shows "6", while 3 shows "3"; a non-int count shows
                // the raw value and a non-int value shows nothing.
                return localVal == -1 ? (totalPanels + 1).ToString() : localVal.ToString();
            }
            return values[0].ToString();
        }
        return string.Empty;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
