/*
 * Generates elevation glass reports for the given elevation ids of a job, together with company
 * and vendor.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services.Reports.ElevationGlass
{
    [Guid("057E25CC-34FD-4DBB-ABD5-9FAD4DEAE4CF")]
    [ComVisible(true)]
    public interface IElevationGlassReportService
    {
        ElevationGlassReportDataList GenerateReports(Job job, IntList elevationIds, Company company, Vendor vendor);
    }
}
