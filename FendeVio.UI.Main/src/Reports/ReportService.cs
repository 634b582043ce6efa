/*
 * Implements IReportService with a ShowReport that ignores both arguments and does nothing.
 */
using FendeVio.Reports.Data;

namespace FendeVio.Reports
{
    public class ReportService : IReportService
    {
        public void ShowReport(IReport report, object reportData)
        {
            
        }
    }
}
