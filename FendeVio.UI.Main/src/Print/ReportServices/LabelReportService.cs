/*
 * Backs the cut list label report: PrintReport casts every item to CutListLabelReportRow, stores
 * the list statically for GetRows, the data-object select method, and opens a modal viewer whose
 * report layout is chosen from the label format.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FendeVio.Reports;
using FendeVio.Reports.DataObjects;

namespace FendeVio.Print.ReportServices
{
    [DataObject]
    public class LabelReportService : IReportsService
    {
        public static List<CutListLabelReportRow> CutListLabelReportRows { get; set; }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public List<CutListLabelReportRow> GetRows()
        {
            return CutListLabelReportRows;
        }
        
        public void PrintReport(IEnumerable<object> dataSource)
        {
            SetDataSource(dataSource);
            OpenReportViewer();
        }
        
        private void OpenReportViewer()
        {
            // The first row's LabelFormat picks the layout for all rows; with no rows the default
            // "Small1" gives LabelReportSmall. "Small1" and "Small2" share the small layout,
            // "Large1" gives LabelReportLarge and "Large2" LabelReportLargeB; any other value,
            // null included, keeps CutsLinealReport.
            var labelFormat = "Small1";
            ReportType reportType = ReportType.CutsLinealReport;

            if (CutListLabelReportRows != null && CutListLabelReportRows.Count > 0)
            {
                labelFormat = CutListLabelReportRows.FirstOrDefault().LabelFormat;
            }

            if (labelFormat is "Small1" or "Small2")
            {
                reportType = ReportType.LabelReportSmall;
            }
            else if (labelFormat is "Large1")
            {
                reportType = ReportType.LabelReportLarge;
            }
            else if (labelFormat is "Large2")
            {
                reportType = ReportType.LabelReportLargeB;
            }
            
            ReportViewerWindow viewer = new (reportType) { Width = 1200, Height = 800 };
            
            viewer.ShowDialog();
        }
        
        private void SetDataSource(IEnumerable<object> dataSource)
        {
            CutListLabelReportRows = dataSource.Cast<CutListLabelReportRow>().ToList();
        }
    }
}
