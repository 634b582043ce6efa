using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Arches
{
    /// <summary>
    /// Shows an element only on the step it belongs to. The bound integer is compared with the
    /// parameter, and the conversion is one-way.
    /// </summary>
    public class StepVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is parsed as an integer. For example, a value of 2 with parameter "2"
            // gives Visible, and any other value gives Collapsed.
            return (int)value == int.Parse(parameter.ToString()) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
