/*
 * Backs the lineal parts report and its CSV export from FinalPartsReportRow items held in a static
 * list. SetDataSource checks that every item is such a row and throws otherwise. PrintReport lets
 * that exception reach its caller before any viewer opens, while ExportCsv catches it, like any
 * file error, and shows it as an error toast. GetRows, the data-object select method, returns the
 * last accepted list, or null before any.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Models;
using FendeVio.Reports;
using FendeVio.Reports.Data.FinalParts;

namespace FendeVio.Print.ReportServices
{
    [DataObject]
    public class LinealPartsReportService : IReportsService
    {
        public static List<FinalPartsReportRow> LinealPartsReportRows { get; set; }

        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public List<FinalPartsReportRow> GetRows()
        {
            return LinealPartsReportRows;
        }
        
        public void PrintReport(IEnumerable<object> dataSource)
        {
            SetDataSource(dataSource);
            OpenReportViewer();
        }
        
        void OpenReportViewer()
        {
            ReportViewerWindow viewer = new (ReportType.LinealPartsReport) { Width = 1200, Height = 800 };
            viewer.ShowDialog();
        }
        
        private void SetDataSource(IEnumerable<object> dataSource)
        {
            // The sequence is enumerated twice, once to count and once to filter. OfType also
            // skips null items, so a null in the sequence fails the check too; on failure the
            // earlier list stays in place.
            var originalCount = dataSource.Count();
            var newRows = dataSource.OfType<FinalPartsReportRow>().ToList();

            if (newRows.Count < originalCount)
            {
                throw new InvalidOperationException($"LinealPartsReport was given a row of the wrong type. All rows must be of type {nameof(FinalPartsReportRow)}");
            }
            
            LinealPartsReportRows = newRows;
        }
        
        public void ExportCsv(IEnumerable<object> dataSource, string path, Notifier toaster)
        {
            try
            {
                SetDataSource(dataSource);
                
                TextWriter textWriter = new StreamWriter(path);
                var csvWriter = new CultureInfo("en-US");
                using (var csv = new CsvWriter(textWriter, csvWriter, false))
                {
                    // Written raw ahead of the records; the seven names follow the order of the
                    // WriteField calls below.
                    textWriter.WriteLine("Quantity,PartNumber,Description,PartType,UnitPrice,Multiplier,Total");
                    
                    foreach (var row in LinealPartsReportRows)
                    {
                        double quantity = row.Quantity;

                        // Optimized parts are counted in stock pieces: a row with Quantity 40 and
                        // StockQuantity 3 exports 3, and that same value drives Total.
                        if (row.PartHandling == PartHandling.Optimize)
                        {
                            quantity = row.StockQuantity;
                        }
                        
                        csv.WriteField(quantity);
                        csv.WriteField(row.PartNumber);
                        csv.WriteField(row.Description);
                        csv.WriteField(row.PartType);
                        var unitPrice = (double)row.UnitPrice;

                        // For Measure parts the unit price is multiplied by 12 before both the
                        // UnitPrice column and the Total use it.
                        if (row.PartHandling == PartHandling.Measure)
                        {
                            unitPrice *= 12;
                        }
                            
                        csv.WriteField(unitPrice);
                        csv.WriteField(row.Multiplier);
                        // Total is quantity × adjusted unit price × Multiplier. With quantity 3, a
                        // lineal price of 0.50 and a multiplier of 1 the total is 3 × 6.00 = 18.
                        csv.WriteField(quantity * unitPrice * row.Multiplier);
                        csv.NextRecord();
                    }
                }

                toaster.ShowSuccess("Final Parts Report CSV created: " + path,
                    new MessageOptions { UnfreezeOnMouseLeave = true });
            }
            catch (Exception ex)
            {
                toaster.ShowError(ex.Message);
            }
        }
    }
}
