/*
 * Writes a metal recap CSV from the data source's optimized cuts. Drops and cleanup cuts are
 * removed, and the rest are grouped by part number, cut length and finish, giving one row per
 * group. On success a toast appears, and clicking it opens Explorer with the file selected. Any
 * exception shows an error toast instead of propagating.
 */
using CsvHelper;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using ToastNotifications.Messages;
using FendeVio.Reports.Data;

namespace FendeVio.UI.Main.Reports.Exports
{
    public class CutListExports
    {
        public void ExportMetalRecapCsv(IFendeVioReportDataSource dataSource, string path, ToastNotifications.Notifier toaster)
        {
            try
            {
                var cuts = dataSource.GetOptimizedCuts();

                // filter
                cuts = cuts.Where(c => !c.IsDrop && !c.CutIsForCleanup).ToList();

                // grouped dataset
                // 
                //  Group By:
                //  PartNumber ("Part #")
                //  CutLength ("Cut Length")
                //  FinishName ("Finish")


                var streamWriter = new StreamWriter(path);
                // A fixed en-US culture keeps number formatting, such as the decimal point, the
                // same on every machine.
                CultureInfo info = new CultureInfo("en-US");

                using (CsvWriter csv = new CsvWriter(streamWriter, info))
                {

                    // The header goes straight to the StreamWriter, bypassing CsvWriter, so its
                    // names are unquoted and separated by ", ". Its seven columns match the seven
                    // fields written per row.
                    streamWriter.WriteLine("Part #, Description, Stock Length, Stock Qty, Cut Qty, Cut Length, Finish");
                    var grouped = cuts.GroupBy(x => new { x.PartNumber, x.CutLength, x.FinishName });

                    foreach (var g in grouped)
                    {
                        // Description, stock length, stock quantity and finish come from the
                        // group's first cut. For example, three cuts sharing part, length and
                        // finish give one row with Cut Qty 3.
                        var cut = g.First();

                        csv.WriteField(cut.PartNumber);
                        csv.WriteField(cut.PartDescription);
                        csv.WriteField(cut.StockLength);
                        csv.WriteField(cut.StocksRequired);
                        csv.WriteField(g.Count());  // cut qty
                        csv.WriteField(g.Key.CutLength);
                        csv.WriteField(cut.FinishName);
                        csv.NextRecord();
                    }
                }

                toaster.ShowSuccess($"Metal Recap Report CSV created: {path}", new ToastNotifications.Core.MessageOptions()
                {
                    UnfreezeOnMouseLeave = true,
                    NotificationClickAction = new Action<ToastNotifications.Core.NotificationBase>(x =>
                    {
                        // "/select," makes Explorer open the folder with the file highlighted.
                        Process.Start("explorer.exe", $@"/select, ""{path}""");
                    })
                });

            }
            catch (Exception e)
            {
                toaster.ShowError($"Error exporting CSV file: {e.Message}");
            }

        }
    }
}
