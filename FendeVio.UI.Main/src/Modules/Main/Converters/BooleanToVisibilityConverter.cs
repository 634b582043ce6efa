using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FendeVio.Modules.Main.Converters
{
    /// <summary>
    /// Converts a Nullable bool value to a System.Windows.Visibility enumeration.
    /// Can be used in the XAML through the {StaticResource} keyword.
    /// </summary>
    public class BooleanToVisibilityConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Gets or sets whether to invert the visibility returned.
        /// This is a dependency property and can be used as a binding target.
        /// The default value is false.
        /// </summary>
        public bool InvertVisibility
        {
            // Backed by a dependency property so XAML can bind it, as the summary notes.
            get { return (bool)this.GetValue(InvertVisibilityProperty); }
            set { this.SetValue(InvertVisibilityProperty, value); }
        }

        /// <summary>
        /// Converts a Nullable bool to a Visibility enumeration.
        /// </summary>
        /// <param name="value">A boolean value that determines a visibility state.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>One of the System.Windows.Visibility enumeration values.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value gives Visible, and this is not affected by
            // InvertVisibility.
            bool? b = value as bool?;
            if (!b.HasValue)
                return Visibility.Visible;

            // Applied only when a value is present; a null value has already returned above.
            if (this.InvertVisibility)
                b = !b;

            return b.Value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Converts back a Visibility enumeration to a bool value.  This function is not implemented.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Identifies the InvertVisibility dependency property.
        /// </summary>        
        public static readonly DependencyProperty InvertVisibilityProperty =
            DependencyProperty.Register(
                "InvertVisibility",
                typeof(bool),
                typeof(BooleanToVisibilityConverter),
                new PropertyMetadata(false));
    }
}
