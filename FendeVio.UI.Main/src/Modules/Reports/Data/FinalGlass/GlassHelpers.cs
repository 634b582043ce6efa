/*
 * Computes glass costs, lite counts and areas for the final glass report, turns report list items
 * into rows, and exports those items to CSV. Cut-level helpers group an elevation's glass cuts by
 * product and size into report items and total their block prices. Job-level helpers walk every
 * elevation's lite metadata and skip elevations without metadata or lites. PrepareReportData
 * combines per-item values with those job-wide figures, so each row repeats the same job totals.
 * ExportCsv writes one record per item and reports success or failure through a toast notifier.
 */
using Fract = ValvoTec.Controls.Input.MeasurementUtils;
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;

namespace FendeVio.Modules.Reports.Data.FinalGlass;

public class GlassHelpers
{
    /// <summary>
    /// Cuts with the same product, width and height become one report item whose quantity is the
    /// sum of their quantities. The result is the sum of each item's TotalPriceByBlock.
    /// </summary>
    public static decimal GlassAtCostFigure(ElevationDataCache elevation, Job job, bool isFraction)
    {
        var groupedGlassCuts = elevation.GlassCuts
           .ToList()
           .GroupBy(g => new { g.ProductId, g.GlassCutDimension.Width, g.GlassCutDimension.Height });

        Dictionary<string, GlassProduct> productIdToGlassProduct = job.GlassProducts.ToDictionary(gp => gp.Id);
        Dictionary<string, string> productIdToGlassName = job.GetGlassTypes().ToDictionary(gt => gt.Id, gt => gt.GlassTypeName);

        List<FinalGlassReportListItem> resultEntries = new(); // Final list

        foreach (var group in groupedGlassCuts)
        {
            // Indexing throws KeyNotFoundException if a cut's product is not among the job's glass
            // products. ToDictionary above throws if two products share an id.
            var glassProduct = productIdToGlassProduct[group.Key.ProductId];

            // An unknown glass type leaves glassType null rather than failing.
            productIdToGlassName.TryGetValue(glassProduct.GlassTypeId, out var glassType);

            var entry = new FinalGlassReportListItem(glassProduct, glassType, elevation)
            {
                Width = group.Key.Width,
                Height = group.Key.Height,
                Quantity = group.Sum(cut => cut.Quantity),
            };

            resultEntries.Add(entry);
        }
        decimal totalPrice = default;

        foreach (var item in resultEntries)
        {
            totalPrice += item.TotalPriceByBlock;
        }
        // Math.Round on a decimal rounds half to even by default, so 10.125 becomes 10.12.
        return Math.Round(totalPrice, 2);
    }


    /// <summary>
    /// Counts each lite once per elevation. Unlike GetLitesWithDoors, the elevation's quantity is
    /// not applied.
    /// </summary>
    public static decimal GetAllLites(JobDataCache job)
    {
        decimal result = 0;

        foreach (var group in job.Elevations.Values)
        {
            if (group.Metadata is not null && group.Metadata.Lites is not null)
            {
                result += group.Metadata.Lites.Count;
            }
        }

        return result;
    }

    public static int GetLitesWithDoors(JobDataCache job)
    {
        int result = 0;

        foreach (var group in job.Elevations.Values)
        {
            if (group.Metadata is not null && group.Metadata.Lites is not null)
            {
                var doorLeafQuantity = 0;

                foreach (var lite in group.Metadata.Lites)
                {
                    if (lite.IsDoorLeafLite)
                    {
                        doorLeafQuantity++;
                    }
                }

                // Door-leaf lites are multiplied by the elevation's quantity: 2 door lites on an
                // elevation of quantity 4 add 8.
                result += doorLeafQuantity * group.Model.Quantity;
            }
        }

        return result;
    }

    /// <summary>
    /// Prices each door-leaf lite by its rounded size and its product's price per square unit, once
    /// per lite and without the elevation's quantity. Lites whose product id matches no job glass
    /// product add nothing.
    /// </summary>
    public static decimal GetLitesWithDoorsCost(JobDataCache job)
    {
        decimal result = 0;

        var elevations = job.Elevations.Values;
        var glassproducts = job.Model.GlassProducts;

        foreach (var group in elevations)
        {
            if (group.Metadata is not null && group.Metadata.Lites is not null)
            {
                foreach (var lite in group.Metadata.Lites)
                {
                    if (lite.IsDoorLeafLite)
                    {
                        var glassproduct = glassproducts.FirstOrDefault(g => g.Id == lite.ProductId);

                        if (glassproduct is not null)
                        {
                            // Example: a 23.2 by 25 inch lite rounds to 24 by 26, giving 624 sq.
                            // in. Divided by 144 that is about 4.33 sq. ft., which is multiplied
                            // by the price.
                            var width = RoundUpToEvenInteger(lite.Width); // Round up to nearest even integer
                            var height = RoundUpToEvenInteger(lite.Height); // Round up to nearest even integer
                            var area = width * height; // sq. in.
                            var squareFootage = area / 144; // sq. ft.
                            result += glassproduct.PricePerSquareMeterOrFoot * (decimal)squareFootage;
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the door-leaf lite area in square feet, rounded to two decimals and already
    /// formatted as a string.
    /// </summary>
    public static string GetAreaOfDoorLites(JobDataCache job)
    {
        double result = 0;

        foreach (var group in job.Elevations.Values)
        {
            if (group.Metadata is not null && group.Metadata.Lites is not null)
            {
                double litesOnlyArea = 0;

                foreach (var lite in group.Metadata.Lites)
                {
                    if (lite.IsDoorLeafLite)
                    {
                        litesOnlyArea += lite.LiteRegionArea; // in sq. in.
                    }
                }
                // The chained assignment also stores the quantity-scaled area back into
                // litesOnlyArea. Example: 288 sq. in. of door lites on an elevation of quantity 3
                // adds 864, which the return converts to 6 sq. ft.
                result += litesOnlyArea = litesOnlyArea * group.Model.Quantity;
            }
        }

        return Math.Round(result / 144, 2).ToString();
    }

    /// <summary>
    /// Takes the ceiling and bumps odd results up by one: 3.1 becomes 4, and 4.5 becomes 5, then 6.
    /// </summary>
    private static double RoundUpToEvenInteger(double value)
    {
        var ceilingValue = Math.Ceiling(value);
        if (ceilingValue % 2 != 0)
        {
            return ceilingValue + 1;
        }
        return ceilingValue;
    }

    /// <summary>
    /// Builds one report row per list item. The item supplies sizes, block figures and pricing,
    /// while the job supplies contact details and job-wide figures (lite counts, door-lite cost and
    /// area, glass perimeter). Those job-wide figures are recomputed for each item and repeated on
    /// every row. Each item's ProductId is expected to match a job glass product, whose GlassTypeId
    /// fills the type fields.
    /// </summary>
    public static List<FinalGlassReportRow> PrepareReportData(List<FinalGlassReportListItem> finalGlassListItems, JobDataCache job, User user, bool isFraction)
    {
        var glassTypes = job.Model.GetGlassTypes().ToDictionary(x => x.Id, x => x.GlassTypeName);

        var preparedData = new List<FinalGlassReportRow>();

        foreach (var item in finalGlassListItems)
        {
            var glassProduct = job.Model.GlassProducts.FirstOrDefault(x => x.Id == item.ProductId);

            var elevations = job.Elevations;
            var areaDoorLites = GetAreaOfDoorLites(job);
            var perimeterOfAllGlass = (double)0;

            // Sums the perimeter of every lite that has a glass product, scaled by its elevation's
            // quantity.
            foreach (var elevationGroup in elevations.Values)
            {
                if (elevationGroup.Metadata?.Lites != null)
                {
                    var lites = elevationGroup.Metadata.Lites.Where(l => l.GlassProduct != null).ToList();

                    perimeterOfAllGlass += lites.Sum(l => l.LiteRegionPerimeter) * elevationGroup.Model.Quantity;
                }
            }

            glassTypes.TryGetValue(glassProduct.GlassTypeId, out var glassTypeName);
            // Divided by 12 to turn summed inches into feet, in line with the 144 sq. in. per sq.
            // ft. used for areas.
            perimeterOfAllGlass = perimeterOfAllGlass / 12;
            // With isFraction, sizes go through Fract.MakeFraction with 16 for width and height
            // and 64 for thickness; otherwise they pass through MathEx.RoundTo32nd and are printed
            // as numbers. BlockArea is converted to sq. ft. and raised to the item's minimum: 288
            // sq. in. is 2 sq. ft., so a minimum of 3 yields 3. A missing LocationCode becomes
            // "0".
            var row = new FinalGlassReportRow
            {
                User = user,

                ElevationCode = item.ElevationCode,
                Width = isFraction ? Fract.MakeFraction(item.Width, false, 16) : MathEx.RoundTo32nd(item.Width).ToString(),
                Height = isFraction ? Fract.MakeFraction(item.Height, false, 16) : MathEx.RoundTo32nd(item.Height).ToString(),
                WidthValue = item.Width,
                HeightValue = item.Height,
                Quantity = item.Quantity,
                PricePerSquareUnit = item.PricePerSquareUnit,
                Description = item.Description,
                GlassTypeId = glassProduct.GlassTypeId,
                GlassTypeName = glassTypeName,
                Label = item.Label,
                Color = item.Color,
                Panes = (int)item.Panes,
                Thickness = isFraction ? Fract.MakeFraction(item.Product.TotalMaterialThickness, false, 64) : MathEx.RoundTo32nd(item.Product.TotalMaterialThickness).ToString(),
                ThicknessValue = item.Product.TotalMaterialThickness,
                GlassMaterialThickness = item.Product.TotalMaterialThickness,
                UnitThickness = item.Product.Thickness,
                BlockWidth = item.BlockWidth,
                BlockHeight = item.BlockHeight,
                BlockSize = item.BlockSize,
                BlockArea = Math.Max(item.BlockArea / 144, item.MinimumBlockArea),
                IsSpecialShape = item.IsSpecialShape,
                BlockPrice = item.BlockPrice,
                Area = item.Area,
                MinimumBlockArea = item.MinimumBlockArea,
                IsUnderMinimum = item.IsUnderMinimum,
                Supplier = item.Supplier,
                ProductId = item.ProductId,

                TotalPriceByBlock = item.TotalPriceByBlock,
                VendorName = job.Model.VendorName,
                Finish = job.Model.FinishName,

                JobName = job.Model.Name,
                AllLites = GetAllLites(job),
                PerimeterOfAllGlass = perimeterOfAllGlass,
                LitesWithDoors = GetLitesWithDoors(job),
                LitesWithDoorsCost = GetLitesWithDoorsCost(job),
                AreaDoorLites = areaDoorLites,
                LocationCode = item.LocationCode ?? "0",

                Email = job.Model.Email,
                Company = job.Model.CompanyName,
                Phone = job.Model.Phone,
                Estimator = job.Model.Estimator,
                Contour = item.Contour
            };

            preparedData.Add(row);
        }

        return preparedData;
    }

    /// <summary>
    /// Writes the items as CSV under a fixed 21-column header and shows a toast with the path. Any
    /// exception, including failure to open the path, is shown as an error toast instead of
    /// propagating.
    /// </summary>
    public static void ExportCsv(List<FinalGlassReportListItem> items, string path, Notifier toaster)
    {
        try
        {
            TextWriter writer = new StreamWriter(path);
            // The en-US culture fixes the number format, such as the decimal point, whatever the
            // machine's culture is.
            var cultureInfo = new CultureInfo("en-US");
            // Passing false for leaveOpen makes disposing the CsvWriter also dispose the
            // StreamWriter, which closes the file.
            using (var csvWriter = new CsvWriter(writer, cultureInfo, false))
            {
                // The header goes straight to the underlying writer, so CsvWriter does not quote
                // or escape it. The fields below must stay in the same order as these names.
                writer.WriteLine("Quantity,Description,Type,Label,Thickness,Width,Height,Is Special Shape,Price / sqft,Block Width,Block Height,Block Total,Area Each,Area Total,Total Price (Combined),Block Area,Min Area,Total Price (Block Area),Glass Supplier,Color,Product Id");
                foreach (var item in items)
                {
                    csvWriter.WriteField(item.Quantity);
                    csvWriter.WriteField(item.Description);
                    csvWriter.WriteField(item.GlassTypeId);
                    csvWriter.WriteField(item.Label);
                    csvWriter.WriteField(item.Product.TotalMaterialThickness);
                    csvWriter.WriteField(MathEx.RoundTo64th(item.Width));
                    csvWriter.WriteField(MathEx.RoundTo64th(item.Height));
                    csvWriter.WriteField(item.IsSpecialShape);
                    csvWriter.WriteField(item.PricePerSquareUnit);
                    csvWriter.WriteField(item.BlockWidth);
                    csvWriter.WriteField(item.BlockHeight);
                    // Block Total is the block area in sq. ft. times quantity; for example, 288
                    // sq. in. with quantity 5 gives 10.
                    csvWriter.WriteField(Math.Round(((item.BlockArea / 144)) * item.Quantity, 3));
                    csvWriter.WriteField(item.Area);
                    csvWriter.WriteField(item.Area * item.Quantity);
                    csvWriter.WriteField(item.BlockPrice * item.Quantity);
                    csvWriter.WriteField(Math.Round((item.BlockArea / 144), 3));
                    csvWriter.WriteField(item.MinimumBlockArea);
                    csvWriter.WriteField(Math.Round(item.TotalPriceByBlock, 2));
                    csvWriter.WriteField(item.Supplier);
                    csvWriter.WriteField(item.Color);
                    csvWriter.WriteField(item.GlassId);
                    csvWriter.NextRecord();
                }
            }

            // Clicking the toast opens Explorer with the new file selected.
            toaster.ShowSuccess("Final Glass Report CSV created: " + path, new ToastNotifications.Core.MessageOptions
            {
                UnfreezeOnMouseLeave = true,
                NotificationClickAction = (x) =>
                {
                    Process.Start("explorer.exe", "/select, \"" + path + "\"");
                },
            });
        }
        catch (Exception e)
        {
            toaster.ShowError(e.Message);
        }
    }
}
