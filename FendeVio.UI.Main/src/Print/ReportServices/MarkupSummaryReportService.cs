/*
 * Backs the markup summary report: PrintReport casts every item to MarkupSummaryReportRow, stores
 * the list in a static property and opens a modal 1200×800 MarkupSummaryReport viewer, and
 * GetRows, the data-object select method, returns that list, or null before the first call. The
 * customer variant uses the same row type but its own static list, so the two never share rows.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FendeVio.Reports;
using FendeVio.Reports.DataObjects;

namespace FendeVio.Print.ReportServices
{
    [DataObject]
    public class MarkupSummaryReportService : IReportsService
    {
        public static List<MarkupSummaryReportRow> MarkupSummaryReportRows { get; set; }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public List<MarkupSummaryReportRow> GetRows()
        {
            return MarkupSummaryReportRows;
        }
        
        public void PrintReport(IEnumerable<object> dataSource)
        {
            SetDataSource(dataSource);
            OpenReportViewer();
        }
        
        private void OpenReportViewer()
        {
            ReportViewerWindow viewer = new (ReportType.MarkupSummaryReport) { Width = 1200, Height = 800 };
            viewer.ShowDialog();
        }
        
        private void SetDataSource(IEnumerable<object> dataSource)
        {
            MarkupSummaryReportRows = dataSource.Cast<MarkupSummaryReportRow>().ToList();
        }
    }
}
