/*
 * Hands operable window rows to the report viewer. PrintReport stores the rows in a static list
 * and opens a modal viewer window, whose data source reads them back through GetRows.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FendeVio.Reports;
using FendeVio.Reports.Data.OperableWindow;

namespace FendeVio.Print.ReportServices
{
    /// <summary>Operable window rows for the report viewer, as the other report data services keep theirs.</summary>
    [DataObject]
    public class OperableWindowReportService : IReportsService
    {
        /// <summary>
        /// Static, so rows set by PrintReport are visible to any instance; each print replaces
        /// them.
        /// </summary>
        public static List<OperableWindowReportRow> OperableWindowReportRows { get; set; }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<OperableWindowReportRow> GetRows()
        {
            // Returns an empty list before any print.
            return OperableWindowReportRows ?? new List<OperableWindowReportRow>();
        }

        public void PrintReport(IEnumerable<object> dataSource)
        {
            OperableWindowReportRows = dataSource.Cast<OperableWindowReportRow>().ToList();
            ReportViewerWindow viewer = new(ReportType.OperableWindowReport) { Width = 1200, Height = 800 };
            viewer.ShowDialog();
        }
    }
}
