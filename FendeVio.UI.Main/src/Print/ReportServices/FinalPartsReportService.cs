/*
 * Backs the final parts report: PrintReport keeps only the items that are FinalPartsReportRow,
 * dropping others without error, stores them in a private static list and opens a modal
 * FinalPartsReportViewer rather than a ReportViewerWindow; GetRows, the data-object select method,
 * returns that list, or null before the first call.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FendeVio.Reports;
using FendeVio.Reports.Data.FinalParts;

namespace FendeVio.Print.ReportServices
{
    [DataObject]
    public class FinalPartsReportService : IReportsService
    {
        static List<FinalPartsReportRow> FinalPartsWithPricesReportRows { get; set; }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public List<FinalPartsReportRow> GetRows()
        {
            return FinalPartsWithPricesReportRows;
        }
        
        public void PrintReport(IEnumerable<object> dataSource)
        {
            SetDataSource(dataSource);
            OpenReportViewer();
        }
        
        private void SetDataSource(IEnumerable<object> dataSource)
        {
            FinalPartsWithPricesReportRows = dataSource.OfType<FinalPartsReportRow>().ToList();
        }
        
        void OpenReportViewer()
        {
            FinalPartsReportViewer viewer = new (ReportType.FinalPartsReport) { Width = 1200, Height = 800 };
            viewer.ShowDialog();
        }
    }
}
