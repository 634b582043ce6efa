/*
 * Shows one report in a Telerik WPF viewer, chosen by the ReportType passed to the constructor.
 * The constructor loads the XAML, switches the viewer to interactive mode, sets the window title
 * and gives the viewer a report source. Most types use a TypeReportSource naming the report class,
 * so the viewer creates the report itself. The per-elevation, final summary, lineal parts and
 * metal recap types instead build the report object here, hand it the JSON string and wrap it in
 * an InstanceReportSource.
 */
using Telerik.Reporting;
using Telerik.ReportViewer.Wpf;
using FendeVio.Print.Reports;
using FendeVio.Reports.Reports;
using Window = System.Windows.Window;

namespace FendeVio.Print;

public partial class ReportViewerWindow : Window
{
    /// <summary>
    /// Skips InitializeComponent, so none of the XAML content, including ReportViewerControl, is
    /// created and no report is assigned; showing a report goes through the other constructor.
    /// </summary>
    public ReportViewerWindow()
    {
    }

    /// <summary>
    /// jsonString defaults to null and is read only by the cases that build an instance report; the
    /// type-based cases ignore it, so passing it for them has no effect.
    /// </summary>
    public ReportViewerWindow(ReportType reportType, string jsonString = null)
    {
        InitializeComponent();
        // Set once before the switch so it applies to every report type, including any value the
        // switch does not match.
        ReportViewerControl.ViewMode = ViewMode.Interactive;

        // A ReportType with no matching case gets no title and no ReportSource from this code.
        switch (reportType)
        {
            case ReportType.CutsLinealReport:
                Window.Title = "Cuts Lineal Report";
                // The assembly-qualified name lets the viewer resolve and construct
                // CutsLinealReport through its parameterless constructor; nothing from this window
                // is handed to the report object.
                var report1 = new TypeReportSource
                {
                    TypeName = typeof(CutsLinealReport).AssemblyQualifiedName
                };
                ReportViewerControl.ReportSource = report1;
                break;

            case ReportType.OptimizedCutListReport:
                Window.Title = "Optimized Cut List Report";
                var report2 = new TypeReportSource
                {
                    TypeName = typeof(OptimizedCutList).AssemblyQualifiedName
                };
                ReportViewerControl.ReportSource = report2;
                break;

            case ReportType.FinalPartsReport:
                Window.Title = "Final Parts Report";
                // FinalPartsReportViewer sends WithPrice, ByPackage and Landscape parameters for
                // this same report class. This source sets no parameters, so the report runs with
                // its own parameter defaults.
                var report3 = new TypeReportSource
                {
                    TypeName = typeof(Reports.W).AssemblyQualifiedName
                };
                ReportViewerControl.ReportSource = report3;
                break;

            case ReportType.MarkupSummaryReport:
                Window.Title = "Markup Summary Report";
                TypeReportSource report4 = new TypeReportSource
                {
                    TypeName = typeof(FendeVio.Reports.Reports.MarkupSummaryReport).AssemblyQualifiedName
                };
                ReportViewerControl.ReportSource = report4;
                break;

            case ReportType.CustomerMarkupSummaryReport:
                Window.Title = "Customer Markup Summary Report";
                TypeReportSource report5 = new TypeReportSource
                {
                    TypeName = typeof(FendeVio.Reports.Reports.CustomerMarkupSummaryReport).AssemblyQualifiedName,
                };
                ReportViewerControl.ReportSource = report5;
                break;

            case ReportType.FinalGlassReport:
                Window.Title = "Final Glass Report";
                TypeReportSource report6 = new TypeReportSource
                {
                    TypeName = typeof(FendeVio.Reports.Reports.FinalGlassReport).AssemblyQualifiedName,
                };
                ReportViewerControl.ReportSource = report6;
                break;

            case ReportType.GlassToOrderReport:
                Window.Title = "Glass To Order";
                TypeReportSource report7 = new TypeReportSource
                {
                    TypeName = typeof(FendeVio.Reports.Reports.GlassToOrder).AssemblyQualifiedName,
                };
                ReportViewerControl.ReportSource = report7;
                break;

            case ReportType.LaborReport:
                Window.Title = "Labor";
                TypeReportSource report8 = new TypeReportSource
                {
                    TypeName = typeof(FendeVio.Reports.Reports.ElevationLaborReport).AssemblyQualifiedName,
                };
                ReportViewerControl.ReportSource = report8;
                break;

            // LabelReportSmall, LabelReportLarge and LabelReportLargeB all share the title Label
            // Report; only the report class differs.
            case ReportType.LabelReportSmall:
                Window.Title = "Label Report";
                TypeReportSource report9 = new TypeReportSource
                {
                    TypeName = typeof(FendeVio.Reports.Reports.LabelReportSmall).AssemblyQualifiedName,
                };
                ReportViewerControl.ReportSource = report9;
                break;

            case ReportType.LabelReportLarge:
                Window.Title = "Label Report";
                TypeReportSource report10 = new TypeReportSource
                {
                    TypeName = typeof(FendeVio.Reports.Reports.LabelReportLarge).AssemblyQualifiedName,
                };
                ReportViewerControl.ReportSource = report10;
                break;
            
            case ReportType.LabelReportLargeB:
                Window.Title = "Label Report";
                TypeReportSource report11 = new TypeReportSource
                {
                    TypeName = typeof(FendeVio.Reports.Reports.LabelReportLargeB).AssemblyQualifiedName,
                };
                ReportViewerControl.ReportSource = report11;
                break;
            
            case ReportType.PerElevationSummariesReport:
                Window.Title = "Cost Per Elevation";
                // Built here rather than by type name so JsonString can be set on the instance
                // before the viewer renders it; when jsonString is null, the report receives null.
                var report = new CostPerElevationReport();
                report.JsonString = jsonString;
                InstanceReportSource instanceReport = new InstanceReportSource
                {
                    ReportDocument = report
                };
                ReportViewerControl.ReportSource = instanceReport;
                break;
            
            case ReportType.FinalSummary:
                Window.Title = "Final Summary";
                // Same instance pattern as the cost per elevation case: the report object receives
                // the caller's JSON. This is how FinalSummaryReportService.ShowReport passes its
                // JsonString through.
                var report12 = new FinalSummaryReport();
                report12.JsonString = jsonString;
                InstanceReportSource instanceReport12 = new InstanceReportSource
                {
                    ReportDocument = report12
                };
                ReportViewerControl.ReportSource = instanceReport12;
                break;
            
            case ReportType.PartsPerElevation:
                Window.Title = "Parts Per Elevation With Cost";
                var report13 = new PartsPerElevationReport();
                report13.JsonString = jsonString;
                InstanceReportSource instanceReport13 = new InstanceReportSource
                {
                    ReportDocument = report13
                };
                ReportViewerControl.ReportSource = instanceReport13;
                break;
            // A separate report class from PartsPerElevation, chosen by ReportType rather than by
            // a parameter, with its own title.
            case ReportType.PartsPerElevationWithoutCost:
                Window.Title = "Parts Per Elevation";
                var report14 = new PartsPerElevationReportWithoutCost();
                report14.JsonString = jsonString;
                InstanceReportSource instanceReport14 = new InstanceReportSource
                {
                    ReportDocument = report14
                };
                ReportViewerControl.ReportSource = instanceReport14;
                break;
            
            case ReportType.GlassPerElevation:
                Window.Title = "Glass Per Elevation";
                var report15 = new GlassPerElevationReport();
                report15.JsonString = jsonString;
                InstanceReportSource instanceReport15 = new InstanceReportSource
                {
                    ReportDocument = report15
                };
                ReportViewerControl.ReportSource = instanceReport15;
                break;
            
            case ReportType.LinealPartsReport:
                Window.Title = "Lineal Parts Report";
                var report16 = new LinealPartsReport();
                report16.JsonString = jsonString;
                InstanceReportSource instanceReport16 = new InstanceReportSource
                {
                    ReportDocument = report16
                };
                ReportViewerControl.ReportSource = instanceReport16;
                break;
            
            // Last of the instance-based cases; each one sets JsonString before wrapping, since
            // the InstanceReportSource renders that object as given.
            case ReportType.FinalMetalRecapReport:
                Window.Title = "Final Metal Recap Report";
                var report17 = new FinalMetalRecapReport();
                report17.JsonString = jsonString;
                InstanceReportSource instanceReport17 = new InstanceReportSource
                {
                    ReportDocument = report17
                };
                ReportViewerControl.ReportSource = instanceReport17;
                break;
            
            // A type-based source again, so the jsonString argument is ignored for this report.
            case ReportType.OperableWindowReport:
                Window.Title = "Operable Window Report";
                TypeReportSource report18 = new TypeReportSource
                {
                    TypeName = typeof(OperableWindowReport).AssemblyQualifiedName,
                };
                ReportViewerControl.ReportSource = report18;
                break;
        }
    }
}
