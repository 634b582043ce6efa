/*
 * Opens a Telerik WPF viewer for the final parts report only. For that report type it sets the
 * title and shows the Reports.W class in an interactive viewer with its parameters area visible,
 * passing three boolean parameters. Any other type leaves the viewer without a source from this
 * code.
 */
using Telerik.Reporting;
using Telerik.ReportViewer.Wpf;
using Window = System.Windows.Window;

namespace FendeVio.Print;

/// <summary>
/// Interaction logic for FinalPartsReportViewer.xaml
/// </summary>
public partial class FinalPartsReportViewer : Window
{
    public FinalPartsReportViewer(ReportType reportType)
    {
        InitializeComponent();

        if (reportType == ReportType.FinalPartsReport)
        {
            Window.Title = "Final Parts Report";
            TypeReportSource report = new TypeReportSource
            {
                TypeName = typeof(Reports.W).AssemblyQualifiedName,
                Parameters =
                {
                    new Parameter("WithPrice", true),
                    new Parameter("ByPackage", true),
                    new Parameter("Landscape", true) // Thêm parameter Landscape
                }
            };
            ReportViewerControl.ViewMode = ViewMode.Interactive;
            ReportViewerControl.ReportSource = report;
            ReportViewerControl.ParametersAreaVisible = true;
        }
    }
}
