/*
 * Writes three CSV reports about elevations from an IFendeVioReportDataSource: labor hours and
 * costs grouped by elevation mark, per-elevation cost totals, and one row per part joined to its
 * elevation by id. Each method follows the same sequence: open a StreamWriter at the path, wrap it
 * in a CsvWriter that disposes it, write a fixed header line straight to the StreamWriter, then
 * write records whose WriteField order must match that header. After the file is closed, a success
 * toast is shown, and clicking it opens Explorer with the file selected. Any exception is caught
 * and only its message is toasted.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using ToastNotifications;
using ToastNotifications.Core;
using FendeVio.Data.Services;
using FendeVio.Reports.Data;
using CsvHelper;
using ToastNotifications.Messages;

namespace FendeVio.UI.Main.Reports.Exports
{
    public class ElevationExports
    {
        public void ExportLaborPerElevationCsv(IFendeVioReportDataSource dataSource, string path, Notifier toaster)
        {
            try
            {
                // The CsvWriter below is built with leaveOpen false, so disposing it also closes
                // this writer and flushes the file.
                var writer = new StreamWriter(path);
                // A fixed culture makes numbers use a '.' decimal point whatever the machine's
                // regional settings are.
                CultureInfo culture = new CultureInfo("en-US");
                using (var csvWriter = new CsvWriter(writer, culture, leaveOpen: false))
                {
                    // Labor items are fetched after the file is already created, so a data-source
                    // failure leaves an empty or partial file behind.
                    var reportItems = dataSource.GetLabor();
                    // The header goes directly to the underlying writer before any field is
                    // written, so it lands first and is not quoted by CsvHelper.
                    writer.WriteLine("Elevation Mark,Elevation Quantity,Fabrication Hours (Each),Fabrication Rate,Fabrication Cost (Each),Misc Hours (Each),Misc Rate,Misc Cost (Each),Entrance Fabrication Hours (Each),Entrance Installation Hours (Each),Entrance Cost (Each),Glazing Hours (Each),Glazing Rate,Glazing Cost (Each),Install Hours (Each),Install Rate,Install Cost (Each),Total Cost");
                    // Each distinct elevation mark becomes exactly one CSV row.
                    foreach (var group in reportItems.GroupBy(x => x.ElevationMark))
                    {
                        // GroupBy never yields an empty group, so First cannot throw. The whole
                        // row uses this item's mark and quantity.
                        var firstItem = group.First();
                        // Each rate comes from the first item of its category, and falls back to 0
                        // when the elevation has no item in that category. That makes that
                        // category's cost 0.
                        decimal fabricationRate = group.Where(i => i.Category == LaborCategory.Fabrication).FirstOrDefault()?.LaborCategoryHourlyRate ?? 0;
                        decimal glazingRate = group.Where(i => i.Category == LaborCategory.Glazing).FirstOrDefault()?.LaborCategoryHourlyRate ?? 0;
                        decimal installRate = group.Where(i => i.Category == LaborCategory.Installation).FirstOrDefault()?.LaborCategoryHourlyRate ?? 0;
                        decimal miscRate = group.Where(i => i.Category == LaborCategory.Misc).FirstOrDefault()?.LaborCategoryHourlyRate ?? 0;
                        // Fabrication and installation minutes are split by IsEntranceRelated, and
                        // the entrance part goes to the entrance columns. Misc and glazing take
                        // every item of their category regardless of that flag.
                        double fabricationHours = group.Where(i => i.Category == LaborCategory.Fabrication && !i.IsEntranceRelated).Sum(i => i.MinutesPerElevation) / 60;
                        double installationHours = group.Where(i => i.Category == LaborCategory.Installation && !i.IsEntranceRelated).Sum(i => i.MinutesPerElevation) / 60;
                        double miscHours = group.Where(i => i.Category == LaborCategory.Misc).Sum(i => i.MinutesPerElevation) / 60;
                        double glassHours = group.Where(i => i.Category == LaborCategory.Glazing).Sum(i => i.MinutesPerElevation) / 60;
                        double entranceHours = group.Where(i => i.Category == LaborCategory.Fabrication && i.IsEntranceRelated).Sum(i => i.MinutesPerElevation) / 60;
                        double entranceInstallHours = group.Where(i => i.Category == LaborCategory.Installation && i.IsEntranceRelated).Sum(i => i.MinutesPerElevation) / 60;

                        // Costs
                        decimal cfabricationCost = Math.Round((decimal)fabricationHours * fabricationRate, 2);
                        // Each category cost is for one elevation: hours times rate, rounded to 2
                        // places with decimal Math.Round's default to-even midpoint rule. For
                        // example, 1.5 h at 40 gives 60.00.
                        decimal ccostInstallation = Math.Round((decimal)installationHours * installRate, 2);
                        decimal cglassInstallCost = Math.Round((decimal)glassHours * glazingRate, 2);
                        decimal cmiscCost = Math.Round((decimal)miscHours * miscRate, 2);
                        // Entrance labor is priced at the ordinary rates, and both parts are
                        // rounded once after adding them. For example, 2 h at a fabrication rate
                        // of 40 plus 1 h at an install rate of 50 gives 130.00.
                        decimal centranceCost = Math.Round((decimal)entranceHours * fabricationRate + // fabrication cost
                                              (decimal)entranceInstallHours * installRate, 2);   // install cost

                        // Only the total is multiplied by the elevation quantity, using the
                        // already-rounded per-elevation costs. For example, costs summing to
                        // 130.00 with quantity 3 give 390.00.
                        decimal totalCost = Math.Round((cfabricationCost + ccostInstallation + cglassInstallCost + cmiscCost + centranceCost) * firstItem.ElevationQuantity, 2);

                        csvWriter.WriteField(firstItem.ElevationMark);
                        csvWriter.WriteField(firstItem.ElevationQuantity);
                        // Hours are rounded only for output; the costs above were computed from
                        // the unrounded hours.
                        csvWriter.WriteField(Math.Round(fabricationHours, 2));
                        csvWriter.WriteField(fabricationRate);
                        csvWriter.WriteField(cfabricationCost);
                        csvWriter.WriteField(Math.Round(miscHours, 2));
                        csvWriter.WriteField(miscRate);
                        csvWriter.WriteField(cmiscCost);
                        csvWriter.WriteField(Math.Round(entranceHours, 2));
                        csvWriter.WriteField(Math.Round(entranceInstallHours, 2));
                        csvWriter.WriteField(centranceCost);
                        csvWriter.WriteField(Math.Round(glassHours, 2));
                        csvWriter.WriteField(glazingRate);
                        csvWriter.WriteField(cglassInstallCost);
                        csvWriter.WriteField(Math.Round(installationHours, 2));
                        csvWriter.WriteField(installRate);
                        csvWriter.WriteField(ccostInstallation);
                        csvWriter.WriteField(totalCost);
                        csvWriter.NextRecord();
                    }
                }

                // This is reached only after the using block has closed the file.
                toaster.ShowSuccess($"Labor Per Elevation Report CSV created: {path}", new MessageOptions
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
                // The partially written file is not removed.
                toaster.ShowError(ex.Message);
            }
        }

        public void ExportCostPerElevationCsv(IFendeVioReportDataSource dataSource, string path, Notifier toaster)
        {
            try
            {
                // Both data calls run before the file is opened, so a failure here creates no
                // file. First throws if the data source returns no header record.
                var reportItems = dataSource.GetElevations();
                var headerData = dataSource.GetHeaderData().First();
                var writer = new StreamWriter(path);
                CultureInfo culture = new CultureInfo("en-US");
                using (var csvWriter = new CsvWriter(writer, culture, leaveOpen: false))
                {
                    // The spaces after the commas become part of the column names.
                    writer.WriteLine("Elevation Mark, Vendor Name, Finish, Quantity, Labor Cost, Glass Cost, Framing Cost, Estimated Drop Cost");
                    foreach (var elevation in reportItems)
                    {
                        csvWriter.WriteField(elevation.Mark);
                        // Every row repeats the vendor of the single header record.
                        csvWriter.WriteField(headerData.VendorName);
                        csvWriter.WriteField(elevation.FinishName);
                        csvWriter.WriteField(elevation.Quantity);
                        csvWriter.WriteField(Math.Round(elevation.LaborCost, 2));
                        csvWriter.WriteField(Math.Round(elevation.GlassCost, 2));
                        // The framing cost column is entrance, extrusion and misc-part costs added
                        // before rounding.
                        csvWriter.WriteField(Math.Round(elevation.EntranceCost + elevation.ExtrusionsCost + elevation.MiscPartsCost, 2));
                        csvWriter.WriteField(Math.Round(elevation.RoughDroppedMaterialCost, 2));
                        csvWriter.NextRecord();
                    }
                }

                toaster.ShowSuccess($"Cost Per Elevation Report CSV created: {path}", new MessageOptions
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
                toaster.ShowError(ex.Message);
            }
        }

        public void ExportPartsPerElevationCsv(IFendeVioReportDataSource dataSource, string path, Notifier toaster)
        {
            try
            {
                var parts = dataSource.GetElevationParts();
                // ToDictionary throws on duplicate elevation ids. Any such failure is reported
                // through the catch block before the file is opened.
                var elevations = dataSource
                    .GetElevations()
                    .ToDictionary(e => e.Id);
                var writer = new StreamWriter(path);
                CultureInfo culture = new CultureInfo("en-US");
                using (var csvWriter = new CsvWriter(writer, culture, leaveOpen: false))
                {
                    writer.WriteLine("Elevation Name, Elevation Quantity, Part Number, Part Quantity, Description, Assembly Type, Length, Part Cost, Finish");
                    foreach (var part in parts)
                    {
                        // The indexer throws KeyNotFoundException for a part whose ElevationId has
                        // no elevation. That stops the export and leaves the rows written so far.
                        var elevation = elevations[part.ElevationId]; // fetch from dictionary
                        csvWriter.WriteField(elevation.Mark);
                        csvWriter.WriteField(elevation.Quantity);
                        csvWriter.WriteField(part.PartNumber);
                        csvWriter.WriteField(part.Quantity);
                        csvWriter.WriteField(part.PartDescription);
                        // ParentComponent fills the Assembly Type column.
                        csvWriter.WriteField(part.ParentComponent);
                        csvWriter.WriteField(part.CutLength);
                        // Cost is rounded to 4 places, and midpoints are rounded away from zero
                        // rather than to even.
                        csvWriter.WriteField(Math.Round(part.Cost, 4, MidpointRounding.AwayFromZero));
                        csvWriter.WriteField(part.FinishName);
                        csvWriter.NextRecord();
                    }
                }

                toaster.ShowSuccess($"Parts Per Elevation Report CSV created: {path}", new MessageOptions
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
                // Only this call tolerates a null toaster. A null toaster makes the success call
                // above throw, and this handler then shows nothing.
                toaster?.ShowError(ex.Message);
            }
        }
    }
}
