using System.Windows;
using System.Windows.Controls;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Common.Prism
{
    /// <summary>
    /// The window every navigated view opens in: a single content control that is the
    /// "WindowContentRegion" of the window's own region manager. Its DataContext holds the window's
    /// manager and toasters, which the region behaviours hand on to the view's view model.
    /// </summary>
    public class GenericWindow : Window
    {
        public GenericWindow()
        {
            var content = new ContentControl
            {
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                Focusable = false
            };
            RegionManager.SetRegionName(content, KnownRegionNames.WindowContentRegion);
            Content = content;
            ShowInTaskbar = true;
            DataContext = new GenericWindowViewModel();
        }

        /// <summary>
        /// True when the hosted view opts out of being disabled by other windows' modal dialogs.
        /// </summary>
        public bool StaysInteractiveDuringModalDialogs { get; set; }
    }

    /// <summary>
    /// The DataContext of a <see cref="GenericWindow"/>: its window manager and toasters.
    /// </summary>
    public class GenericWindowViewModel : BindableBase, IWindowManagerAware, IToasterAware
    {
        public IWindowManager WindowManager { get; set; }

        public Notifier? Toaster { get; set; }

        public Notifier? QuickToaster { get; set; }

        public Notifier? ToasterQuickTip { get; set; }

        public Notifier? ContextToaster { get; set; }
    }
}
