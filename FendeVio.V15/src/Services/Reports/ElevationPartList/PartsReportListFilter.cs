/*
 * Holds the criteria for PartsReportListItems.Filter. Text fields apply when they are not blank,
 * while Length and Quantity apply only when their IsActive flag is true, so zero can be searched
 * for.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [ComVisible(true)]
    [Guid("d4393476-e03b-4a78-8230-0b5eebab88c9")]
    public class PartsReportListFilter
    {
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public string PartType { get; set; }
        public double Length { get; set; }
        public bool LengthFilterIsActive { get; set; }
        public int Quantity { get; set; }
        public bool QuantityFilterIsActive { get; set; }
    }
}
