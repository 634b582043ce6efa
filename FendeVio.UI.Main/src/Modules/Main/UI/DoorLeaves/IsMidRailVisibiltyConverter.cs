/*
 * Decides whether the mid-rail part of a door leaf view is shown: the view is visible only when
 * the bound assembly type is WD, and collapsed for every other value.
 */
using System;
using System.Windows.Data;
using System.Windows;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.DoorLeaves
{
    public class IsMidRailVisibiltyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not enums are collapsed before the cast below.
            if (!value.GetType().IsEnum)
            {
                return Visibility.Collapsed;
            }
            if ((AssemblyType)value == AssemblyType.WD)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding is one-way only, so converting back throws.
            throw new NotSupportedException();
        }
    }
}
