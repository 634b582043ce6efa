using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using FendeVio.Data.Services;
using FendeVio.Reports.Data;
using CsvHelper;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;

namespace FendeVio.UI.Main.Reports.Exports
{
    public class FinalSummaryExport
    {
        /// <summary>
        /// Creates a CSV containing job, vendor, finish and material/labor costs.
        /// </summary>
        /// <param name="dataSource">Your bound report data source.</param>
        /// <param name="path">Full file path of the .csv to write.</param>
        /// <param name="toaster">ToastNotifications instance.</param>
        /// <param name="showMarkupValues">true → write the job summary cost columns; false → write the cost columns summed over the elevations.</param>
        public void ExportCsv(IFendeVioReportDataSource dataSource, string path, Notifier toaster, bool showMarkupValues = false)
        {
            try
            {
                // Only the first job summary record is used, and First throws if there are none.
                var jobItem = dataSource.GetJobSummaryData(showMarkupValues: showMarkupValues).First();
                var elevationItems = dataSource.GetElevations();

                StreamWriter writer = new StreamWriter(path);
                CultureInfo culture = new CultureInfo("en-US");

                using (var csvWriter = new CsvWriter(writer, culture, leaveOpen: false))
                {
                    // -------- Write header row --------
                    writer.WriteLine(
                        "Estimator,Email,Company,Phone,Job Name,Job Finish,Job Status,Job Notes," +
                        "Vendor Name,Framing Systems,Elevation Count,Frame Panels,Entrance Count," +
                        "Door Leaf Count,Job Area,Glass Area," +
                        "Glass Perimeter,Job Perimeter,Lite Count,Joint Count,Cut Count," +
                        "Labor Cost,Glass Cost,Stock Material Cost,Misc Material Cost," +
                        "Entrance Material Cost,Dropped Material Cost");

                    // -------- Write job / vendor / finish / costs --------
                    // Order must exactly match the header names above
                    csvWriter.WriteField(jobItem.EstimatorName);                               // Estimator
                    csvWriter.WriteField(jobItem.EstimatorEmail);                              // Email
                    csvWriter.WriteField(jobItem.CompanyName);                                 // Company
                    csvWriter.WriteField(jobItem.Phone);                                       // Phone
                    csvWriter.WriteField(jobItem.JobName);                                     // Job Name
                    csvWriter.WriteField(jobItem.JobFinishName);                               // Job Finish
                    csvWriter.WriteField(jobItem.JobStatus);                                   // Job Status
                    csvWriter.WriteField(jobItem.JobNotes);                                    // Job Notes

                    csvWriter.WriteField(jobItem.VendorName);                                  // Vendor Name

                    // ---------- FRAMING SYSTEMS ----------
                    var uniqueSystems = elevationItems.Where(e => e.Type == ElevationType.Standard)
                                                     .Select(e => e.SystemDescription)
                                                     .Distinct()
                                                     .ToArray();
                    // CsvHelper quotes a field that contains a line break, so the framing systems
                    // stay in one cell. Only standard elevations are listed, and each system
                    // appears once.
                    string framingSystems = string.Join("\r\n", uniqueSystems);   // newline inside the field
                    csvWriter.WriteField(framingSystems);

                    // Counts
                    var elevationCount = elevationItems.Sum(e => e.Quantity);
                    csvWriter.WriteField(elevationCount); // Elevation Count
                    var panels = elevationItems.Sum(e => e.NumberOfPanels*e.Quantity);
                    csvWriter.WriteField(panels); // Panels
                    var entranceCount = elevationItems.Sum(e => e.EntranceCount * e.Quantity);
                    csvWriter.WriteField(entranceCount);             // Entrance Count
                    var doorLeafCount = elevationItems.Sum(e => e.DoorLeafCount * e.Quantity);
                    csvWriter.WriteField(doorLeafCount);             // Door Leaf Count

                    // Areas
                    var jobArea = elevationItems.Sum(e => e.Area * e.Quantity);
                    csvWriter.WriteField(jobArea);                      // Job Area
                    var glassArea = elevationItems.Sum(e => e.GlassArea * e.Quantity);
                    csvWriter.WriteField(glassArea);                 // Glass Area

                    // Perimeters & counts
                    var glassPerimeter = elevationItems.Sum(e => e.GlassPerimeter * e.Quantity);
                    csvWriter.WriteField(glassPerimeter);            // Glass Perimeter
                    var perimeter = elevationItems.Sum(e => e.Perimeter * e.Quantity);
                    csvWriter.WriteField(perimeter);      // Job Perimeter
                    var liteCount = elevationItems.Sum(e => e.LiteCount * e.Quantity);
                    csvWriter.WriteField(liteCount);             // Lite Count
                    var jointCount = elevationItems.Sum(e => e.JointCount * e.Quantity);
                    csvWriter.WriteField(jointCount);            // Joint Count
                    var cutCount = elevationItems.Sum(e => e.CutCount * e.Quantity);
                    csvWriter.WriteField(cutCount);              // Cut Count

                    // Costs (depends on toggle)
                    if (showMarkupValues)
                    {
                        // In this branch the job summary values are used as they are, and labor is
                        // the sum of the four labor categories.
                        csvWriter.WriteField(jobItem.Fabrication + jobItem.Installation + jobItem.Glazing + jobItem.MiscLabor);                    // Labor Cost
                        csvWriter.WriteField(jobItem.GlassMaterialCost);                 // Glass Cost
                        csvWriter.WriteField(jobItem.StockMaterialCost);                 // Stock Material Cost
                        csvWriter.WriteField(jobItem.MiscMaterialCost);                 // Misc Material Cost
                        csvWriter.WriteField(jobItem.EntranceMaterialCost);              // Entrance Material Cost
                        // No dropped-material figure is available from the job summary, so this
                        // column is written as 0.
                        csvWriter.WriteField(decimal.Zero);                 // Dropped Material Cost
                    }
                    else
                    {
                        // These sums multiply each elevation's cost by its Quantity, whereas the
                        // Cost Per Elevation export writes the same costs per single elevation.
                        csvWriter.WriteField(elevationItems.Sum(e => e.LaborCost * e.Quantity));                    // Labor Cost
                        csvWriter.WriteField(elevationItems.Sum(e => e.GlassCost * e.Quantity));                 // Glass Cost
                        csvWriter.WriteField(elevationItems.Sum(e => e.ExtrusionsCost * e.Quantity));                 // Stock Material Cost
                        csvWriter.WriteField(elevationItems.Sum(e => e.MiscPartsCost * e.Quantity));                 // Misc Material Cost
                        csvWriter.WriteField(elevationItems.Sum(e => e.EntranceCost * e.Quantity));              // Entrance Material Cost
                        csvWriter.WriteField(elevationItems.Sum(e => e.RoughDroppedMaterialCost * e.Quantity));                 // Dropped Material Cost
                    }
                    csvWriter.NextRecord();
                }

                toaster.ShowSuccess($"Final Parts Report CSV created: {path}", new MessageOptions
                {
                    UnfreezeOnMouseLeave = true,
                    NotificationClickAction = _ => Process.Start("explorer.exe", $"/select, \"{path}\"")
                });
            }
            catch (Exception ex)
            {
                toaster.ShowError(ex.Message);
            }
        }
    }
}
