// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): only the members this tree uses.
// Plain: the content always shows and is disabled while busy; BusyContent is only stored.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator),
                new PropertyMetadata(false, (d, e) => ((RadBusyIndicator)d).IsEnabled = !(bool)e.NewValue));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register(nameof(BusyContent), typeof(object), typeof(RadBusyIndicator));

        public static readonly DependencyProperty DisplayAfterProperty =
            DependencyProperty.Register(nameof(DisplayAfter), typeof(TimeSpan), typeof(RadBusyIndicator));

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public object BusyContent
        {
            get => GetValue(BusyContentProperty);
            set => SetValue(BusyContentProperty, value);
        }

        public TimeSpan DisplayAfter
        {
            get => (TimeSpan)GetValue(DisplayAfterProperty);
            set => SetValue(DisplayAfterProperty, value);
        }
    }
}
