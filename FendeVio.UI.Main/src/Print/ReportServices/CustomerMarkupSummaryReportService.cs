/*
 * Backs the customer markup summary report: PrintReport casts every item to
 * MarkupSummaryReportRow, stores the list in a static property shared by all instances and opens a
 * modal 1200×800 viewer, and GetRows, the data-object select method, returns that list, or null
 * before the first call.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FendeVio.Reports;
using FendeVio.Reports.DataObjects;

namespace FendeVio.Print.ReportServices
{
    [DataObject]
    public class CustomerMarkupSummaryReportService : IReportsService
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
            ReportViewerWindow viewer = new(ReportType.CustomerMarkupSummaryReport) { Width = 1200, Height = 800 };
            viewer.ShowDialog();
        }

        private void SetDataSource(IEnumerable<object> dataSource)
        {
            // An item of another type makes Cast throw during ToList, so the earlier list stays
            // and no viewer opens.
            MarkupSummaryReportRows = dataSource.Cast<MarkupSummaryReportRow>().ToList();
        }
    }
}
