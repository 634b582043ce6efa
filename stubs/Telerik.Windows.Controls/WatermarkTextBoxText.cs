// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): only the members this tree uses.
// The values are stored; the plain text box draws no watermark.
using System.Windows;

namespace Telerik.Windows.Controls
{
    public partial class RadWatermarkTextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(nameof(Watermark), typeof(object), typeof(RadWatermarkTextBox));

        public static readonly DependencyProperty TextClippingProperty =
            DependencyProperty.Register(nameof(TextClipping), typeof(TextTrimming), typeof(RadWatermarkTextBox));

        public static readonly DependencyProperty WatermarkTrimmingProperty =
            DependencyProperty.Register(nameof(WatermarkTrimming), typeof(TextTrimming), typeof(RadWatermarkTextBox));

        public object Watermark
        {
            get => GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public TextTrimming TextClipping
        {
            get => (TextTrimming)GetValue(TextClippingProperty);
            set => SetValue(TextClippingProperty, value);
        }

        public TextTrimming WatermarkTrimming
        {
            get => (TextTrimming)GetValue(WatermarkTrimmingProperty);
            set => SetValue(WatermarkTrimmingProperty, value);
        }
    }
}
