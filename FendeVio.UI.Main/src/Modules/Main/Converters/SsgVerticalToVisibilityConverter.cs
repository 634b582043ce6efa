/*
 * Shows a vertical control only when the first bound value reads as true and the second is one of
 * three curtain-wall retrofit opt-out types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.Converters
{
    public class SsgVerticalToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool useSiStructural = false; //default to false

            // A null array or fewer than two values collapses the control before any indexing
            // happens.
            if (values == null || values.Length < 2)
                return Visibility.Collapsed;

            // Because the flag is parsed from its ToString text, both a bool and a string such as
            // "true" count. A null or any other text leaves the flag false.
            Boolean.TryParse(values[0]?.ToString(), out useSiStructural);
            if (!(values[1] is AssemblyType))
                return Visibility.Collapsed;

            AssemblyType type = (AssemblyType)values[1];

            List<AssemblyType> crSubTypesWithVertical = new List<AssemblyType>() {
                AssemblyType.CurtainWallRetrofitsOptOutMH, 
                AssemblyType.CurtainWallRetrofitsOptOutMHAS, 
                AssemblyType.CurtainWallRetrofitsOptOutMHWD
            };

            // if use SI Structural, show the vertical control only if saved curtain wall sub type is MH or MH w/ AS or MH w/ WD
            switch (useSiStructural)
            {
                // For example, true with CurtainWallRetrofitsOptOutMHAS gives Visible, while true
                // with plain CurtainWallRetrofits gives Collapsed.
                case true:
                    if (crSubTypesWithVertical.Contains(type))
                    {
                        return Visibility.Visible;
                    }
                    else
                        return Visibility.Collapsed;
                // The default branch covers a false flag.
                default:
                    return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
