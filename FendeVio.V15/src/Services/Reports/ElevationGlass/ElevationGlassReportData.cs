/*
 * Bundles the user, elevation, company, vendor and lite list that one elevation glass report
 * needs, as a COM-visible object with settable properties.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.ElevationGlass
{
    [ComVisible(true)]
    [Guid("1DE6473F-4114-400F-B3A6-E8BECBD46154")]
    public class ElevationGlassReportData
    {
        public User User { get; set; }
        public Elevation Elevation { get; set; }
        public Company Company { get; set; }
        public Vendor Vendor { get; set; }
        public LiteList Lites { get; set; }
    }
}
