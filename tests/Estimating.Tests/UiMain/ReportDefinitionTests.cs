/*
 * Loads the .trdp report definitions in the test output directory and checks they bind to
 * IFendeVioReportDataSource. One definition is opened through ReportService and rendered to PDF
 * while a recording data source notes which of its methods the report processor called. Every
 * shipped definition is also unpacked, and its object data sources' data members are compared with
 * the interface's method names.
 */
using FendeVio.Reports.Data;
using FendeVio.UI.Main.Reports;
using Prism.Events;
using Telerik.Reporting;
using Xunit;

namespace Estimating.Tests.UiMain;

/// <summary>
/// The report definitions shipped beside the program: ReportService opens them, puts the program's
/// report data source in place of the designer's, and the report processor reaches the data.
/// </summary>
public class ReportDefinitionTests
{
    [Fact]
    public void OpeningAReportReachesTheProgramsDataAndTheRenderCall()
    {
        var source = ReportSource.Create();
        var service = new ReportService(null, null, null, source, null, null, new EventAggregator(), null);

        var report = (InstanceReportSource)service.GetReportByFilePath("FinalPartsReport.trdp");
        var result = new Telerik.Reporting.Processing.ReportProcessor().RenderReport("PDF", report, null);

        Assert.False(result.HasErrors);
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(result.DocumentBytes!, 0, 4));
        // The recorder is cast through object to reach the calls it recorded during rendering.
        var calls = ((ReportSource)(object)source).Calls;
        Assert.Contains(nameof(IFendeVioReportDataSource.GetFinalParts), calls);
        Assert.Contains(nameof(IFendeVioReportDataSource.GetHeaderData), calls);
    }

    [Fact]
    public void EveryShippedDefinitionNamesADataMemberOfTheReportDataSource()
    {
        var files = Directory.GetFiles(AppContext.BaseDirectory, "*.trdp");
        // The exact count makes adding or removing a definition fail here until the test is
        // changed.
        Assert.Equal(25, files.Length);
        var members = typeof(IFendeVioReportDataSource).GetMethods().Select(m => m.Name).ToHashSet();

        foreach (var file in files)
        {
            using var stream = File.OpenRead(file);
            var report = (Report)new ReportPackager().UnpackageDocument(stream);
            Assert.All(report.GetDataSources().OfType<ObjectDataSource>(), ds => Assert.Contains(ds.DataMember, members));
        }
    }
}
