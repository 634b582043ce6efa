/*
 * Holds one row of the final parts report. It wraps a Part and copies the finish and alternate
 * part number from an expanded misc part list item, while job, vendor, contact, quantity, price
 * and weight fields are set by whoever builds the row. Part facts are read live through the
 * private Part, and the settable totals are never computed here except TotalPriceByUnit. The full
 * part number is fixed once at construction from the suffix style, the part handling and the
 * finish suffix.
 */
using System;
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.Reports.Data.FinalParts
{
    public class FinalPartsReportRow
    {
        public FinalPartsReportRow(
            Part part,
            ExpandedMiscPartListItem mpli,
            PartSuffixStyle partSuffixStyle,
            string jobName,
            string vendorName,
            string jobFinishName,
            string howCreated)
        {
            Part = part;
            Finish = mpli.Finish;
            // Finish.Name is read right away, so mpli and its Finish must not be null.
            FinishName = Finish.Name;
            PartSuffixStyle = partSuffixStyle;
            JobName = jobName;
            VendorName = vendorName;
            JobFinishName = jobFinishName;
            HowCreated = howCreated;
            // ComputeFullPartNumber reads Part, Finish and PartSuffixStyle, so it must run after
            // all three are assigned. Moved earlier, it would see unset values.
            FullPartNumber = ComputeFullPartNumber();
            AlternatePartNumber = mpli.AlternatePartNumber;
        }

        private Part Part { get; }

        public Finish Finish { get; }

        public PartSuffixStyle PartSuffixStyle { get; }

        public string JobName { get; set; }

        public string VendorName { get; set; }

        public string JobFinishName { get; set; }

        public string FinishName { get; set; }

        public double Quantity { get; set; }

        public string PartNumber => Part.PartNumber;

        public string AlternatePartNumber { get; }

        public string DisplayPartNumber => Part.DisplayPartNumber;

        public string FullPartNumber { get; }

        public string Description => Part.Description;

        public string PartType => Part.Type;

        public int PackagesToOrder { get; set; }

        public int PackageQuantity => Part.UnitsPerPackage;

        public decimal UnitPrice { get; set; }

        public float Multiplier => Part.Multiplier;

        public decimal TotalPrice { get; set; }

        public bool PriceByPackage { get; set; }

        public decimal TotalPriceByUnit => UnitPrice * (decimal)Quantity;

        public float Weight => Part.Weight;

        public float TotalWeight { get; set; }

        public decimal GrandTotalPrice { get; set; }

        public float GrandTotalWeight { get; set; }

        public float StockLength => Part.Length;

        public string Company { get; set; }

        public string Estimator { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public PartHandling PartHandling => Part.Handling;

        public decimal PackagePrice { get; set; }

        public string HowCreated { get; set; }

        public double StockQuantity { get; set; }

        /// <summary>
        /// Chooses the number by suffix style. With None, only Optimize parts get the finish
        /// suffix. With Virtual, Optimize parts also get encoded length digits. Any other style
        /// returns the bare display number.
        /// </summary>
        private string ComputeFullPartNumber()
        {
            string suffix;

            if (PartSuffixStyle == PartSuffixStyle.None)
            {
                if (Part.Handling == PartHandling.Optimize)
                {
                    suffix = Finish.PartSuffix;
                    return Part.DisplayPartNumber + suffix;
                }
                else
                {
                    return Part.DisplayPartNumber;
                }
            }
            else if (PartSuffixStyle == PartSuffixStyle.Virtual)
            {
                if (Part.Handling != PartHandling.Optimize)
                {
                    return Part.DisplayPartNumber;
                }

                // This is an exact float comparison, so a length of exactly 291 gets the suffix
                // but no length digits.
                if (Part.Length == 291f)
                {
                    return Part.DisplayPartNumber + Finish.PartSuffix;
                }

                // For example, a length of 30 gives floor(2.5) = 2, padded to "02", and 30 % 12 =
                // 6 gives "6". The result is display number + suffix + "026". Once the quotient
                // reaches 100, it takes three or more digits.
                string virtualLength = ((int)Math.Floor(Part.Length / 12d))
                                           .ToString("00");
                string degrees = (Part.Length % 12d).ToString("0");

                return Part.DisplayPartNumber + Finish.PartSuffix + virtualLength + degrees;
            }

            return Part.DisplayPartNumber;
        }
    }
}
