/*
 * Decides whether the bottom glass bite field is visible from two bound values. The first is a
 * vinyl flag and the second is an assembly type.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.Converters
{
    public class GlassBiteBottomConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // While either binding is still unset the field stays hidden, and the casts below
            // never see UnsetValue.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return Visibility.Hidden;
            }



            var isVinyl = (bool)values[0];
            var assemblyType = (AssemblyType)values[1];


            // Vinyl always hides the field. When not vinyl, only Window103, Window104, Window105
            // and Window206 show it; for example, false with Window105 gives Visible.
            if (!isVinyl )
            {
                if (assemblyType == AssemblyType.Window103 || assemblyType == AssemblyType.Window104 || assemblyType == AssemblyType.Window105 || assemblyType == AssemblyType.Window206)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
