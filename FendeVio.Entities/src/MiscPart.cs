/*
 * A miscellaneous part on a job elevation with its quantity, packaging, pricing and handling; it
 * derives how many packages to order and what one package costs.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    public class MiscPart
    {
        public int Id { get; set; }
        public int JobId { get; set; }
        public int ElevationId { get; set; }
        public int PartId { get; set; }
        public bool Save { get; set; }
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public string PartType { get; set; }
        public int PackageQuantity { get; set; }
        public float Quantity { get; set; }
        public float StockLength { get; set; }

        public decimal UnitPrice
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }
        public float Multiplier { get; set; }
        public float Weight { get; set; }
        public string ComponentType { get; set; }
        public string AddedBy { get; set; }
        public string FinishName { get; set; }
        public int HardwareCat { get; set; }

        [JsonIgnore]
        public int PackagesToOrder
        {
            get
            {
                // A zero or negative PackageQuantity counts as 1. Positive quantities round up and
                // others round down, so the result moves away from zero: 25 with packs of 10 gives
                // 3, and -25 gives -3.
                return this.Quantity > 0
                    ? (int)Math.Ceiling((double)this.Quantity / (this.PackageQuantity > 0 ? this.PackageQuantity : 1))
                    : (int)Math.Floor((double)this.Quantity / (this.PackageQuantity > 0 ? this.PackageQuantity : 1));
            }
        }
        [JsonIgnore]
        public decimal PackagePrice { get { return this.UnitPrice * this.PackageQuantity; } }
        public string Supplier { get; set; }
        public PartHandling Handling { get; set; }
        public string Note { get; set; }

        public MiscPart DeepCopy()
        {
            // MemberwiseClone copies each property value into a new object.
            return (MiscPart)this.MemberwiseClone();
        }
    }
}
