/*
 * Declares the service that turns a list of operable window items into the rows of the operable
 * window report.
 */
using System.Collections.Generic;

namespace FendeVio.Reports.Data.OperableWindow
{
    /// <summary>Rows of the operable window report.</summary>
    public interface IOperableWindowReportDataService
    {
        IEnumerable<OperableWindowReportRow> GetOperableWindowReportData(List<Models.OperableWindowItem> operableWindowItems);
    }
}
