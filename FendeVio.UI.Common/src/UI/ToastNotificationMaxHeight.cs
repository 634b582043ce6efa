/*
 * Caps the height of toast text by wrapping each toast's Text block in a ScrollViewer no taller
 * than 300 units and moving the icon to the top. A class handler on the Loaded event of
 * NotificationDisplayPart does the work, so it applies to every toast shown after registration.
 * EnsureInitialized registers that handler at most once, and the static constructor also calls it
 * on first use of the type.
 */
using ToastNotifications;
using ToastNotifications.Core;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Application = System.Windows.Application;
using UserControl = System.Windows.Controls.UserControl;

namespace FendeVio.UI.Common.UI
{
    public static class ToastNotificationMaxHeight
    {
        private const double MaxContentHeight = 300;
        private static bool _initialized;

        static ToastNotificationMaxHeight()
        {
            EnsureInitialized();
        }

        public static void EnsureInitialized()
        {
            // Registering again would add a second class handler for the same event.
            if (_initialized)
            {
                return;
            }
            _initialized = true;

            EventManager.RegisterClassHandler(typeof(NotificationDisplayPart), FrameworkElement.LoadedEvent, new RoutedEventHandler(OnNotificationLoaded));
        }

        private static void OnNotificationLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is NotificationDisplayPart part)) return;

            if (!(part.FindName("Text") is TextBlock textBlock)) return;
            // A part loaded again after wrapping already has the ScrollViewer as the parent, so it
            // is not wrapped twice.
            if (textBlock.Parent is ScrollViewer) return;
            // Only a Panel parent lets the block be removed and re-added through Children.
            if (!(textBlock.Parent is Panel parent)) return;

            // Grid placement is read before removal, so the ScrollViewer takes the same cell and
            // span the text had.
            int column = Grid.GetColumn(textBlock);
            int row = Grid.GetRow(textBlock);
            int columnSpan = Grid.GetColumnSpan(textBlock);
            int rowSpan = Grid.GetRowSpan(textBlock);

            parent.Children.Remove(textBlock);

            var scrollViewer = new ScrollViewer
            {
                Style = null,
                Content = textBlock,
                MaxHeight = MaxContentHeight,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalAlignment = VerticalAlignment.Center,
                Focusable = false,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0)
            };

            Grid.SetColumn(scrollViewer, column);
            Grid.SetRow(scrollViewer, row);
            Grid.SetColumnSpan(scrollViewer, columnSpan);
            Grid.SetRowSpan(scrollViewer, rowSpan);

            parent.Children.Add(scrollViewer);

            // Once long text scrolls, the icon stays at the top instead of centering beside the
            // text.
            if (part.FindName("Icon") is FrameworkElement icon)
            {
                icon.VerticalAlignment = VerticalAlignment.Top;
            }
        }
    }
}
