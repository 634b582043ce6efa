/*
 * Bundles the user, job, company, vendor and elevation list that a job-level elevation report
 * needs, as a COM-visible object.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [ComVisible(true)]
    [Guid("B418FBBB-314B-4D3C-91F7-4C94049B9C3E")]
    public class ElevationReportData
    {
        public User User { get; set; }
        public Job Job { get; set; }
        public Company Company { get; set; }
        public Vendor Vendor { get; set; }
        public ElevationList ElevationList { get; set; }
    }
}
