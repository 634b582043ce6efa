/*
 * Supplies final summary data to report data binding and opens the final summary report in a 1200
 * by 800 modal window, passing JsonString on to the viewer.
 */
using System.ComponentModel;
using FendeVio.Modules.Reports.Data.FinalSummary;

namespace FendeVio.Print;

[DataObject]
public class FinalSummaryReportService
{
    /// <summary>
    /// Static, so GetData on any instance returns whatever was last assigned here.
    /// </summary>
    public static FinalSummaryReportData ReportData { get; set; }
    [DataObjectMethod(DataObjectMethodType.Select)]
    public FinalSummaryReportData GetData()
    {
        return ReportData;
    }

    public string JsonString {get; set;}
    
    public void ShowReport()
    {
        var window = new ReportViewerWindow(ReportType.FinalSummary, JsonString)
        {
            Width = 1200, 
            Height = 800
        };
        
        window.ShowDialog();
    }
}
