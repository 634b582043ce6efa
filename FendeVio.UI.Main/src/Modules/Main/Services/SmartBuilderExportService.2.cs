/*
 * Writes a job's final parts and final glass report rows to a file as one JSON document. Export
 * gets a parts list from the parts service, turns it into report rows, and takes the glass rows
 * from the glass service. ExportJson maps each row through the two Create methods and wraps both
 * arrays with job metadata. Special-shape glass also carries its contour, drawn into an in-memory
 * Eyeshot document and stored as Base64.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FendeVio.Models;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Reports.Data.FinalParts;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

namespace FendeVio.Modules.Main.Services;
public class SmartBuilderExportService
{
    private readonly IFinalPartsService _finalPartsService;
    private readonly IFinalGlassService _finalGlassService;

    public SmartBuilderExportService(IFinalPartsService finalPartsService, IFinalGlassService finalGlassService)
    {
        _finalPartsService = finalPartsService;
        _finalGlassService = finalGlassService;
    }

    public void Export(string filePath, FendeVio.Core.Processing.JobDataCache jobDataCache)
    {
        // The list from this call feeds PrepareReportData, so the two parts calls must stay in
        // this order. Glass rows are materialized with ToList to fit the List parameter.
        var finalPartsSource = _finalPartsService.CreateFinalPartsList(jobDataCache);
        var finalParts = _finalPartsService.PrepareReportData(jobDataCache, finalPartsSource);
        var finalGlass = _finalGlassService.GetFinalGlassListItems(jobDataCache).ToList();

        ExportJson(filePath, jobDataCache, finalParts, finalGlass);
    }

    private void ExportJson(string filePath, FendeVio.Core.Processing.JobDataCache jobDataCache,
        List<FendeVio.Reports.Data.FinalPartsReportDataItem> finalParts,
        List<FinalGlassReportListItem> finalGlass)
    {
        // Read once and passed to each glass row, since only the glass block area depends on it.
        bool isMetric = jobDataCache.Model.Vendor.IsMetric;

        var parts = new JArray();
        foreach (var item in finalParts)
        {
            var jobj = CreateFinalPartJObject(item);

            parts.Add(jobj);
        }

        var glass = new JArray();
        foreach (var item in finalGlass)
        {
            var jobj = CreateFinalGlassJObject(item, isMetric);

            glass.Add(jobj);
        }

        // Fixed top-level keys. createdAt is the UTC time of this export and appVersion the entry
        // assembly's version, so two exports of the same job differ in those fields.
        var json = JsonConvert.SerializeObject(new JObject
        {
            { "description", "A generic export of all report data for a FendeVio job for use in third-party software." },
            { "reportVersion", "1.0" },
            { "app", "FendeVio 16" },
            { "appVersion", Assembly.GetEntryAssembly().GetName().Version.ToString() },
            { "job", jobDataCache.Model.Name },
            { "isMetric", isMetric },
            { "createdAt", DateTime.UtcNow },
            { "jobId", jobDataCache.JobId },
            { "parts", parts },
            { "glass", glass }
        });

        File.WriteAllText(filePath, json);
    }

    private JObject CreateFinalGlassJObject(FinalGlassReportListItem item, bool isMetric)
    {
        JObject jobj = new JObject();

        jobj.Add("productId", item.ProductId);
        jobj.Add("description", item.Description);
        jobj.Add("quantity", item.Quantity);
        jobj.Add("productLabel", item.Label);
        jobj.Add("type", item.GlassTypeId);
        jobj.Add("thickness", item.UnitThickness);
        jobj.Add("numberOfPanes", item.Product.Panes);
        jobj.Add("glassMaterialThickness", item.Product.TotalMaterialThickness);

        jobj.Add("width", item.Width);
        jobj.Add("height", item.Height);
        jobj.Add("blockWidth", item.BlockWidth);
        jobj.Add("blockHeight", item.BlockHeight);
        jobj.Add("area", item.Area);
        // Only blockArea is rescaled; the other areas pass through. A BlockArea of 288 gives 2
        // when not metric, and 3,000,000 gives 3 when metric.
        jobj.Add("blockArea", isMetric ? item.BlockArea / 1000000d : item.BlockArea / 144d);
        jobj.Add("minimumBlockArea", item.MinimumBlockArea);
        jobj.Add("isRectangular", !item.IsSpecialShape);

        jobj.Add("pricePerSquareUnit", item.PricePerSquareUnit);
        jobj.Add("blockPrice", item.BlockPrice);
        jobj.Add("totalPriceByBlock", item.TotalPriceByBlock);
        jobj.Add("supplier", item.Supplier);
        jobj.Add("color", item.Color);

        // contour is present only for special shapes, holding the Base64 of the drawing bytes
        // written by WritedDocument.
        if (item.IsSpecialShape)
        {
            var stream = new MemoryStream();
            WritedDocument(item, stream);
            
            stream.Position = 0;
            string contents = Convert.ToBase64String(stream.ToArray());

            jobj.Add("contour", contents);
        }

        return jobj;
    }

    private static JObject CreateFinalPartJObject(FendeVio.Reports.Data.FinalPartsReportDataItem item)
    {
        var jobj = new JObject();
        // PartHandling is stored as a number on the item and cast here; its enum name is written
        // under handling.
        PartHandling handling = (PartHandling)item.PartHandling;

        // For LF handling the quantity is divided by 12, so 36 becomes 3; any other handling
        // passes Quantity through unchanged.
        jobj.Add("unitsNeeded", handling == PartHandling.LF ? item.Quantity / 12d : item.Quantity);

        jobj.Add("fullPartNumber", item.FullPartNumber);
        jobj.Add("partNumber", item.PartNumber);
        jobj.Add("finishSuffix", item.PartSuffix);
        jobj.Add("finishName", item.FinishName);
        jobj.Add("description", item.Description);
        jobj.Add("type", item.PartType);
        jobj.Add("handling", handling.ToString());
        jobj.Add("length", item.Length);
        jobj.Add("packagesToOrder", item.PackagesToOrder);
        jobj.Add("unitsPerPackage", item.UnitsPerPackage);
        jobj.Add("packagePrice", item.PricePerPackage);
        jobj.Add("unitPrice", item.UnitPrice);

        jobj.Add("multiplier", item.Multiplier);

        // Price totals are rounded to 2 decimals and the weights below to 8 places; the remaining
        // numbers are written as stored.
        jobj.Add("totalByPackage", Math.Round(item.TotalPriceByPackage, 2));
        jobj.Add("totalByUnit", Math.Round(item.TotalPriceByUnit, 2));

        jobj.Add("packageWeight", Math.Round(item.WeightPerPackage, 8));
        jobj.Add("totalWeight", Math.Round(item.TotalWeight, 8));

        jobj.Add("howCreated", item.HowCreated);

        return jobj;
    }

    /// <summary>
    /// Adds only the glass contour entity to a fresh DesignDocument and writes it to outStream
    /// through Eyeshot's WriteAutodesk, binary, at Release2004, with Purge set. The caller owns the
    /// stream and reads it afterwards.
    /// </summary>
    private void WritedDocument(FinalGlassReportListItem item, Stream outStream)
    {
        DesignDocument dd = new DesignDocument();
        dd.Entities.Add(item.Contour);

        WriteAutodeskParams args = new WriteAutodeskParams(dd);
        args.Version = autodeskVersionType.Release2004;
        args.Format = WriteAutodesk.formatType.Binary;
        args.Purge = true;

        WriteAutodesk wf = new WriteAutodesk(args, outStream);
        wf.DoWork();
    }
}
