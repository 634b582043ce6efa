/*
 * Writes final glass lists to CSV files with CsvHelper and reports the outcome through toast
 * notifications. Both exports write their header line straight to the underlying StreamWriter,
 * then one CsvWriter record per item. Each record's fields must follow the header's column order.
 * Area totals are converted with a divisor from GlassBlockMath: in the final glass export it is
 * chosen once for the whole file from the job's metric flag, and in the glass-to-order export it
 * is chosen per item from its product. Any failure, from opening the path to writing a field, ends
 * in an error toast rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using CsvHelper;
using FendeVio.Core.Util;
using FendeVio.Modules.Reports.Data.FinalGlass;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;

namespace FendeVio.UI.Main.Reports.Exports
{
    public class GlassExports
    {
        /// <summary>
        /// The final glass list, one line per grouped item. Areas are in square feet, or square
        /// metres for a metric job.
        /// </summary>
        public void ExportFinalGlassCsv(IEnumerable<FinalGlassReportListItem> items, string path, Notifier toaster, bool isMetric)
        {
            try
            {
                var unit = isMetric ? "m²" : "sqft";
                var divisor = GlassBlockMath.SquareBaseUnitsPerSquareLargeUnit(isMetric);
                // Because leaveOpen is false, disposing the CsvWriter at the end of the using
                // block also closes this StreamWriter, which flushes the file before the success
                // toast appears.
                var writer = new StreamWriter(path);
                var culture = new CultureInfo("en-US");
                using (var csvWriter = new CsvWriter(writer, culture, leaveOpen: false))
                {
                    // Written directly to the StreamWriter before any CsvWriter field, so it
                    // becomes the first line. Its 21 columns map one to one onto the WriteField
                    // calls below, so a column added here needs a field in the same place.
                    writer.WriteLine($"Quantity,Description,Type,Label,Thickness,Width,Height,Is Special Shape,Price / {unit},Block Width,Block Height,Block Total,Area Each,Area Total,Total Price (Combined),Block Area,Min Area,Total Price (Block Area),Glass Supplier,Color,Product Id");
                    foreach (var item in items)
                    {
                        csvWriter.WriteField(item.Quantity);
                        csvWriter.WriteField(item.Description);
                        csvWriter.WriteField(item.GlassTypeName);
                        csvWriter.WriteField(item.Label);
                        csvWriter.WriteField(item.UnitThickness);
                        csvWriter.WriteField(MathEx.RoundTo64th(item.Width));
                        csvWriter.WriteField(MathEx.RoundTo64th(item.Height));
                        csvWriter.WriteField(item.IsSpecialShape);
                        csvWriter.WriteField(item.PricePerSquareUnit);
                        csvWriter.WriteField(item.BlockWidth);
                        csvWriter.WriteField(item.BlockHeight);
                        // Block Total is the per-piece block area in large units times the
                        // quantity, rounded to three places. For example, a BlockArea / divisor of
                        // 2.5 with Quantity 4 gives 10.
                        csvWriter.WriteField(Math.Round(item.BlockArea / divisor * item.Quantity, 3));
                        // Area is written as stored, without the divisor: first per piece, then
                        // multiplied by the quantity.
                        csvWriter.WriteField(item.Area);
                        csvWriter.WriteField(item.Area * item.Quantity);
                        csvWriter.WriteField(item.BlockPrice * item.Quantity);
                        csvWriter.WriteField(Math.Round(item.BlockArea / divisor, 3));
                        csvWriter.WriteField(item.MinimumBlockArea);
                        csvWriter.WriteField(Math.Round(item.TotalPriceByBlock, 2));
                        csvWriter.WriteField(item.Supplier);
                        csvWriter.WriteField(item.Color);
                        csvWriter.WriteField(item.GlassId);
                        csvWriter.NextRecord();
                    }
                }

                toaster.ShowSuccess("Final Glass CSV created: " + path, OpenFolderOptions(path));
            }
            catch (Exception e)
            {
                toaster.ShowError(e.Message);
            }
        }

        /// <summary>
        /// The glass to order, one line per location and size. <paramref name="messageOptions"/> is
        /// given to the success toast; null opens the file's folder when the toast is clicked.
        /// </summary>
        public void ExportGlassToOrderCsv(IEnumerable<FinalGlassReportListItem> items, string path, Notifier toaster, MessageOptions? messageOptions)
        {
            try
            {
                var writer = new StreamWriter(path);
                var culture = new CultureInfo("en-US");
                using (var csvWriter = new CsvWriter(writer, culture, leaveOpen: false))
                {
                    writer.WriteLine("Quantity,Location,Width,Height,Block,BlockTotal,AreaEach,AreaTotal,Elevation,Description,Label,Type");
                    foreach (var item in items)
                    {
                        // The divisor follows each item's own product, so in one file each row's
                        // block total is in the units of its own product.
                        var divisor = GlassBlockMath.SquareBaseUnitsPerSquareLargeUnit(item.Product.IsMetric);
                        csvWriter.WriteField(item.Quantity);
                        csvWriter.WriteField(item.LocationCode);
                        csvWriter.WriteField(item.Width);
                        csvWriter.WriteField(item.Height);
                        csvWriter.WriteField(item.BlockDimensions);
                        // Values here are cut to three places with Truncate rather than rounded,
                        // so 1.2349 becomes 1.234. Width and Height are written unrounded, unlike
                        // in the final glass export.
                        csvWriter.WriteField(Math.Truncate(item.BlockArea / divisor * item.Quantity * 1000) / 1000);
                        csvWriter.WriteField(Math.Truncate(item.Area * 1000) / 1000);
                        csvWriter.WriteField(Math.Truncate(item.Area * item.Quantity * 1000) / 1000);
                        csvWriter.WriteField(item.ElevationCode);
                        csvWriter.WriteField(item.Description);
                        csvWriter.WriteField(item.Label);
                        csvWriter.WriteField(item.GlassTypeName);
                        csvWriter.NextRecord();
                    }
                }

                // The caller's options take precedence. Without them, clicking the toast opens
                // Explorer with the file selected.
                toaster.ShowSuccess("Glass To Order CSV created: " + path, messageOptions ?? OpenFolderOptions(path));
            }
            catch (Exception e)
            {
                toaster.ShowError(e.Message);
            }
        }

        private static MessageOptions OpenFolderOptions(string path) => new MessageOptions
        {
            UnfreezeOnMouseLeave = true,
            NotificationClickAction = _ => Process.Start("explorer.exe", "/select, \"" + path + "\""),
        };
    }
}
