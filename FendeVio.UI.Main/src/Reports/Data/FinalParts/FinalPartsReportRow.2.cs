/*
 * Builds one row of the final parts report from a part, its expanded list item and job and vendor
 * text. Most part facts are read straight through from Part, while quantities, prices and totals
 * are settable and filled in by the service. The constructor takes the finish from the list item
 * and computes FullPartNumber once, so the number depends on the vendor's suffix style and, for
 * extrusions, on the stock length.
 */
using System;
using FendeVio.Models;
using FendeVio.Core.Processing;

namespace FendeVio.Reports.Data.FinalParts
{
    public class FinalPartsReportRow
    {
        /// <summary>
        /// Assignment order matters: Part, Finish and PartSuffixStyle must be set before
        /// ComputeFullPartNumber runs, because it reads all three. FinishName is read from the list
        /// item's finish, so an item with a null Finish fails here.
        /// </summary>
        public FinalPartsReportRow(Part part, ExpandedMiscPartListItem mpli, PartSuffixStyle partSuffixStyle, string jobName, string vendorName, string jobFinishName, string howCreated)
        {
            // Use constructor param
            this.Part = part;
            this.Finish = mpli.Finish;
            this.FinishName = Finish.Name;
            this.PartSuffixStyle = partSuffixStyle;
            this.JobName = jobName;
            this.VendorName = vendorName;
            this.JobFinishName = jobFinishName;
            this.HowCreated = howCreated;
            this.FullPartNumber = ComputeFullPartNumber();
            this.AlternatePartNumber = mpli.AlternatePartNumber;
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
        /// <summary>
        /// Unit price times quantity, with no multiplier applied; e.g. 2.50 × 4 gives 10.00.
        /// </summary>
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
        #region Methods
        /// <summary>
        /// Prefix style appends the finish suffix to extrusions, plus a length code unless Length
        /// is 291. Suffix style appends only the finish suffix to extrusions. Every other case
        /// returns DisplayPartNumber alone.
        /// </summary>
        private string ComputeFullPartNumber()
        {
            if (PartSuffixStyle == PartSuffixStyle.Prefix)
            {
                if (Part.Handling == PartHandling.Extrusion)
                {
                    if (Part.Length != 291f)
                    {
                        // Feet are zero-padded to two digits and inches follow unpadded: Length
                        // 100 gives "08" and "4", so the number ends with the finish suffix
                        // followed by 084.
                        var feet = ((int)Math.Floor(Part.Length / 12.0)).ToString("00");
                        var inches = (Part.Length % 12.0).ToString("0");

                        return Part.DisplayPartNumber + Finish.PartSuffix + feet + inches;
                    }
                    else
                    {
                        return Part.DisplayPartNumber + Finish.PartSuffix;
                    }
                }
                else
                {
                    return Part.DisplayPartNumber;
                }
            }
            else if (PartSuffixStyle == PartSuffixStyle.Suffix)
            {
                if (Part.Handling == PartHandling.Extrusion)
                {
                    return Part.DisplayPartNumber + Finish.PartSuffix;
                }
                else
                {
                    return Part.DisplayPartNumber;
                }
            }

            return Part.DisplayPartNumber;
        }
        #endregion
    }
}
