/*
 * Exports the first contractor markup sheet of a report data source to CSV, then toasts the
 * result. It writes one line per non-note row, repeating the job name and quote on each line.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using FendeVio.Reports.Data;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;

namespace FendeVio.UI.Main.Reports.Exports
{
    public class MarkupSummaryExport
    {
        /// <summary>
        /// Writes the contractor markup sheet: one line per sheet row (kind, label, price, rate,
        /// amount), after the job name and quote.
        /// </summary>
        public void ExportCsv(IFendeVioReportDataSource dataSource, string path, Notifier toaster)
        {
            try
            {
                // First throws when the source yields no sheet, and the catch below turns that
                // into an error toast. Any later sheets are ignored.
                var sheet = dataSource.GetContractorMarkupSheet().First();
                var writer = new StreamWriter(path);
                var culture = new CultureInfo("en-US");
                using (var csvWriter = new CsvWriter(writer, culture, leaveOpen: false))
                {
                    writer.WriteLine("Job Name,Quote,Kind,Label,Price,Rate,Amount");
                    // Rows whose Kind is exactly "Note" are skipped, and the comparison is
                    // case-sensitive.
                    foreach (var row in sheet.Rows.Where(r => r.Kind != "Note"))
                    {
                        csvWriter.WriteField(sheet.JobName);
                        csvWriter.WriteField(sheet.Quote);
                        csvWriter.WriteField(row.Kind);
                        csvWriter.WriteField(row.Label);
                        csvWriter.WriteField(row.Price);
                        csvWriter.WriteField(row.Rate);
                        csvWriter.WriteField(row.Amount);
                        csvWriter.NextRecord();
                    }
                }

                // The file is already closed when the using block ends, so clicking the toast
                // opens Explorer with the complete file selected.
                toaster.ShowSuccess("Markup Summary CSV created: " + path, new MessageOptions
                {
                    UnfreezeOnMouseLeave = true,
                    NotificationClickAction = _ => Process.Start("explorer.exe", "/select, \"" + path + "\""),
                });
            }
            catch (Exception e)
            {
                toaster.ShowError(e.Message);
            }
        }
    }
}
