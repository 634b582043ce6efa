using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using Ninject;

namespace FendeVio.UIFramework.Dialogs
{
    /// <summary>
    /// Shows registered dialogs. The view and view model are resolved through the kernel, the view
    /// model becomes the view's DataContext and gets its parameters before the window shows. The
    /// window closes when the view model raises RequestClose (and CanCloseDialog allows it); the
    /// callback then gets the result, or null when the user closed the window. Each dialog's size and
    /// position are saved under its name when it closes and restored when it opens again.
    /// </summary>
    public class FormNavigationService : IFormNavigationService
    {
        private readonly IKernel kernel;
        private readonly IDialogLayoutStore dialogLayoutStore;
        private readonly Dictionary<string, Registration> dialogs = new Dictionary<string, Registration>();
        private Type windowType;

        public FormNavigationService(IKernel kernel, IDialogLayoutStore dialogLayoutStore)
        {
            this.kernel = kernel;
            this.dialogLayoutStore = dialogLayoutStore;
        }

        public void RegisterForm<TWindow>() where TWindow : Window
        {
            windowType = typeof(TWindow);
        }

        /// <summary>Registers the dialog under the view's class name; a second registration replaces the first.</summary>
        public void RegisterDialog<TView, TViewModel>() where TView : FrameworkElement where TViewModel : class
        {
            dialogs[typeof(TView).Name] = new Registration(typeof(TView), typeof(TViewModel));
        }

        public void ShowDialog(string name) => Open(name, null, null, true);

        public void ShowDialog(string name, Action<object> callback) => Open(name, null, callback, true);

        public void ShowDialog(string name, DialogParameters parameters) => Open(name, parameters, null, true);

        public void ShowDialog(string name, DialogParameters parameters, Action<object> callback) => Open(name, parameters, callback, true);

        public void Show(string name, DialogParameters parameters) => Open(name, parameters, null, false);

        private void Open(string name, DialogParameters parameters, Action<object> callback, bool modal)
        {
            if (!dialogs.TryGetValue(name, out var registration))
                throw new ArgumentException($"No dialog is registered under the name \"{name}\".", nameof(name));
            if (windowType == null)
                throw new InvalidOperationException("No dialog window is registered.");

            var view = (FrameworkElement)kernel.Get(registration.ViewType);
            var viewModel = kernel.Get(registration.ViewModelType);
            view.DataContext = viewModel;

            var window = (Window)kernel.Get(windowType);
            window.Content = view;

            var dialogAware = viewModel as IDialogAware;
            if (dialogAware != null)
            {
                window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)) { Source = viewModel });
                dialogAware.OnDialogOpening(parameters ?? new DialogParameters());
            }

            ApplyLayout(window, dialogLayoutStore.Load(name));
            SetOwner(window);

            object result = null;
            Action<object> requestClose = r =>
            {
                result = r;
                window.Close();
            };
            if (dialogAware != null)
                dialogAware.RequestClose += requestClose;

            window.ContentRendered += (s, e) => (viewModel as IDialogRenderedAware)?.OnDialogRendered();
            window.Closing += (s, e) =>
            {
                if (dialogAware != null && !dialogAware.CanCloseDialog())
                {
                    e.Cancel = true;
                    result = null;
                    return;
                }
                dialogLayoutStore.Save(ReadLayout(window), name);
            };
            window.Closed += (s, e) =>
            {
                if (dialogAware != null)
                    dialogAware.RequestClose -= requestClose;
                window.Content = null;
                callback?.Invoke(result);
            };

            if (modal)
                window.ShowDialog();
            else
                window.Show();
        }

        /// <summary>
        /// Puts the window where it was last closed, moved back onto the screen if the screens have
        /// changed since.
        /// </summary>
        private static void ApplyLayout(Window window, DialogLayout layout)
        {
            if (layout == null || layout.Width <= 0 || layout.Height <= 0)
                return;

            window.SizeToContent = SizeToContent.Manual;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Width = Math.Min(layout.Width, SystemParameters.VirtualScreenWidth);
            window.Height = Math.Min(layout.Height, SystemParameters.VirtualScreenHeight);

            var right = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth;
            var bottom = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight;
            window.Left = Math.Max(SystemParameters.VirtualScreenLeft, Math.Min(layout.Left, right - window.Width));
            window.Top = Math.Max(SystemParameters.VirtualScreenTop, Math.Min(layout.Top, bottom - window.Height));
        }

        private static DialogLayout ReadLayout(Window window)
        {
            var bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            return new DialogLayout
            {
                Width = bounds.Width,
                Height = bounds.Height,
                Left = bounds.Left,
                Top = bounds.Top
            };
        }

        /// <summary>
        /// The owner is the application's active WPF window, or else the host program's active
        /// window (the dialogs are opened from a COM host that has no WPF windows).
        /// </summary>
        private static void SetOwner(Window window)
        {
            var application = Application.Current;
            if (application != null)
            {
                foreach (Window candidate in application.Windows)
                {
                    if (candidate != window && candidate.IsActive)
                    {
                        window.Owner = candidate;
                        return;
                    }
                }
            }

            var active = GetActiveWindow();
            if (active != IntPtr.Zero)
                new WindowInteropHelper(window).Owner = active;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        private class Registration
        {
            public Registration(Type viewType, Type viewModelType)
            {
                ViewType = viewType;
                ViewModelType = viewModelType;
            }

            public Type ViewType { get; }
            public Type ViewModelType { get; }
        }
    }
}
