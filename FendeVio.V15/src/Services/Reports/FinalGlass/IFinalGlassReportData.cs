/*
 * Settings for a final glass report: user, company, vendor, job, title, a query string, a supplier
 * flag, and ADODB vendor and master connections.
 */
using System.Runtime.InteropServices;

using ADODB;

using FendeVio.Entities;

namespace FendeVio.Services.Reports.FinalGlass
{
    [Guid("FC3485BB-BC70-452A-A712-D07565CF490B")]
    [ComVisible(true)]
    public interface IFinalGlassReportData
    {
        User User { get; set; }
        Company Company { get; set; }
        Vendor Vendor { get; set; }
        Job Job { get; set; }
        string Title { get; set; }
        string Query { get; set; }
        bool ShouldShowSupplier { get; set; }
        Connection VendorConnection { get; set; }
        Connection MasterConnection { get; set; }
    }
}
