/*
 * Code-behind for the drawing settings view: it loads the XAML and opens a documentation page in
 * the system's default handler when the button is clicked.
 */
using System.Windows.Controls;
using System.Diagnostics;

namespace FendeVio.Modules.Main.UI.GlassDrawings
{
    /// <summary>
    /// Interaction logic for GlassDrawingSettingsView.xaml
    /// </summary>
    public partial class GlassDrawingSettingsView : UserControl
    {
        public GlassDrawingSettingsView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // UseShellExecute must be true so the URL is handed to the shell; without it,
            // Process.Start would try to run the URL as an executable.
            Process.Start(new ProcessStartInfo { FileName = "https://docs.estimating-help.example/docs/16/output/title-blocks/", UseShellExecute = true });
        }
    }
}
