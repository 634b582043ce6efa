/*
 * Assembles the final summary for a job: contact and status fields, counts, areas, perimeters and
 * costs, with per-elevation figures multiplied by each elevation's Quantity. BuildReport takes
 * material totals from the parts service and glass area from the glass service. It then walks
 * every elevation once to add framing systems, counts, labor and glass cost.
 * SerializeReportIntoJson and ExportCsv each call BuildReport afresh and write the result as JSON
 * or as a header line plus one CSV record. The user is read from the thread principal once, at
 * construction, and copied into every report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Core;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Core.Services;
using System.Diagnostics;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Labor;
using FendeVio.Modules.Reports.Data;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Modules.Reports.Data.FinalSummary;
using FendeVio.Reports.Data;
using FendeVio.Reports.Data.FinalParts;

namespace FendeVio.Modules.Reports.Data.FinalSummary
{
    public class FinalSummaryReportDataService : IFinalSummaryReportDataService
    {
        private readonly IFinalPartsService _finalPartsService;
        private readonly IFinalGlassService _finalGlassService;
        private readonly IErrorLogger _errorLogger;
        private readonly ILocalUserSettingsService _userSettingsService;

        public FinalSummaryReportDataService(IFinalPartsService finalPartsService, IFinalGlassService finalGlassService, IErrorLogger errorLogger, ILocalUserSettingsService userSettingsService)
        {
            _finalPartsService = finalPartsService;
            _finalGlassService = finalGlassService;
            _errorLogger = errorLogger;
            _userSettingsService = userSettingsService;

            // Get the currently-logged-in user
            User = Thread.CurrentPrincipal.GetUserFromPrincipal();
        }

        /// <summary>
        /// Builds a new FinalSummaryReportData from job on each call. job.Model and each
        /// elevation's Model must be non-null, because they are read without checks.
        /// </summary>
        public FinalSummaryReportData BuildReport(JobDataCache job)
        {
            // Get default glass measurement data
            var fractionString = _userSettingsService.LoadLocalSetting("fractionSetting", "Fraction").ToString();
            // isFraction is passed to GlassHelpers.GlassAtCostFigure for each elevation.
            var isFraction = fractionString == "Fraction";

            var report = new FinalSummaryReportData();

            // Component data
            var finishList = job.Model.Finishes;
            var finalPartsList = _finalPartsService.CreateFinalPartsList(job);

            // calculate costs
            decimal stockMaterialCost;
            // The three totals come back as a tuple from GetMaterialTotals, which also receives
            // the job's UseUnitPricing setting.
            decimal entranceMaterialCost;
            decimal miscMaterialCost;
            (stockMaterialCost, entranceMaterialCost, miscMaterialCost) =
                _finalPartsService.GetMaterialTotals(finalPartsList,
                    job.Model.Settings.UseUnitPricing);

            // Get job data
            var jobModel = job.Model;

            // Populate report columns
            report.User = User;
            report.Estimator = jobModel.Estimator;
            report.Company = jobModel.CompanyName;
            report.Phone = jobModel.Phone;
            report.Email = jobModel.Email;
            report.JobName = jobModel.Name;
            // An empty status is stored as null rather than as an empty string.
            report.JobStatus = string.IsNullOrEmpty(jobModel.Status) ? null : jobModel.Status;
            report.VendorName = jobModel.VendorName;
            report.JobFinishName = jobModel.FinishName;
            report.JobNotes = jobModel.Notes;
            // Uses the rounded-up block areas, not the actual glass areas: square inches divided
            // by 12 squared gives square feet per piece, times Quantity. Example: a 36 x 48 block
            // with Quantity 2 adds 12 * 2 = 24. Math.Round with no mode rounds halves to even.
            report.GlassArea = Math.Round(_finalGlassService.GetFinalGlassListItems(job).Sum(e => (e.BlockArea / Math.Pow(12, 2)) * e.Quantity));
            // Elevations without metadata, or with a zero or negative glass perimeter, are
            // skipped; this total is not rounded.
            report.GlassPerimeter = job.Elevations.Values.Where(x => x.Metadata != null && x.Metadata.ElevationGlassPerimeter > 0).Sum(m => m.Metadata.ElevationGlassPerimeter * m.Model.Quantity);
            report.JobArea = Math.Round(CalculateArea(job));
            report.JobPerimeter = Math.Round(CalculateFramePerimeter(job));
            // Costs are rounded to two decimal places; the areas and job perimeter above are
            // rounded to whole numbers.
            report.MiscMaterialCost = Math.Round(miscMaterialCost, 2);
            report.EntranceMaterialCost = Math.Round(entranceMaterialCost, 2);
            report.StockMaterialCost = Math.Round(stockMaterialCost, 2);
            report.FramingSystems = new List<FramingSystemReportItem>();

            // for telerik report formatting; don't display the header for the frameingsystem pieces if there are no frameingsystem pieces
            foreach (var item in job.Elevations)
            {
                var elevation = item.Value;
                var frameedElevation = elevation.Model;

                // Framing systems come only from elevations that are not punch openings and have
                // metadata. A framing system with null Notes is not listed.
                if (!frameedElevation.IsPunchOpening && elevation.Metadata != null)
                {
                    var frameSystem = elevation.Metadata.FramingSystem;
                    if (frameSystem != null && frameSystem.Notes != null)
                    {
                        // Notes made only of spaces are replaced in the framing system object
                        // itself, so the new text stays on the job's metadata after the report is
                        // built.
                        if (frameSystem.Notes.Replace(" ", "") == "")
                            frameSystem.Notes = "No additional notes.";

                        // Each system is listed once per Description, keeping the notes from the
                        // first matching elevation enumerated. The header flag is set only when at
                        // least one system is added.
                        if (report.FramingSystems.Where(fs => fs.Description == frameSystem.Description).Count() == 0)
                        {
                            report.FramingSystems.Add(new FramingSystemReportItem(frameSystem.Description, frameSystem.Notes));
                            report.DisplayFramingSystemHeaderInTelerikReport = true;
                        }
                    }
                }

                // These totals run for every elevation, punch openings included. LiteCount counts
                // glass cut entries, not their own Quantity values.
                report.JointCount += elevation.Joints * frameedElevation.Quantity;
                report.FramePanels = report.FramePanels + (frameedElevation.NumberOfPanels * frameedElevation.Quantity);
                report.LiteCount = report.LiteCount + (elevation.GlassCuts.Count() * frameedElevation.Quantity);
                report.CutCount = report.CutCount + (elevation.CutList.Count() * frameedElevation.Quantity);
                // Labor and glass cost come from helpers for each elevation; unlike the material
                // costs, they are not rounded here.
                report.LaborCost += LaborStaticHelpers.LaborAtCostFigure(elevation, job.Model);
                report.GlassCost += GlassHelpers.GlassAtCostFigure(elevation, job.Model, isFraction);

                if (elevation.Metadata != null)
                {
                    // Entrance and door leaf counts need metadata, so elevations without it add
                    // none.
                    report.EntranceCount = report.EntranceCount + (elevation.Metadata.Entrances.Count() * frameedElevation.Quantity);

                    // calculate door leaf count
                    foreach (var door in elevation.Metadata.Entrances)
                    {
                        // Example: a Hand.Pair door on an elevation with Quantity 3 adds 6 leaves.
                        if (door.DoorLeaf1 != null)
                        {
                            // A door with Hand.Pair counts as two leaves. A door with no DoorLeaf1
                            // adds no leaves.
                            if (door.DoorLeaf1.Hand == Hand.Pair)
                                report.DoorLeafCount += 2 * frameedElevation.Quantity;
                            else
                                report.DoorLeafCount += frameedElevation.Quantity;
                        }
                    }
                }

                // Example: elevations with Quantity 3 and 1 give an ElevationCount of 4.
                report.ElevationCount += frameedElevation.Quantity;
            }

            return report;
        }

        public string SerializeReportIntoJson(JobDataCache job)
        {
            FinalSummaryReportData finalSummaryReportData = BuildReport(job);

            // DefaultNamingStrategy keeps the C# property names unchanged in the JSON.
            var ser = new Newtonsoft.Json.JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver
                {
                    NamingStrategy = new Newtonsoft.Json.Serialization.DefaultNamingStrategy()
                }
            };

            return Newtonsoft.Json.JsonConvert.SerializeObject(finalSummaryReportData, ser);
        }

        /// <summary>
        /// Sums each elevation's region area times its Quantity, skipping elevations without
        /// metadata. The total is rounded, cast to int and divided by the int 144, so the division
        /// drops the remainder: 2000 gives 13, not 13.89.
        /// </summary>
        public double CalculateArea(JobDataCache jdc)
        {
            var area = 0.0;

            foreach (var item in jdc.Elevations.Values)
            {
                if (item.Metadata != null)
                {
                    area += item.Metadata.ElevationRegionArea * item.Model.Quantity;
                }
            }

            // Return result in square feet
            return (int)Math.Round(area) / 144;
        }

        /// <summary>
        /// Elevations missing Metadata, Lites or Panels are skipped, while Verticals is read
        /// without a null check. Vertical i sits between Panels[i - 1] and Panels[i], so Panels
        /// needs an entry for each gap between verticals.
        /// </summary>
        public double CalculateFramePerimeter(JobDataCache jdc)
        {
            var framePerimeter = 0.0;

            foreach (var item in jdc.Elevations.Values)
            {
                if (item.Metadata != null && item.Metadata.Lites != null && item.Metadata.Panels != null)
                {
                    var elementPerimeter = 0.0;
                    foreach (MetaPanel panel in item.Metadata.Panels)
                    {
                        elementPerimeter += panel.Width * 2;
                    }

                    for (var i = 0; i < item.Metadata.Verticals.Count; i++)
                    {
                        var vertical = item.Metadata.Verticals[i];
                        var verticalHeight = vertical.TopY - vertical.BulkheadHeight;

                        var verticalProfile = vertical.Profile;

                        elementPerimeter += verticalProfile * 2;

                        // Only the end verticals, numbered 0 and NumberOfPanels, add their height
                        // from BulkheadHeight up to TopY. Example: one panel 48 wide and two
                        // verticals with Profile 2, TopY 96 and bulkheads 0 give 96 + 4 + 96 + 4 +
                        // 96 = 296 inches, or about 24.67 feet.
                        if (vertical.VerticalNumber == 0)
                            elementPerimeter += verticalHeight;

                        if (vertical.VerticalNumber == item.Model.NumberOfPanels)
                            elementPerimeter += verticalHeight;

                        // When the panel before a vertical has a different bulkhead height from
                        // the vertical, the difference is added; the same check is made below for
                        // the panel after it, except at the last vertical.
                        if (vertical != item.Metadata.Verticals.First())
                        {
                            MetaPanel prePanel = item.Metadata.Panels[i - 1];
                            if (prePanel.BulkheadHeight != vertical.BulkheadHeight)
                            {
                                elementPerimeter += Math.Abs(vertical.BulkheadHeight - prePanel.BulkheadHeight);
                            }
                        }

                        if (vertical != item.Metadata.Verticals.Last())
                        {
                            MetaPanel lastPanel = item.Metadata.Panels[i];
                            if (lastPanel.BulkheadHeight != vertical.BulkheadHeight)
                            {
                                elementPerimeter += Math.Abs(vertical.BulkheadHeight - lastPanel.BulkheadHeight);
                            }
                        }
                    }

                    framePerimeter += (double)(elementPerimeter * item.Model.Quantity);
                }
            }

            // convert to feet
            return framePerimeter / 12;
        }

        public User User { get; set; }

        /// <summary>
        /// Builds the report, writes a header line straight to the file, then writes one record of
        /// values through CsvHelper, and reports success or any exception by toast instead of
        /// throwing.
        /// </summary>
        public void ExportCsv(JobDataCache job, string path, Notifier toaster)
        {
            try
            {
                FinalSummaryReportData reportData = BuildReport(job);

                // The CsvWriter is created with leaveOpen false, so disposing it also closes this
                // StreamWriter; an existing file at path is overwritten.
                TextWriter tr = new StreamWriter(path);

                // A fixed en-US culture keeps number formatting, such as the decimal point,
                // independent of the machine's settings.
                var culture = new CultureInfo("en-US");
                using (var writer = new CsvHelper.CsvWriter(tr, culture, leaveOpen: false))
                {
                    //write Titles row first
                    tr.WriteLine("Estimator, Email, Company, Phone, Job Name, Job Finish, Job Status, Job Notes, Vendor Name, Framing Systems, Elevation Count, Frame Panels, Entrance COunt, Door Leaf Count, Job Area, Glass Area, Glass Perimeter, Job Perimeter, Lite Count, Joint Count, Cut Count, Labor Cost, Glass Cost, Stock Material Cost, Misc Material Cost, Entrance Material Cost  ");

                    writer.WriteField(reportData.Estimator);
                    writer.WriteField(reportData.Email);
                    writer.WriteField(reportData.Company);
                    writer.WriteField(reportData.Phone);
                    writer.WriteField(reportData.JobName);
                    writer.WriteField(reportData.JobFinishName);
                    writer.WriteField(reportData.JobStatus);
                    writer.WriteField(reportData.JobNotes);
                    writer.WriteField(reportData.VendorName);

                    // Descriptions are joined with '&', and the trailing '&' is removed after the
                    // last item: systems A and B give A&B, and no systems give an empty field.
                    string framingSystems = "";
                    foreach (FramingSystemReportItem f in reportData.FramingSystems)
                    {
                        framingSystems += f.Description + "&";

                        if (reportData.FramingSystems.IndexOf(f) == reportData.FramingSystems.Count - 1)
                            framingSystems = framingSystems.TrimEnd('&');
                    }

                    writer.WriteField(framingSystems);
                    writer.WriteField(reportData.ElevationCount);
                    writer.WriteField(reportData.FramePanels);
                    writer.WriteField(reportData.EntranceCount);
                    writer.WriteField(reportData.DoorLeafCount);
                    writer.WriteField(reportData.JobArea);
                    writer.WriteField(reportData.GlassArea);
                    writer.WriteField(reportData.GlassPerimeter);
                    writer.WriteField(reportData.JobPerimeter);
                    writer.WriteField(reportData.LiteCount);
                    writer.WriteField(reportData.JointCount);
                    writer.WriteField(reportData.CutCount);
                    writer.WriteField(reportData.LaborCost);
                    writer.WriteField(reportData.GlassCost);
                    writer.WriteField(reportData.StockMaterialCost);
                    writer.WriteField(reportData.MiscMaterialCost);
                    writer.WriteField(reportData.EntranceMaterialCost);
                    writer.NextRecord();
                }
                // Clicking the toast opens Explorer with the new file selected.
                var options = new MessageOptions
                {
                    UnfreezeOnMouseLeave = true,
                    NotificationClickAction = (x) =>
                        Process.Start("explorer.exe", "/select, \"" + path + "\"")
                };

                toaster.ShowSuccess("Final Parts Report CSV created: " + path, options);
            }
            catch (Exception ex)
            {
                // Any failure, including building the report or opening the file, shows the
                // exception message in an error toast and is not rethrown.
                toaster.ShowError(ex.Message);
            }
        }
    }
}
