/*
 * Writes final parts report items as CSV in four layouts. There is a general comma-separated
 * report with a header row and currency-formatted prices, plus headerless order formats for
 * Trulite (pipe-delimited), YKK (part code and package count) and GTS (pipe-delimited, with a
 * computed net price). Each layout has a method that writes to a given TextWriter and a ToFile
 * method that creates the folder, creates the text file and passes the writer on. Writers use the
 * current culture, so number and currency text follows the machine's regional settings.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services.Reports.FinalParts;

namespace FendeVio.Services.Exports
{
    /// <summary>
    /// COM-visible with a fixed GUID; COM callers use IFinalPartsExportService as the default
    /// interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFinalPartsExportService))]
    [Guid("790a6a9c-56f7-41bd-a240-cdb6372fb7f8")]
    public class FinalPartsExportService : IFinalPartsExportService
    {
        /// <summary>
        /// vendorName and jobName are not written to the output.
        /// </summary>
        public void ExportCsv(FinalPartsReportItems items, string vendorName, string jobName, TextWriter textWriter)
        {
            using (var csv = new CsvWriter(textWriter, System.Globalization.CultureInfo.CurrentCulture))
            {
                // The header is written straight to textWriter before any field goes through the
                // CsvWriter, so it appears as the first line.
                textWriter.WriteLine("Part #,Description,Part Type,Quantity,Unit Price,Qty Per Package,Packages To Order,Package Price,Multiplier,Total,Finish");

                foreach (FinalPartsReportItem item in items)
                {
                    csv.WriteField(item.Part.PartNumber);
                    csv.WriteField(item.Part.Description);
                    csv.WriteField(item.Part.PartType);
                    csv.WriteField(item.Quantity);
                    // "C" gives currency text in the current culture, such as "$1,234.50" under US
                    // settings; CsvWriter quotes a field if it contains the delimiter.
                    csv.WriteField(item.UnitPrice.ToString("C"));
                    csv.WriteField(item.PackageQuantity);
                    csv.WriteField(item.PackagesToOrder);
                    csv.WriteField(item.PackagePrice.ToString("C"));
                    csv.WriteField(item.Part.Multiplier);
                    csv.WriteField(item.Total.ToString("C"));
                    csv.WriteField(item.Finish.Name);
                    csv.NextRecord();
                }
            }
        }

        /// <summary>
        /// One pipe-delimited record per item with no header; prices are raw numbers, not currency
        /// text.
        /// </summary>
        public void ExportTruliteCsv(Job job, FinalPartsReportItems items, TextWriter textWriter)
        {            
            using (var csv = new CsvWriter(textWriter, new CsvConfiguration(System.Globalization.CultureInfo.CurrentCulture) { Delimiter = "|" }))
            {

                // write data
                foreach (FinalPartsReportItem item in items)
                {
                    csv.WriteField(job.Name);
                    csv.WriteField(item.Finish.Name);
                    csv.WriteField(item.Quantity);
                    csv.WriteField(item.Part.PartNumber);
                    csv.WriteField(item.Part.Description);
                    csv.WriteField(item.Part.PartType);
                    csv.WriteField(item.PackagesToOrder);
                    csv.WriteField(item.PackageQuantity);
                    csv.WriteField(item.UnitPrice);
                    csv.WriteField(item.Part.Multiplier);
                    csv.WriteField(item.Total);
                    // The trailing empty field makes each record end with a pipe after the total.
                    csv.WriteField(string.Empty);
                    csv.NextRecord();
                }
            }
        }

        /// <summary>
        /// Disposing the CsvWriter in ExportYkkCsv, with CsvHelper's default of not leaving the
        /// writer open, also closes this file writer.
        /// </summary>
        public void ExportYkkCsvToFile(Job job, FinalPartsReportItems items, string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            var tw = File.CreateText(filePath);
            ExportYkkCsv(job, items, tw);
        }

        public void ExportYkkCsv(Job job, FinalPartsReportItems items, TextWriter textWriter)
        {
            using (var csv = new CsvWriter(textWriter, System.Globalization.CultureInfo.CurrentCulture))
            {
                // write data
                foreach (FinalPartsReportItem item in items)
                {
                    // YKK needs a 3rd character for sill extenders only.  Example: "AS2-E1F" = Extender | Anodized | Clear
                    string finishSuffix = item.Part.Finishes.Count > 1 ? item.Finish?.PartSuffix : string.Empty;

                    // YKK needs a 4th & 5th character for Stock Length 
                    string stockLengthCode = item.StockLength > 0 ? GetStockLengthSuffix(item.StockLength) : string.Empty;

                    // For example, part "AS2-E1" with finish suffix "F" and stock length 150.5
                    // becomes "AS2E1F1207".
                    csv.WriteField(item.Part.PartNumber.Replace("-", string.Empty) + finishSuffix + stockLengthCode);
                    csv.WriteField(item.PackagesToOrder);
                    csv.NextRecord();
                }
            }
        }

        /// <summary>
        /// Feet and inches, each padded to two digits. For example, 150.5 gives floor(150.5 / 12) =
        /// 12 and ceiling(150.5 % 12 = 6.5) = 7, so "1207".
        /// </summary>
        private string GetStockLengthSuffix(double stockLength)
        {
            string lengthInFeet = string.Format("{0:00}", Math.Floor(stockLength / 12));
            string lengthIncrement = string.Format("{0:00}", Math.Ceiling(stockLength % 12));

            return lengthInFeet + lengthIncrement;
        }

        public void ExportTruliteCsvToFile(Job job, FinalPartsReportItems items, string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            var tw = File.CreateText(filePath);
            ExportTruliteCsv(job, items, tw);
        }

        public void ExportCsvToFile(FinalPartsReportItems items, string vendorName, string jobName, string filePath)
        {
            // Ensure directory exists
            string directoryName = Path.GetDirectoryName(filePath);
            Directory.CreateDirectory(directoryName);

            // Open file for writing
            var streamWriter = File.CreateText(filePath);
            ExportCsv(items, vendorName, jobName, streamWriter);

            // After writing, the quoted folder path is started through the shell, which opens the
            // containing folder.
            Process.Start("\"" + directoryName + "\"");
        }

        public void ExportGtsCsvToFile(Job job, FinalPartsReportItems reportItems, string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            var tw = File.CreateText(filePath);
            ExportGtsCsv(job, reportItems, tw);
        }

        public void ExportGtsCsv(Job job, FinalPartsReportItems items, TextWriter textWriter)
        {
            using (var csv = new CsvWriter(textWriter, new CsvConfiguration(System.Globalization.CultureInfo.CurrentCulture) { Delimiter = "|" }))
            {
                // write data
                foreach (FinalPartsReportItem item in items)
                {
                    // First field is the vendor database file name without its folder or
                    // extension.
                    csv.WriteField(Path.GetFileNameWithoutExtension(job.VendorPath));
                    csv.WriteField(job.Name);
                    csv.WriteField(item.Finish.Name);
                    csv.WriteField(item.Part.PartNumber);
                    // Total pieces ordered: pieces per package times packages.
                    csv.WriteField(item.PackageQuantity * item.PackagesToOrder);
                    csv.WriteField(item.UnitPrice);
                    csv.WriteField(item.Part.PartType);
                    csv.WriteField(item.Part.Multiplier);
                    csv.WriteField(item.Total);
                    csv.WriteField(item.Part.Description);
                    // Net unit price, rounded to cents away from zero. For example, 2.50 × 0.45 =
                    // 1.125 becomes 1.13.
                    csv.WriteField(Math.Round(item.UnitPrice * (decimal)item.Part.Multiplier, 2, MidpointRounding.AwayFromZero));
                    csv.NextRecord();
                }
            }
        }
    }
}
