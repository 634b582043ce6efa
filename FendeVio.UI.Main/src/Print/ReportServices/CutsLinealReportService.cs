/*
 * Backs the cuts lineal report: PrintReport converts each incoming object into a
 * CutsLinealReportRow, keeps the list in a private static property and opens a modal viewer, and
 * GetRows, the data-object select method, returns that list, or null before the first call. Unlike
 * a cast, the conversion accepts objects of any type and copies values across by property name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FendeVio.Print.DataObjects;
using FendeVio.Reports;

namespace FendeVio.Print.ReportServices
{
    [DataObject]
    public class CutsLinealReportService : IReportsService
    {
        static List<CutsLinealReportRow> CutsLinealReportRows { get; set; }

        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public List<CutsLinealReportRow> GetRows()
        {
            return CutsLinealReportRows;
        }

        public void PrintReport(IEnumerable<object> dataSource)
        {
            SetDataSource(dataSource);
            OpenReportViewer();
        }

        private void SetDataSource(IEnumerable<object> dataSource)
        {
            CutsLinealReportRows = dataSource.Select(ParseToCutsLinealReportRow).ToList();
        }

        public CutsLinealReportRow ParseToCutsLinealReportRow(object obj)
        {
            CutsLinealReportRow newRow = new();

            // Only public instance properties of the source's runtime type are read; source
            // properties with no same-named target are skipped, and target properties with no
            // source keep their defaults.
            var properties = obj.GetType().GetProperties();

            foreach (var prop in properties)
            {
                var propValue = prop.GetValue(obj);
                
                var targetProperty = typeof(CutsLinealReportRow).GetProperty(prop.Name);
                
                if (targetProperty != null)
                {
                    // SetValue does no narrowing conversion, so a double source value for the
                    // float Multiplier, for example, throws here.
                    targetProperty.SetValue(newRow, propValue);
                }
            }
            
            return newRow;
        }

        void OpenReportViewer()
        {
            ReportViewerWindow viewer = new (ReportType.CutsLinealReport) { Width = 1200, Height = 800 };
            viewer.ShowDialog();
        }
    }
}
