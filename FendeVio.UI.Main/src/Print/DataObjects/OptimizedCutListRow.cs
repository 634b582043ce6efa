/*
 * Describes the rows of the optimized cut list report: each row carries job and vendor header text
 * plus one part, and nests a list of stock pieces, each holding the cuts laid out on it.
 * OptimizedCustListReportService stores lists of these rows for its report viewer, keeping only
 * items of this type.
 */
using System.Collections.Generic;

namespace FendeVio.Print.DataObjects
{
    public class OptimizedCutListRow
    {
        public string JobName { get; set; }
        public string VendorName { get; set; }
        public string Phone { get; set; }
        public string Company { get; set; }
        public string Estimator { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        public string FinishName { get; set; }
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public float StockLength { get; set; }
        public string AssemblyName { get; set; }
        public int RequiredSL { get; set; }
        public double ActualLinealFeet { get; set; }

        /// <summary>
        /// Null unless whoever builds the row sets it; nothing here creates the list.
        /// </summary>
        public List<StockData> Stocks { get; set; }
        
        public double AverageYield { get; set; }
    }

    public class StockData
    {
        public double StockNumber { get; set; }

        public List<StockCut> CutLengths { get; set; }
    }

    public class StockCut
    {
        public double Length { get; set; }
        
        public int Number { get; set; }
        
        public string ElevationCode { get; set; }
        
        public string DisplayText { get; set; }
    }
}
