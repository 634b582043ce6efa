using System.Windows;

namespace CalvaVex.MVVM.Controls
{
    /// <summary>
    /// Makes the window that hosts a dialog control, themed like the application's windows (the
    /// application's resources style it).
    /// </summary>
    public static class ThemedDialogWindow
    {
        public static Window Create(
            string title,
            double width = 600,
            double height = 400,
            ResizeMode resizeMode = ResizeMode.CanResize,
            WindowStartupLocation startupLocation = WindowStartupLocation.CenterOwner,
            Window owner = null,
            bool showOptionsButton = false,
            double? minWidth = null,
            double? minHeight = null)
        {
            var window = new Window
            {
                Title = title,
                Width = width,
                Height = height,
                ResizeMode = resizeMode,
                WindowStartupLocation = startupLocation,
                ShowInTaskbar = false
            };
            if (minWidth.HasValue) window.MinWidth = minWidth.Value;
            if (minHeight.HasValue) window.MinHeight = minHeight.Value;
            // Owned by the given window, else by the active window of the application, so the
            // dialog stays in front of it.
            owner ??= Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (owner != null && owner != window) window.Owner = owner;
            else if (startupLocation == WindowStartupLocation.CenterOwner) window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return window;
        }

        /// <summary>Puts the dialog control in the window.</summary>
        public static void SetDialogContent(this Window window, object content)
        {
            window.Content = content;
        }
    }
}
