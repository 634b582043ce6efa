/*
 * Maps a bound LaborApplication to the display text of its matching entry in a list of dropdown
 * items, for use in a WPF multi-binding. The first bound value must be the application and the
 * second a List<DropdownItem>; any other shape yields null. Conversion runs one way only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using FendeVio.CommonModels;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Labor
{
    public class DropDownItemToLaborApplicationConverter : DependencyObject, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is not LaborApplication application
                || values[1] == null)
            {
                return null;
            }

            // Check if values[1] is actually a List<DropdownItem>
            if (values[1] is not List<DropdownItem> dropdownItems)
            {
                // If it's not a list of DropdownItems, return null
                return null;
            }

            // Takes the first item whose Value, cast to LaborApplication, equals the bound
            // application.
            DropdownItem item = dropdownItems
                .FirstOrDefault(x => (LaborApplication)x.Value == application);

            // Null when no item matches, so the target shows nothing.
            return item?.DisplayText;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
