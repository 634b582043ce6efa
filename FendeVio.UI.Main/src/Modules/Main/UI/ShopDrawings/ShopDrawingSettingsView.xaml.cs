/*
 * Code-behind for the shop drawing settings view. It loads the XAML layout, and its button opens
 * the online help page for title blocks in the default browser.
 */
using Prism.Mvvm;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Prism.Commands;
using System.Diagnostics;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    /// <summary>
    /// Interaction logic for ShopDrawingSettingsView.xaml
    /// </summary>
    public partial class ShopDrawingSettingsView : UserControl
    {
        public ShopDrawingSettingsView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute must be true so the operating system opens the URL with the default
            // handler instead of treating it as an executable file.
            Process.Start(new ProcessStartInfo(
                "https://docs.product.example/docs/16/output/title-blocks/")
            { UseShellExecute = true });
        }
    }
}
