/*
 * A COM-visible final parts line whose package price and total are derived from its unit price,
 * package size, packages to order and the part's multiplier. Money values are marshalled as COM
 * Currency.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.FinalParts
{
    [ComVisible(true)]
    [Guid("a714ae34-96f6-4092-a885-65fe92ed901e")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class FinalPartsReportItem
    {
        public int PartId { get; set; }

        public Finish Finish { get; set; }

        public float StockLength { get; set; }

        public int Quantity { get; set; }

        public Part Part { get; set; }

        public int PackagesToOrder { get; set; }

        public decimal UnitPrice
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        public decimal PackagePrice
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get { return UnitPrice * PackageQuantity; }
        }

        public int PackageQuantity { get; set; }

        /// <summary>
        /// Computes PackagesToOrder × UnitPrice × PackageQuantity × Part.Multiplier, and Part must
        /// be set. For example, 3 packages of 10 at 2.00 with multiplier 0.5 give 3 × 20.00 × 0.5 =
        /// 30.00.
        /// </summary>
        public decimal Total
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get { return PackagesToOrder * PackagePrice * (decimal)Part.Multiplier; }
        }

        public string Supplier => Part.Supplier;
        public string PartNumber { get; set; }
    }
}
