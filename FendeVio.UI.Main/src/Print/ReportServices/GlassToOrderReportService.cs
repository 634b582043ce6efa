/*
 * Backs the glass-to-order report and its CSV export, using the same FinalGlassReportRow type as
 * the final glass report but its own static list. PrintReport and ExportCsv both first cast every
 * item to that type, so an item of another type throws; in ExportCsv that exception, like any file
 * error, becomes an error toast. PrintReport then opens a modal viewer whose data-object select
 * method GetRows returns the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CsvHelper;
using System.IO;
using System.Globalization;
using FendeVio.Modules.Reports.Data.FinalGlass;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Reports;

// ReSharper disable InconsistentNaming

namespace FendeVio.Print.ReportServices
{
    public class GlassToOrderReportService : IReportsService
    {
        public static List<FinalGlassReportRow> GlassToOrderReportRows { get; set; }

        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public List<FinalGlassReportRow> GetRows()
        {
            return GlassToOrderReportRows;
        }

        public void PrintReport(IEnumerable<object> dataSource)
        {
            SetDataSource(dataSource);
            OpenReportViewer();
        }
        
        void OpenReportViewer()
        {
            ReportViewerWindow viewer = new (ReportType.GlassToOrderReport) { Width = 1200, Height = 800 };
            viewer.ShowDialog();
        }
        
        private void SetDataSource(IEnumerable<object> dataSource)
        {
            GlassToOrderReportRows = dataSource.Cast<FinalGlassReportRow>().ToList();
        }

        public void ExportCsv(IEnumerable<object> dataSource, string path, Notifier toaster)
        {
            try
            {
                SetDataSource(dataSource);
                
                // Creates or overwrites the file; disposing the CsvWriter, built with leaveOpen
                // false, also closes this writer.
                TextWriter textWriter = new StreamWriter(path);
                var csvWriter = new CultureInfo("en-US");
                using (var csv = new CsvWriter(textWriter, csvWriter, false))
                {
                    // Written raw before any record; its twelve names must stay in the same order
                    // as the twelve WriteField calls below.
                    textWriter.WriteLine("Quantity,Location,Width,Height,Block,BlockTotal,AreaEach,AreaTotal,Elevation,Description,Label,Type");
                    foreach (var row in GlassToOrderReportRows)
                    {
                        csv.WriteField(row.Quantity);
                        csv.WriteField(row.LocationCode);
                        csv.WriteField(row.Width);
                        csv.WriteField(row.Height);
                        csv.WriteField(row.BlockSize);
                        // Math.Truncate(x × 1000) / 1000 cuts a value to three decimals without
                        // rounding: an area of 2.34567 becomes 2345.67, then 2345, then 2.345.
                        // BlockTotal and AreaTotal multiply by Quantity before truncating.
                        csv.WriteField(Math.Truncate(row.BlockArea * row.Quantity * 1000) / 1000);
                        csv.WriteField(Math.Truncate(row.Area * 1000) / 1000);
                        csv.WriteField(Math.Truncate(row.Area * row.Quantity * 1000) / 1000);
                        csv.WriteField(row.ElevationCode);
                        csv.WriteField(row.Description);
                        csv.WriteField(row.Label);
                        csv.WriteField(row.GlassTypeName);
                        csv.NextRecord();
                    }
                }

                toaster.ShowSuccess("Glass To Order CSV created: " + path,
                    new MessageOptions { UnfreezeOnMouseLeave = true });
            }
            catch (Exception ex)
            {
                toaster.ShowError(ex.Message);
            }
        }
    }
}
