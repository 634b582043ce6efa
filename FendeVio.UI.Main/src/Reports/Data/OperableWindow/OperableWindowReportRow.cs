/*
 * Plain data rows for the operable window report: one row per window description and size,
 * carrying a quantity and a per-elevation breakdown of quantities, along with job contact details.
 */
using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Reports.Data.GlassPerElevation;

namespace FendeVio.Reports.Data.OperableWindow
{
    public class OperableWindowReportRow
    {
        public string JobName { get; set; }
        public string VendorName { get; set; }
        public string Phone { get; set; }
        public string Company { get; set; }
        public string Estimator { get; set; }
        public string Email { get; set; }
        public string Description { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Quantity { get; set; }

        /// <summary>
        /// Starts as an empty list, so items can be added without a null check.
        /// </summary>
        public List<ElevationOperableWindowItemReportRow> QuantityByElevation { get; set; } = new List<ElevationOperableWindowItemReportRow>();
    }

    public class ElevationOperableWindowItemReportRow
    {
        public string ElevationName { get; set; }
        public string ElevationId { get; set; }
        public double Quantity { get; set; }
    }
}
