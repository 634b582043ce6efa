/*
 * Shows a door leaf glass bite field when the bound assembly type matches the edge named by the
 * converter parameter. The parameter must be Bottom, Top or Left/Right.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.Converters
{
    internal class DoorLeafGlassBiteVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            
            // The value is unboxed directly, so the binding must supply an AssemblyType. Any other
            // value throws before the parameter is even checked.
            var type = (AssemblyType) value;

            var s = (string) parameter;

            // Window206 is listed under both Bottom and Top, so it shows both of those fields.
            if (s == "Bottom")
            {
                if (type == AssemblyType.Door202 || type == AssemblyType.Window206)
                {
                    return Visibility.Visible;
                }
            }
            else if(s == "Top")
            {
                if (type == AssemblyType.Door201 || type == AssemblyType.Window206)
                {
                    return Visibility.Visible;
                }
            }
            else if(s == "Left/Right")
            {
                if (type == AssemblyType.Door203 || type == AssemblyType.Door204 || type == AssemblyType.Door205)
                {
                    return Visibility.Visible;
                }

            }
            else
            {
                // Any other parameter, including null or a different spelling or case, throws
                // instead of returning a visibility.
                throw new ArgumentException("Parameter must be Bottom, Top, or Left/Right");
            }

            // A known edge with a type that does not match ends here. For example, Top with
            // Door202 gives Hidden.
            return Visibility.Hidden;
    }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
