/*
 * Converts a horizontal table row's wrapper into a display label for XAML bindings. The converter
 * is also a markup extension whose ProvideValue returns itself, so a binding can create it inline
 * without a resource entry. Converting back is not supported.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Horizontal
{
    public class CommandName
    {
        public string Name { get; set; }
    }

    public class HorizontalCommandNameConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var wrapper = value as HorizontalPositionWrapper;
            if (wrapper != null)
            {
                // The spaced-command check runs first, so an equally-spaced command gets its own
                // label whatever IsContinuous holds. A null or false IsContinuous falls through to
                // "Horizontal", and any value that is not a wrapper, including null, yields null.
                if (wrapper.Model.CommandName == "SpacedHorizontalCommand")
                {
                    return "Equally-Spaced Horizontals";
                }
                if (wrapper.Model.IsContinuous == true)
                {
                    return "Continuous Horizontal";
                }
                return "Horizontal"; // Fallback
            }
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
