/*
 * Backs the final glass report: PrintReport casts every item to FinalGlassReportRow, stores the
 * list in a static property shared by all instances and opens a modal 1200×800 viewer, and
 * GetRows, the data-object select method, returns that list, or null before the first call. An
 * item of another type makes the cast throw before the viewer opens.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using FendeVio.Modules.Reports.Data.FinalGlass;
using CsvHelper;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Reports;

namespace FendeVio.Print.ReportServices
{
    [DataObject]
    public class FinalGlassReportService : IReportsService
    {
        public static List<FinalGlassReportRow> FinalGlassReportRows { get; set; }
        
        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public List<FinalGlassReportRow> GetRows()
        {
            return FinalGlassReportRows;
        }

        public void PrintReport(IEnumerable<object> dataSource)
        {
            SetDataSource(dataSource);
            OpenReportViewer();
        }

        void OpenReportViewer()
        {
            ReportViewerWindow viewer = new (ReportType.FinalGlassReport) { Width = 1200, Height = 800 };
            viewer.ShowDialog();
        }

        private void SetDataSource(IEnumerable<object> dataSource)
        {
            FinalGlassReportRows = dataSource.Cast<FinalGlassReportRow>().ToList();
        }
    }
}
