using System.Windows;
using FendeVio.UI.Common.UI;
using Telerik.Windows.Controls;

namespace FendeVio.UI.Common.Extensions
{
    public static class RadGridViewPrintExtensions
    {
        /// <summary>
        /// Shows the grid in the print preview window, under the given title, until it is closed.
        /// </summary>
        public static void PrintPreview(this RadGridView gridView, string title)
        {
            var window = new Window
            {
                Title = title,
                Content = new PrintPreviewView(gridView, title),
                Width = 1000,
                Height = 800,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current?.MainWindow
            };

            window.ShowDialog();
        }
    }
}
