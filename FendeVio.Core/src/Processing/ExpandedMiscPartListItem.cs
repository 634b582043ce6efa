using System;
using FendeVio.Models;

namespace FendeVio.Core.Processing
{
    public class ExpandedMiscPartListItem : MiscPartListItem
    {
        public ExpandedMiscPartListItem(Part part, Finish finish)
        {
            // Both arguments are dereferenced or needed for pricing, so null is rejected up front.
            if (part == null)
                throw new ArgumentNullException(nameof(part));
            if (finish == null)
                throw new ArgumentNullException(nameof(finish));

            Part = part;
            PartId = part.Id;
            PartNumber = part.PartNumber;
            Finish = finish;
        }
        public Part Part { get; set; }
        public MiscPartSource Source { get; set; }
        public decimal PackagePrice { get; set; }
        public string AlternatePartNumber { get; set; }
        /// <summary>
        /// The computed unit price of this part. Will equal the formula for completed product parts
        /// or otherwise the same as the UnitPrice of the part definition.
        /// 
        /// For example, if a spacer is included in an IGU, its unit price will be the
        /// total unit price for the IGU.
        /// </summary>
        public decimal UnitPrice 
        {
            get
            {
                // Evaluated on every read with the current PackagePrice. Part must not be null,
                // which the constructor ensures unless the setter later assigns null.
                return Part.GetUnitPrice(this.PackagePrice);
            }
        }
        public double StockQuantity { get; set; }
    }
}
