/*
 * Builds final parts report data from a job, user, company, vendor and report items.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services.Reports.FinalParts
{
    [Guid("5631b73c-9762-4fa9-8dd2-67b4a6739852")]
    [ComVisible(true)]
    public interface IFinalPartsReportService {
        FinalPartsReportData CreateReportData(Job job, User user, Company company, Vendor vendor, FinalPartsReportItems finalPartsReportItems);
    }
}
