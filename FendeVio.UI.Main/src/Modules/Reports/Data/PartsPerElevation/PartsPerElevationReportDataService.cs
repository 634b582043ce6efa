/*
 * Builds a parts list for each selected elevation of a job, then returns it as objects, serializes
 * it to JSON or writes it to CSV. Each elevation yields one report item with job contact data,
 * rows from its cut list grouped by part, assembly type and length, and rows for its generated
 * misc parts from ElevationPartsService, sorted by part number at the end. Cut lengths are shown
 * as fractions or plain numbers according to the local "fractionSetting" value. The JSON and CSV
 * paths each rebuild the report from scratch.
 */
using Fract = ValvoTec.Controls.Input.MeasurementUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using System.IO;
using CsvHelper;
using System.Diagnostics;

namespace FendeVio.Modules.Reports.Data.PartsPerElevation;
public class PartsPerElevationReportDataService : IPartsPerElevationReportDataService
{
    private readonly IErrorLogger _errorLogger;
    private readonly User _user;
    private readonly ILocalUserSettingsService _userSettingsService;

    public PartsPerElevationReportDataService(
        IErrorLogger errorLogger,
        User user,
        ILocalUserSettingsService userSettingsService)
    {
        _errorLogger = errorLogger;
        _user = user;
        _userSettingsService = userSettingsService;
    }

    public List<PartsPerElevationReportItem> BuildReportFromSelectedElevations(
        List<ElevationDataCache> elevations, JobDataCache job)
    {
        // Any exception while building, including a duplicate part number in the job, ends in the
        // catch, and the whole report comes back empty.
        try
        {
            // The default is "Fraction", so only a stored value other than "Fraction" switches to
            // decimal lengths.
            var showFractions = _userSettingsService.LoadLocalSetting("fractionSetting", "Fraction").ToString() == "Fraction";


            var result = new List<PartsPerElevationReportItem>();

            foreach (var elevation in elevations)
            {
                var reportItem = new PartsPerElevationReportItem();

                reportItem.User = _user;
                reportItem.JobName = job.Model.Name;
                reportItem.VendorName = job.Model.VendorName;
                reportItem.FinishName = job.Model.FinishName;
                // Shows "N/A" when the elevation has no metadata or no framing system.
                reportItem.FramingSystemName = elevation?.Metadata?.FramingSystem?.Description ?? "N/A";

                reportItem.ElevationName = elevation.Model.Name;
                reportItem.ElevationCode = elevation.Model.Code;

                reportItem.Company = job.Model.CompanyName;
                reportItem.Phone = job.Model.Phone;
                reportItem.Estimator = job.Model.Estimator;
                reportItem.Email = job.Model.Email;
                // The number of this elevation in the job, not a part count.
                reportItem.Quantity = elevation.Model.Quantity;

                // ------------------------------
                var rows = new List<ElevationPartRow>();

                // Groups by part and assembly type first, then by length, so each row is one
                // length of one part within one assembly type.
                foreach (var groupedCut in elevation.CutList.GroupBy(c => new { c.PartNumber, c.AssemblyType }))
                {
                    var part = job.Model.Parts.FirstOrDefault(p => p.PartNumber == groupedCut.Key.PartNumber);
                    var finish = PartSelectionHelpers.DetermineFinishToUse(part, job.Model.FinishId);

                    foreach (var cutByLength in groupedCut.GroupBy(key => key.Length, c => c))
                    {
                        var totalQuantity = cutByLength.Sum(c => c.Quantity);

                        // Cost of one piece is the cut length over the stock length, times the
                        // finish price. For example, a 60 cut from 240 stock priced 100 gives 25,
                        // and 4 pieces at a multiplier of 1 give a row cost of 100.
                        var grpItemTotal = (decimal)(cutByLength.FirstOrDefault()!.Length / part!.Length) * finish!.Price!.Value;
                        string fractionalLength = null!;
                        if (showFractions)
                        {
                            fractionalLength = Fract.MakeFraction(cutByLength.Key, false, 16);
                        }
                        else
                        {
                            fractionalLength = cutByLength.Key.ToString();
                        }
                        rows.Add(new ElevationPartRow(
                            totalQuantity.ToString(),
                            part.PartNumber,
                            part.Description,
                            cutByLength.First().AssemblyType.ToString(),
                            fractionalLength,
                            (double)grpItemTotal * totalQuantity * part.Multiplier));
                    }
                }
                reportItem.ElevationParts.AddRange(rows);

                // A new service and part lookup are made for every elevation.
                ElevationPartsService elevationPartsService = new ElevationPartsService();
                var genPartDictLookup = job.Model.Parts.ToDictionary(p => p.PartNumber);

                // The job's own finish list serves as the vendor finish list used to label each
                // item's finish.
                var generatedMisParts = elevationPartsService.GetGeneratedMiscPartsFromAElevation(elevation, job, genPartDictLookup, job.Model.Finishes);
                foreach (var item in generatedMisParts)
                {
                    var miscPartQuantity = item.Quantity.ToString(); ;
                    var miscPartLength = item.Length;
                    // Row cost is unit price × quantity × multiplier. The Measure branch
                    // recomputes the same formula and changes only the length.
                    var itemTotalCost = (double)item.UnitPrice * item.Quantity * item.Part.Multiplier;
                    if(item.Part.Handling == PartHandling.Measure)
                    {
                        // Divides the length by 12 and rounds it, using 12 when the length is
                        // missing, which gives 1. For example, 300 gives 25.
                        miscPartLength = Math.Round((item.Length??12d)/12.0d);
                        itemTotalCost = (double)item.UnitPrice * item.Quantity * item.Part.Multiplier;
                    }
                    // A zero length means the row shows no length.
                    if(item.Length == 0.0d) miscPartLength = null;

                    string fractionalLength = null!;
                    if (miscPartLength != null)
                    {
                        if (showFractions)
                        {
                            fractionalLength = Fract.MakeFraction(miscPartLength!.Value, false, 16);
                        }
                        else
                        {
                            fractionalLength = miscPartLength.ToString();
                        }
                        fractionalLength = null!;

                    }

                    var partRow = new ElevationPartRow(
                            miscPartQuantity,
                            item.Part.DisplayPartNumber,
                            item.Part.Description,
                            item.Part.Type,
                            fractionalLength,
                            itemTotalCost);

                    reportItem.ElevationParts.Add(partRow);
                }
                // ------------------------------

                result.Add(reportItem);
            }


            foreach (var item in result)
            {
                // Sorting happens after every elevation is built. OrderBy is stable, so rows with
                // the same part number keep their order, with cut rows before misc rows.
                item.ElevationParts = [..item.ElevationParts.OrderBy(x => x.PartNumber)];
            }



            return result;
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, true);
            // Callers get an empty list both on failure and when no elevations were given.
            return new List<PartsPerElevationReportItem>();
        }
    }



    public string SerializeReportIntoJson(
        List<ElevationDataCache> elevations, JobDataCache job)
    {
        var reportItems = BuildReportFromSelectedElevations(elevations, job);

        // DefaultNamingStrategy writes property names exactly as declared in C#.
        var resolver = new Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            NamingStrategy = new Newtonsoft.Json.Serialization.DefaultNamingStrategy()
            {

            }
        };

        var settings = new Newtonsoft.Json.JsonSerializerSettings
        {
            ContractResolver = resolver
        };

        return Newtonsoft.Json.JsonConvert.SerializeObject(reportItems, settings);
    }

    public void ExportCsv(List<ElevationDataCache> elevations, 
        JobDataCache job, string path, Notifier toaster)
    {
        try
        {
            List<PartsPerElevationReportItem> report = BuildReportFromSelectedElevations(elevations, job);

            // Creates or overwrites the file. Disposing the CsvWriter with leaveOpen false also
            // closes this writer.
            var writer = new StreamWriter(path);
            // en-US keeps a period as the decimal separator whatever the machine's culture.
            var csvConfig = new System.Globalization.CultureInfo("en-US");
            using (var csvIO = new CsvHelper.CsvWriter(writer, csvConfig, leaveOpen: false))
            {
                // The header goes straight to the stream writer before any record, so it is the
                // first line and CsvHelper does not escape it.
                writer.WriteLine("Elevation Name, Elevation Quantity, Job Finish, Part Number, Part Quantity, Description, Assembly Type, Length, Part Cost");

                foreach (PartsPerElevationReportItem item in report)
                {
                    foreach (ElevationPartRow part in item.ElevationParts)
                    {
                        // The nine fields must follow the header's column order. Each row repeats
                        // its elevation's name, quantity and finish.
                        csvIO.WriteField(item.ElevationName);
                        csvIO.WriteField(item.Quantity);
                        csvIO.WriteField(item.FinishName);
                        csvIO.WriteField(part.PartNumber);
                        csvIO.WriteField(part.Quantity);
                        csvIO.WriteField(part.Description);
                        csvIO.WriteField(part.AssemblyType);
                        csvIO.WriteField(part.Length);
                        csvIO.WriteField(part.PartCost);
                        csvIO.NextRecord();
                    }
                }
            }
            // Clicking the toast opens Explorer with the new file selected. A report that failed
            // to build still gives a header-only file and this success message.
            toaster.ShowSuccess("Parts Per Elevation Report CSV created: " + path,
                new MessageOptions
                {
                    UnfreezeOnMouseLeave = true,
                    NotificationClickAction = (n) =>
                    {
                        Process.Start("explorer.exe", "/select, \"" + path + "\"");
                    }
                });

        }
        catch (Exception ex)
        {
            // File errors, such as a locked or invalid path, show only the exception message.
            toaster.ShowError(ex.Message);
        }
    }

}
