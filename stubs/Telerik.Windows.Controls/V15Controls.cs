// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): the selection args, theming attached property,
// command and callout members the v15 dialogs call. Plain WPF; themes are recorded, not drawn.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs() { }

        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}

namespace Telerik.Windows.Controls
{
    public class SelectionChangeEventArgs : EventArgs
    {
        public SelectionChangeEventArgs(IList<object> removedItems, IList<object> addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList<object> RemovedItems { get; }

        public IList<object> AddedItems { get; }
    }

    [System.ComponentModel.TypeConverter(typeof(ThemeConverter))]
    public class Theme { }

    public class Windows8Theme : Theme { }

    /// <summary>The attached Theme property; the stand-in keeps the value and draws nothing from it.</summary>
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(StyleManager));

        public static void SetTheme(DependencyObject element, Theme value) => element.SetValue(ThemeProperty, value);
    }

    /// <summary>Theme names written in XAML ("Windows8") become theme objects.</summary>
    public class ThemeConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        /// <summary>
        /// Any value, whatever its text, becomes a Windows8Theme in this stub; Telerik's converter
        /// looks up the theme name and returns the matching theme.
        /// </summary>
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) => new Windows8Theme();
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public DelegateCommand(Action<object> execute) : this(execute, null) { }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// This stub never raises CanExecuteChanged, so a bound button does not query CanExecute
        /// again; Telerik's DelegateCommand raises it through InvalidateCanExecute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }

    public class RadCallout : ContentControl
    {
        public Point ArrowBasePoint1 { get; set; }

        public Point ArrowBasePoint2 { get; set; }

        public Point ArrowAnchorPoint { get; set; }

        public TextWrapping TextWrapping { get; set; }
    }

    public enum CalloutAnimation { None, Fade, Scale, FadeAndScale, Move, FadeAndMove }

    public class CalloutPopupSettings
    {
        public bool AutoClose { get; set; }

        public PlacementMode Placement { get; set; }

        public bool AutoCenter { get; set; }

        public double ShowAnimationDuration { get; set; }

        public double CloseAnimationDuration { get; set; }

        public CalloutAnimation ShowAnimationType { get; set; }

        public CalloutAnimation CloseAnimationType { get; set; }
    }

    /// <summary>Shows callouts in plain popups beside their targets.</summary>
    public static class CalloutPopupService
    {
        private static readonly List<Popup> Open = new List<Popup>();

        /// <summary>
        /// In this stub the popup opens at once and ignores AutoCenter and the animation types and
        /// durations; Telerik's service animates the callout as the settings ask.
        /// </summary>
        public static void Show(RadCallout callout, FrameworkElement target, CalloutPopupSettings settings)
        {
            var popup = new Popup
            {
                Child = callout,
                PlacementTarget = target,
                Placement = settings?.Placement ?? PlacementMode.Bottom,
                StaysOpen = !(settings?.AutoClose ?? true),
                IsOpen = true
            };
            Open.Add(popup);
        }

        public static void CloseAll()
        {
            foreach (var popup in Open)
            {
                popup.IsOpen = false;
            }
            Open.Clear();
        }
    }
}
