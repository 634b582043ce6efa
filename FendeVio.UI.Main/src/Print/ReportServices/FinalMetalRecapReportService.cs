/*
 * Backs the final metal recap report and its CSV export. PrintReport and ExportCsv both first
 * replace the static row list with those items of the given sequence that are
 * FinalMetalRecapReportRow, dropping any others without error. PrintReport then opens a modal
 * viewer, whose data-object select method GetRows returns that list, or an empty list when nothing
 * has been stored yet. ExportCsv instead writes the rows to a file and reports the outcome through
 * a toast notifier.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using FendeVio.Reports;
using FendeVio.Reports.DataObjects;
using System.Globalization;
using CsvHelper;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using System.ComponentModel;

namespace FendeVio.Print.ReportServices
{
    [DataObject]
    public class FinalMetalRecapReportService : IReportsService
    {
        static List<FinalMetalRecapReportRow> FinalMetalRecapReportRows { get; set; }
        
        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public List<FinalMetalRecapReportRow> GetRows()
        {
            if (FinalMetalRecapReportRows == null)
            {
                return new List<FinalMetalRecapReportRow>();
            }

            return FinalMetalRecapReportRows;
        }
        
        public void PrintReport(IEnumerable<object> dataSource)
        {
            SetDataSource(dataSource);
            OpenReportViewer();
        }
        

        private void SetDataSource(IEnumerable<object> dataSource)
        {
            FinalMetalRecapReportRows = dataSource.OfType<FinalMetalRecapReportRow>().ToList();
        }
        
        void OpenReportViewer()
        {
            ReportViewerWindow viewer = new (ReportType.FinalMetalRecapReport) { Width = 1200, Height = 800 };
            viewer.ShowDialog();
        }
        
        public void ExportCsv(IEnumerable<object> dataSource, string path, Notifier toaster)
        {
            try
            {
                SetDataSource(dataSource);

                if (FinalMetalRecapReportRows == null) return;

                // StreamWriter creates or overwrites the file at path; the CsvWriter is built with
                // leaveOpen false, so disposing it at the end of the using block also closes this
                // writer and flushes the file.
                TextWriter textWriter = new StreamWriter(path);
                var csvWriter = new CultureInfo("en-US");
                using (var csv = new CsvWriter(textWriter, csvWriter, false))
                {
                    // The header goes straight to the underlying writer, so it is written exactly
                    // as given, spaces after commas included, ahead of the CsvWriter's records.
                    textWriter.WriteLine("Part #, Description, Stock Length, Stock Qty, Cut Qty, Cut Length");
                    
                    foreach (var row in FinalMetalRecapReportRows)
                    {
                        if (row.MetalCuts == null) continue;
                        
                        // One record per cut, repeating the part's columns: a part with two cuts
                        // yields two lines, and a part whose MetalCuts is null yields none.
                        foreach (var cut in row.MetalCuts)
                        {
                            csv.WriteField(row.PartNumber);
                            csv.WriteField(row.Description);
                            csv.WriteField(row.StockLength);
                            csv.WriteField(row.StockQuantity);
                            csv.WriteField(cut.Quantity);
                            csv.WriteField(cut.NumericLength);
                            csv.NextRecord();
                        }
                    }
                }

                toaster.ShowSuccess("Final Metal Recap Report CSV created: " + path,
                    new MessageOptions { UnfreezeOnMouseLeave = true });
            }
            catch (Exception ex)
            {
                // Any failure, such as an unwritable path, becomes an error toast instead of
                // reaching the caller.
                toaster.ShowError(ex.Message);
            }
        }
    }
}
