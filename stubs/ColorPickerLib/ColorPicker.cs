// Stand-in for ColorPickerLib (Dirkster): only the members this tree names.
// A plain drop-down colour picker; no colour canvas.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("urn:ColorPickerLib", "ColorPickerLib.Controls")]

namespace ColorPickerLib.Models
{
    /// <summary>A named colour of a palette.</summary>
    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; set; }

        public string Name { get; set; }

        public override bool Equals(object obj) => obj is ColorItem other && other.Color == Color && other.Name == Name;

        public override int GetHashCode() => (Color, Name).GetHashCode();
    }
}

namespace ColorPickerLib.Controls
{
    using ColorPickerLib.Models;

    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(ColorPicker),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// AvailableColors and StandardColors have no default in this stub, so both read null until
        /// they are set, unlike the library's picker, which builds both palettes when it is
        /// created.
        /// </summary>
        public static readonly DependencyProperty AvailableColorsProperty =
            DependencyProperty.Register(nameof(AvailableColors), typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));

        public static readonly DependencyProperty StandardColorsProperty =
            DependencyProperty.Register(nameof(StandardColors), typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));

        public static readonly RoutedEvent SelectedColorChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(SelectedColorChanged), RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public ObservableCollection<ColorItem> AvailableColors
        {
            get => (ObservableCollection<ColorItem>)GetValue(AvailableColorsProperty);
            set => SetValue(AvailableColorsProperty, value);
        }

        public ObservableCollection<ColorItem> StandardColors
        {
            get => (ObservableCollection<ColorItem>)GetValue(StandardColorsProperty);
            set => SetValue(StandardColorsProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }
    }
}
