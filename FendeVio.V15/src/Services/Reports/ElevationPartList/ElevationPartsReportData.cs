/*
 * Bundles the user, elevation model, company, vendor and grouped parts list that one elevation
 * parts report is built from, as a COM-visible object.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [ComVisible(true)]
    [Guid("bba97ab4-2cd1-4de7-9364-9ac43a904433")]
    public class ElevationPartsReportData
    {
        public User User { get; set; }
        public ElevationModel Elevation { get; set; }
        public Company Company { get; set; }
        public Vendor Vendor { get; set; }
        public PartsReportListItems PartList { get; set; }
    }
}
