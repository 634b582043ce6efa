using System.Windows;
using Prism.Regions;

namespace FendeVio.UI.Common.Prism
{
    /// <summary>
    /// An open window and the navigation that filled its content region.
    /// </summary>
    public class WindowNavigationEntry
    {
        public WindowNavigationEntry(Window window, NavigationContext context)
        {
            Window = window;
            Context = context;
        }

        public Window Window { get; }

        public NavigationContext Context { get; }
    }
}
