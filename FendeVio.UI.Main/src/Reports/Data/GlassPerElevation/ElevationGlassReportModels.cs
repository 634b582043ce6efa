/*
 * Builds the glass-per-elevation report. For each selected elevation that has glass cuts, its cuts
 * are grouped into report items by product, size, shape area and shape flag. Those items are then
 * grouped again by glass id into product groups, and per-elevation totals and job contact details
 * are filled in. The finished rows can be serialized to JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Reports.Data.FinalGlass;

namespace FendeVio.Reports.Data.GlassPerElevation;

/// <summary>
/// One report row per elevation. The totals are sums over all items in GlassGroups, each weighted
/// by the item's quantity.
/// </summary>
public class ElevationGlassReportRow
{
    public string JobName { get; set; }
    public string ElevationName { get; set; }
    public int TotalQuantity { get; set; }
    public Decimal TotalPrice { get; set; }
    public double TotalArea { get; set; }
    public double TotalBlockArea { get; set; }
    public List<GlassProductGroup> GlassGroups { get; set; }
    public User User { get; set; }
    public string Company { get; set; }
    public string Estimator { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public string VendorName { get; set; }
}

/// <summary>
/// Holds items that share one glass id. The descriptive properties read the first item, so they
/// need GlassItems to be non-empty and throw ArgumentOutOfRangeException otherwise.
/// </summary>
public class GlassProductGroup
{
    public GlassProductGroup(List<FinalGlassReportListItem> glassItems)
    {
        GlassItems = glassItems;
    }
    public List<FinalGlassReportListItem> GlassItems { get; set; }
    public string ProductDescription => GlassItems[0].Product.Description;
    public string GlassTypeId => GlassItems[0].Product.GlassTypeId;
    public string GlassTypeName => GlassItems[0].GlassTypeName;
    public string GlassLabel => GlassItems[0].Product.ShowLabel;
    /// <summary>
    /// Appends a double quote, used as the inch mark, to the product's thickness text.
    /// </summary>
    public string GlassThickness => GlassItems[0].Product.Thickness.ToString() + "\"";
}

public class GlassPerElevationReportDataService : IGlassPerElevationReportDataService
{
    private readonly IErrorLogger _errorLogger;
    private readonly ILocalUserSettingsService _userSettingsService;
    public GlassPerElevationReportDataService(IErrorLogger errorLogger, ILocalUserSettingsService userSettingsService)
    {
        _errorLogger = errorLogger;
        _userSettingsService = userSettingsService;
    }
    /// <summary>
    /// DefaultNamingStrategy leaves property names as declared, so the JSON uses JobName,
    /// GlassGroups and so on rather than camelCase.
    /// </summary>
    public string SerializeReportIntoJson(List<ElevationGlassReportRow> data)
    {
        var jsonFormat = data;
        var jsonSettings = new JsonSerializerSettings();
        jsonSettings.ContractResolver = new DefaultContractResolver()
        {
            NamingStrategy = new DefaultNamingStrategy()
        };

        return JsonConvert.SerializeObject(jsonFormat, jsonSettings);
    }
    /// <summary>
    /// Elevations without glass cuts produce no row. Totals accumulate across product groups: an
    /// item of quantity 3 with BlockPrice 40 adds 3 to TotalQuantity and 120 to TotalPrice.
    /// </summary>
    public List<ElevationGlassReportRow> BuildReportFromSelectedElevations(List<ElevationDataCache> elevations, JobDataCache job, User user)
    {
        try
        {
            var data = new List<ElevationGlassReportRow>();

            foreach (var elevation in elevations)
            {
                if (elevation.GlassCuts.Count > 0)
                {
                    var singleElevationReport = new ElevationGlassReportRow();
                    singleElevationReport.JobName = job.Model.Name;
                    singleElevationReport.User = user;
                    singleElevationReport.ElevationName = elevation.Model.Name;
                    singleElevationReport.GlassGroups = GetFinalGlassListItemByElevation(elevation, job);

                    foreach (var glassGroup in singleElevationReport.GlassGroups)
                    {
                        singleElevationReport.TotalQuantity += glassGroup.GlassItems.Sum(i => i.Quantity);
                        singleElevationReport.TotalPrice += glassGroup.GlassItems.Sum(i => i.BlockPrice * i.Quantity);
                        singleElevationReport.TotalArea += glassGroup.GlassItems.Sum(i => i.Area * i.Quantity);
                        singleElevationReport.TotalBlockArea += glassGroup.GlassItems.Sum(i => i.BlockArea * i.Quantity);
                    }

                    singleElevationReport.Email = job.Model.Email;
                    singleElevationReport.Estimator = job.Model.Estimator;
                    singleElevationReport.Company = job.Model.CompanyName;
                    singleElevationReport.Phone = job.Model.Phone;
                    singleElevationReport.VendorName = job.Model.VendorName;

                    data.Add(singleElevationReport);
                }
            }
            return data;
        }
        catch (Exception ex)
        {
            // Any exception is logged and an empty list returned, so the caller never receives
            // partially built rows.
            _errorLogger.Catch(ex, true);
            return new List<ElevationGlassReportRow>();
        }
    }

    /// <summary>
    /// Groups an elevation's cuts into report items, then groups the items into one
    /// GlassProductGroup per glass id.
    /// </summary>
    public List<GlassProductGroup> GetFinalGlassListItemByElevation(ElevationDataCache elevation, JobDataCache job)
    {
        var isFraction = _userSettingsService.LoadLocalSetting("fractionSetting", "Fraction").ToString() == "Fraction" ? true : false;
        // ToDictionary throws on duplicate product ids, and the indexer below throws if a cut's
        // product is missing.
        Dictionary<string, GlassProduct> productIdToGlassProduct = job.Model.GlassProducts.ToDictionary(gp => gp.Id);
        Dictionary<string, string> productIdToGlassName = job.Model.GetGlassTypes().ToDictionary(gt => gt.Id, gt => gt.GlassTypeName);

        // Cuts are deep-copied so rounding does not alter the elevation's cached cuts. Rounding
        // with precision 6 means dimensions that are equal after rounding share a group.
        var roundedElevationGlassCuts = elevation.GlassCuts.Select(gc => gc.DeepCopy()).ToList();
        foreach (var cut in roundedElevationGlassCuts)
        {
            cut.GlassCutDimension.Width = MathEx.RoundToPrecision(cut.GlassCutDimension.Width, 6);
            cut.GlassCutDimension.Height = MathEx.RoundToPrecision(cut.GlassCutDimension.Height, 6);
        }

        // Unlike GlassAtCostFigure, shape area and the special-shape flag are part of the key, so
        // equal-size cuts with different shapes stay separate.
        var groupedGlassCuts = from g in roundedElevationGlassCuts
                               group g by new { g.ProductId, g.GlassCutDimension.Width, g.GlassCutDimension.Height, g.GlassShapeArea, g.IsSpecialShape };

        List<FinalGlassReportListItem> resultEntries = new(); // Final list

        foreach (var group in groupedGlassCuts)
        {
            var glassProduct = productIdToGlassProduct[group.Key.ProductId];

            productIdToGlassName.TryGetValue(glassProduct.GlassTypeId, out var glassType);

            var entry = new FinalGlassReportListItem(glassProduct, glassType, elevation)
            {
                Area = MathEx.RoundTo64th(group.Key.GlassShapeArea / 144), // sq. in. to sq. ft.
                Width = group.Key.Width,
                Height = group.Key.Height,
                Quantity = group.Sum(cut => cut.Quantity),
                IsSpecialShape = group.FirstOrDefault().IsSpecialShape,
                GlassTypeName = glassType
            };

            resultEntries.Add(entry);
        }

        // Each group from this query has at least one item, which GlassProductGroup's first-item
        // properties rely on.
        var groupedByGlassAndTypeid = from g in resultEntries
                                      group g by g.GlassId;
        var glassProductGroups = new List<GlassProductGroup>();
        foreach (var group in groupedByGlassAndTypeid)
        {
            var glassProductGroup = new GlassProductGroup(group.ToList().Cast<FinalGlassReportListItem>().ToList());
            glassProductGroups.Add(glassProductGroup);
        }

        return glassProductGroups;
    }
}
