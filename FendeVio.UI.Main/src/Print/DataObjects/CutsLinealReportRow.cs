// ReSharper disable InconsistentNaming
namespace FendeVio.Print.DataObjects
{
    /// <summary>
    /// CutsLinealReportService fills this row by reflection, copying each public property of the
    /// source object whose name matches one here. Renaming a property here stops it being filled
    /// without error, and a same-named source property whose value cannot be assigned to this type
    /// makes the copy throw.
    /// </summary>
    public class CutsLinealReportRow
    {
        public string JobName { get; set; }
        public string VendorName { get; set; }
        public string FinishName { get; set; }
        public string Fax { get; set; }
        public int Units { get; set; }
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public string PartType { get; set; }
        public decimal UnitPrice { get; set; }
        public float Multiplier { get; set; }
        public decimal Total { get; set; }
        public decimal GrandTotal { get; set; }
        public string Company { get; set; }
        public string Estimator { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
    }
}
