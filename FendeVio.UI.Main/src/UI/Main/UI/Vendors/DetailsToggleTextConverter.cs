/*
 * Turns a boolean expanded flag into the label for a details toggle, so a true value reads as a
 * hide action and a false value as a show action.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FendeVio.UI.Main.UI.Vendors;
public class DetailsToggleTextConverter : IValueConverter
{
    #region Methods

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool isExpanded)
        {
            return isExpanded ? "- Hide Details" : "+ Show Details";
        }
        // Null or any non-boolean value falls back to the collapsed label.
        return "+ Show Details";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    #endregion
}
