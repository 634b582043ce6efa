using System;
using System.Windows;

namespace CalvaVex.MVVM.Controls
{
    /// <summary>
    /// A window drawn with its own chrome overhangs the screen by its resize border when maximized;
    /// this pads its content by that border while it is maximized.
    /// </summary>
    public static class WindowChromeMaximizeFix
    {
        public static void Install(Window window)
        {
            var normalMargin = (window.Content as FrameworkElement)?.Margin ?? new Thickness();
            window.StateChanged += (s, e) => Apply(window, normalMargin);
            Apply(window, normalMargin);
        }

        private static void Apply(Window window, Thickness normalMargin)
        {
            if (window.Content is not FrameworkElement content) return;
            if (window.WindowState == WindowState.Maximized)
            {
                var border = SystemParameters.WindowResizeBorderThickness;
                content.Margin = new Thickness(
                    normalMargin.Left + border.Left,
                    normalMargin.Top + border.Top,
                    normalMargin.Right + border.Right,
                    normalMargin.Bottom + border.Bottom);
            }
            else
            {
                content.Margin = normalMargin;
            }
        }
    }
}
