/*
 * Writes a flat CSV with one record per final-parts item: quantity, part data, unit price,
 * multiplier, total and finish. When PartHandling is 1, the unit price is multiplied by 12, and
 * the scaled price is used both in the price column and in the total. Ownership of the file, the
 * header handling and the toast flow work like the other export classes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ToastNotifications;
using ToastNotifications.Core;
using FendeVio.Reports.Data;
using CsvHelper;
using ToastNotifications.Messages;

namespace FendeVio.UI.Main.Reports.Exports
{
    public class FinalPartsExports
    {
        public void ExportCsv(List<FinalPartsReportDataItem> dataSource, string path, Notifier toaster)
        {
            try
            {
                var writer = new StreamWriter(path);
                CultureInfo culture = new CultureInfo("en-US");
                using (var csvWriter = new CsvWriter(writer, culture, leaveOpen: false))
                {
                    // The header is written raw to the stream, ahead of any field.
                    writer.WriteLine("Quantity,PartNumber,Description,PartType,UnitPrice,Multiplier,Total,Finish");
                    foreach (var item in dataSource)
                    {
                        // Quantity is held as a double so the total below uses double arithmetic.
                        double quantity = item.Quantity;

                        csvWriter.WriteField(quantity);
                        csvWriter.WriteField(item.PartNumber);
                        csvWriter.WriteField(item.Description);
                        csvWriter.WriteField(item.PartType);
                        // The decimal price is converted to double, so the price and total columns
                        // are written with double formatting.
                        var price = decimal.ToDouble(item.UnitPrice);
                        // For example, a unit price of 2.50 with PartHandling 1 is written as 30,
                        // and with quantity 4 and multiplier 2 the total is 240.
                        if (item.PartHandling == 1)
                        {
                            price = price * 12;
                        }
                        csvWriter.WriteField(price);
                        csvWriter.WriteField(item.Multiplier);
                        // Total is quantity times the possibly scaled price times Multiplier.
                        csvWriter.WriteField(quantity * price * item.Multiplier);
                        csvWriter.WriteField(item.FinishName);

                        csvWriter.NextRecord();
                    }
                }

                toaster.ShowSuccess($"Final Parts by Unit Report CSV created: {path}", new MessageOptions
                {
                    UnfreezeOnMouseLeave = true,
                    NotificationClickAction = _ =>
                    {
                        Process.Start("explorer.exe", $"/select, \"{path}\"");
                    },
                });
            }
            catch (Exception ex)
            {
                // The success toast is skipped, and any partially written file stays on disk.
                toaster.ShowError(ex.Message);
            }
        }
    }
}
