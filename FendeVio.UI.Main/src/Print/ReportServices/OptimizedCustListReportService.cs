/*
 * Backs the optimized cut list report: PrintReport keeps only the items that are
 * OptimizedCutListRow, dropping any others without error, stores them in a static list and opens a
 * modal viewer; GetRows, the data-object select method, returns that list, or null before the
 * first call.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FendeVio.Print.DataObjects;
using FendeVio.Reports;

namespace FendeVio.Print.ReportServices
{
    public class OptimizedCustListReportService : IReportsService
    {
        public static List<OptimizedCutListRow> StockCostsReportRows { get; set; }
        
        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public List<OptimizedCutListRow> GetRows()
        {
            return StockCostsReportRows;
        }
        
        public void PrintReport(IEnumerable<object> dataSource)
        {
            SetDataSource(dataSource);
            OpenReportViewer();
        }
        
        private void SetDataSource(IEnumerable<object> datasource)
        {
            StockCostsReportRows = datasource.OfType<OptimizedCutListRow>().ToList();
        }
        
        private void OpenReportViewer()
        {
            ReportViewerWindow viewer = new (ReportType.OptimizedCutListReport) { Width = 1200, Height = 800 };
            viewer.ShowDialog();
        }
    }
}
