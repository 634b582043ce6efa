/*
 * One grouped line of a parts report. PartNumber and Description read through Part, which must be
 * set. Without an Elevation, the line is named "(Manual Adjustments)", has no code and sorts with
 * index 0.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [ComVisible(true)]
    [Guid("751ae363-16f8-4d76-bafa-f3d49d7649b4")]
    public class PartsReportListItem
    {
        public Part Part { get; set; }
        public string PartNumber => Part.PartNumber;
        public string Description => Part.Description;
        public string PartType { get; set; }
        public double Length { get; set; }
        public string LengthString { get; set; }
        public int Quantity { get; set; }
        public Elevation Elevation { get; set; }
        public string ElevationName => Elevation?.Name ?? "(Manual Adjustments)";
        public string ElevationCode => Elevation?.Code;
        public int ElevationSortIndex => Elevation?.SortIndex ?? 0;
    }
}
