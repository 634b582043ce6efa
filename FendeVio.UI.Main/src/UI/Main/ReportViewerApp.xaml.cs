/*
 * Hosts a Telerik WPF report viewer in a window. The parameterless constructor leaves the viewer
 * unconfigured. The other sets the title, switches the viewer to print preview and assigns the
 * report source. Both install the maximize fix after InitializeComponent.
 */
using CalvaVex.MVVM.Controls;
using System.Windows;
using System.Windows.Controls;
using Telerik.Reporting;
using Telerik.ReportViewer.Wpf;

namespace FendeVio.UI.Main
{
    namespace Reports
    {
        /// <summary>
        /// Interaction logic for ReportViewerApp.xaml
        /// </summary>
        public partial class ReportViewerWindow : Window
        {
            public ReportViewerWindow()
            {
                InitializeComponent();
                WindowChromeMaximizeFix.Install(this);
            }

            public ReportViewerWindow(ReportSource reportSource, string title)
            {
                InitializeComponent();
                WindowChromeMaximizeFix.Install(this);
                this.Title = title;

                this.ReportViewerControl.ViewMode = ViewMode.PrintPreview;

                this.ReportViewerControl.ReportSource = reportSource;
            }
        }
    }
}
