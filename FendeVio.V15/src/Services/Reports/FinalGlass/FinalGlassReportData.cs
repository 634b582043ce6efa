/*
 * Settings for the final glass report: a title, a query, whether to show the supplier, and the
 * ADODB connections to the vendor and master databases. It also carries whatever ReportDataBase
 * holds.
 */
using ADODB;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.FinalGlass
{
    [ComVisible(true)]
    [Guid("FF5FD0D8-2BE6-42A3-9226-5EE1DB792FC7")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FinalGlassReportData : ReportDataBase,IFinalGlassReportData
    {
        public bool ShouldShowSupplier { get; set; }
        public string Title { get; set; }
        public string Query { get; set; }
        public Connection VendorConnection { get; set; }
        public Connection MasterConnection { get; set; }
    }
}
