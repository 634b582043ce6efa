/*
 * Turns a job whose calculations are already cached into a JobExport. Build first asks the two
 * injected services for the job-wide final parts and glass lists and maps each row.
 * AddElevationsAndEntrances then walks the job's elevations in order. For each one it sends glass
 * cuts either to the elevation's framing glass or to an entrance's door glass, sums glass totals,
 * prices cut-list and misc parts, computes labor, and appends one elevation record plus one record
 * per valid entrance. Areas are divided by 144 or 1,000,000 and lengths by 12 or 1000, depending
 * on the vendor's metric flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Reports.Data;
using FendeVio.Reports.Data.FinalParts;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using LaborCategory = FendeVio.Models.LaborCategory;
using LaborApplication = FendeVio.Models.LaborApplication;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Builds a <see cref="JobExport"/> from an already-calculated <see cref="JobDataCache"/>.
/// </summary>
public sealed class JobExportBuilder
{
    /// <summary>
    /// The final-parts service is called twice in Build. Its second call consumes the list returned
    /// by the first.
    /// </summary>
    private readonly IFinalPartsService _finalPartsService;
    /// <summary>
    /// Supplies the job-wide glass list that Build maps into export.Glass.
    /// </summary>
    private readonly IFinalGlassService _finalGlassService;

    public JobExportBuilder(IFinalPartsService finalPartsService, IFinalGlassService finalGlassService)
    {
        _finalPartsService = finalPartsService;
        _finalGlassService = finalGlassService;
    }

    /// <summary>
    /// includeGlassContours only decides whether special-shape glass rows carry a Base64 DXF of
    /// their contour; every other field is filled either way.
    /// </summary>
    public JobExport Build(JobDataCache jobDataCache, bool includeGlassContours)
    {
        var job = jobDataCache.Model;
        var isMetric = job.Vendor.IsMetric;

        var finalPartItems = _finalPartsService.CreateFinalPartsList(jobDataCache);
        // PrepareReportData takes the items just produced by CreateFinalPartsList, so these two
        // calls must stay in this order.
        var finalPartRows = _finalPartsService.PrepareReportData(jobDataCache, finalPartItems);
        // ToList enumerates the glass items once, before the Select below maps them.
        var finalGlassItems = _finalGlassService.GetFinalGlassListItems(jobDataCache).ToList();

        var export = new JobExport
        {
            IsMetric = isMetric,
            Parts = finalPartRows.Select(CreateFinalPart).ToList(),
            Glass = finalGlassItems.Select(item => CreateFinalGlass(item, isMetric, includeGlassContours)).ToList()
        };

        // Elevations and entrances are appended to the export built above, so they follow the
        // job-wide parts and glass.
        AddElevationsAndEntrances(export, jobDataCache, isMetric);

        return export;
    }

    private static JobExportFinalPart CreateFinalPart(FinalPartsReportDataItem item)
    {
        // The report row holds handling as a raw value; casting it back gives the enum used both
        // for the unit rule and for the Handling text.
        var handling = (PartHandling)item.PartHandling;

        // For Measure parts UnitsNeeded is Quantity divided by 12, so a quantity of 30 gives 2.5;
        // other handlings keep Quantity as is. Math.Round here uses its default to-even midpoint
        // rule, unlike RoundMoney further down, which rounds away from zero.
        return new JobExportFinalPart
        {
            UnitsNeeded = handling == PartHandling.Measure ? item.Quantity / 12.0 : item.Quantity,
            FullPartNumber = item.FullPartNumber,
            PartNumber = item.PartNumber,
            FinishSuffix = item.PartSuffix,
            FinishName = item.FinishName,
            Description = item.Description,
            Type = item.PartType,
            Handling = handling.ToString(),
            Length = item.Length,
            PackagesToOrder = item.PackagesToOrder,
            UnitsPerPackage = item.UnitsPerPackage,
            PackagePrice = item.PricePerPackage,
            UnitPrice = item.UnitPrice,
            Multiplier = item.Multiplier,
            TotalByPackage = System.Math.Round(item.TotalPriceByPackage, 2),
            TotalByUnit = System.Math.Round(item.TotalPriceByUnit, 2),
            PackageWeight = System.Math.Round(item.WeightPerPackage, 8),
            TotalWeight = System.Math.Round(item.TotalWeight, 8),
            HowCreated = item.HowCreated
        };
    }

    /// <summary>
    /// Most fields are copied straight from the report item. BlockArea alone is divided by
    /// GlassBlockMath.SquareBaseUnitsPerSquareLargeUnit for the given unit system. Contour is null
    /// unless contours were requested, the item is a special shape and it has a contour.
    /// </summary>
    private static JobExportFinalGlass CreateFinalGlass(FinalGlassReportListItem item, bool isMetric, bool includeContour)
    {
        return new JobExportFinalGlass
        {
            ProductId = item.ProductId,
            Description = item.Description,
            Quantity = item.Quantity,
            ProductLabel = item.Label,
            Type = item.GlassTypeId,
            Thickness = item.UnitThickness,
            NumberOfPanes = item.Product.Panes,
            GlassMaterialThickness = item.Product.TotalMaterialThickness,
            Width = item.Width,
            Height = item.Height,
            BlockWidth = item.BlockWidth,
            BlockHeight = item.BlockHeight,
            Area = item.Area,
            BlockArea = item.BlockArea / GlassBlockMath.SquareBaseUnitsPerSquareLargeUnit(isMetric),
            MinimumBlockArea = item.MinimumBlockArea,
            IsRectangular = !item.IsSpecialShape,
            PricePerSquareUnit = item.PricePerSquareUnit,
            BlockPrice = item.BlockPrice,
            TotalPriceByBlock = item.TotalPriceByBlock,
            Supplier = item.Supplier,
            Color = item.Color,
            Contour = includeContour && item.IsSpecialShape && item.Contour != null ? WriteDxf(item.Contour) : null
        };
    }

    /// <summary>
    /// Adds the contour to a new Eyeshot DesignDocument, writes it as an AutoCAD 2010 DXF with
    /// Purge set into an in-memory stream, and returns the bytes as Base64 text.
    /// </summary>
    private static string WriteDxf(CompositeCurve contour)
    {
        using var stream = new MemoryStream();
        var document = new devDept.Eyeshot.DesignDocument();
        document.Entities.Add(contour);

        var parameters = new WriteAutodeskParams(document)
        {
            Version = autodeskVersionType.AutoCad2010,
            Format = WriteAutodesk.formatType.dxf,
            Purge = true
        };

        var writer = new WriteAutodesk(parameters, stream);
        writer.DoWork();

        // MemoryStream.ToArray copies the whole buffer whatever the stream position is, so the
        // stream needs no rewind after the writer finishes.
        return System.Convert.ToBase64String(stream.ToArray());
    }

    /// <summary>
    /// Builds the lookup dictionaries once per job. Then, for each elevation that has cached
    /// metadata, it appends one elevation and its valid entrances to the export.
    /// </summary>
    private static void AddElevationsAndEntrances(JobExport export, JobDataCache jobDataCache, bool isMetric)
    {
        var job = jobDataCache.Model;
        // Part numbers match case-insensitively. Parts with an empty number are skipped, and when
        // two parts share a number the first one in job.Parts wins.
        var partsByNumber = new Dictionary<string, Part>(StringComparer.OrdinalIgnoreCase);
        foreach (var part in job.Parts)
        {
            if (!string.IsNullOrEmpty(part.PartNumber) && !partsByNumber.ContainsKey(part.PartNumber))
                partsByNumber[part.PartNumber] = part;
        }

        // Finishes with an empty id are dropped, and the first finish for each id is kept. This
        // key uses the default case-sensitive comparison, unlike the part lookup.
        var finishesById = job.Finishes
            .Where(finish => !string.IsNullOrEmpty(finish.Id))
            .GroupBy(finish => finish.Id!)
            .ToDictionary(group => group.Key, group => group.First());

        // Same first-wins rule for glass products. CreateGlassLite uses this lookup for
        // descriptions, minimum block area and price.
        var glassProductsById = job.GlassProducts
            .Where(product => !string.IsNullOrEmpty(product.Id))
            .GroupBy(product => product.Id!)
            .ToDictionary(group => group.Key, group => group.First());

        // Keeps only the name of the first glass type per id, so a lite's GlassType can be
        // resolved from its product's GlassTypeId.
        var glassTypeNamesById = job.GetGlassTypes()
            .Where(glassType => !string.IsNullOrEmpty(glassType.Id))
            .GroupBy(glassType => glassType.Id!)
            .ToDictionary(group => group.Key, group => group.First().GlassTypeName);

        // Imperial example: a 48 by 36 lite is 1728 square units, and 1728 / 144 gives 12. Metric
        // values are divided by 1,000,000 for area and by 1000 for length.
        var areaDivisor = isMetric ? 1_000_000.0 : 144.0;
        var lengthDivisor = isMetric ? 1000.0 : 12.0;

        foreach (var sourceElevation in job.Elevations)
        {
            // An elevation with no cache entry or null metadata is skipped completely, so neither
            // it nor its entrances appear in the export.
            if (!jobDataCache.Elevations.TryGetValue(sourceElevation.Id!, out var cache) || cache.Metadata == null)
                continue;

            var metadata = cache.Metadata;
            // Only entrances not flagged invalid and having a System count. This list drives
            // entrance counts, door-glass routing, entrance ids and the entrance records.
            var validEntrances = metadata.Entrances
                .Where(entrance => entrance is { InvalidEntrance: false, System: not null })
                .ToList();

            // Maps each entrance's start panel to its command id, with the first entrance on a
            // panel winning. Door-glass cuts are routed through this map by their PanelIndex.
            var startPanelEntranceIds = new Dictionary<int, string>();
            foreach (var entrance in validEntrances)
            {
                var entranceId = entrance.Command?.Id;
                if (entranceId != null && !startPanelEntranceIds.ContainsKey(entrance.Command!.StartPanel))
                    startPanelEntranceIds[entrance.Command.StartPanel] = entranceId;
            }

            var framingGlass = new List<JobExportGlassLite>();
            // Gives each entrance id an empty door-glass list up front. Two valid entrances with
            // the same command id would make ToDictionary throw.
            var doorGlassByEntranceId = validEntrances
                .Where(entrance => entrance.Command?.Id != null)
                .ToDictionary(entrance => entrance.Command!.Id!, _ => new List<JobExportGlassLite>());

            // Accumulates framing glass only. Door glass never reaches these totals, so elevation
            // glass area and cost leave entrances out.
            var glass = new GlassTotals();
            foreach (var cut in cache.GlassCuts)
            {
                // Excluded cuts and cuts without a dimension are ignored. CreateGlassLite relies
                // on GlassCutDimension being non-null.
                if (cut.State == GlassCutState.Excluded || cut.GlassCutDimension == null)
                    continue;

                var lite = CreateGlassLite(cut, sourceElevation.Quantity, isMetric, areaDivisor, lengthDivisor,
                    glassProductsById, glassTypeNamesById);
                // A door-glass cut whose panel resolves to an entrance goes into that entrance's
                // list and skips the elevation totals.
                if (cut.IsDoorGlass && startPanelEntranceIds.TryGetValue(cut.PanelIndex, out var entranceId) &&
                    doorGlassByEntranceId.TryGetValue(entranceId, out var doorGlass))
                {
                    doorGlass.Add(lite.Lite);
                    continue;
                }

                // Door glass whose panel matches no entrance is dropped entirely: it is neither
                // framing glass nor door glass.
                if (cut.IsDoorGlass)
                    continue;

                framingGlass.Add(lite.Lite);
                // LiteCount counts cuts, not pieces. The sums below are weighted by QuantityEach:
                // a lite of area 2 with QuantityEach 3 adds 6.
                glass.LiteCount++;
                glass.Area += lite.Area * lite.QuantityEach;
                glass.BlockArea += lite.BlockArea * lite.QuantityEach;
                glass.Perimeter += lite.Perimeter * lite.QuantityEach;
                // The block price is multiplied by the per-elevation quantity converted to
                // decimal, so Cost stays in decimal.
                glass.Cost += lite.BlockPrice * (decimal)lite.QuantityEach;
            }

            // Cut-list and misc parts fall back to the job finish when the elevation has none.
            var parts = CreateElevationParts(cache, partsByNumber, finishesById, job.FinishId);

            var labor = CreateLabor(cache, job.LaborConfiguration);
            // Metal sums part costs that CostEach has already rounded, then rounds again. Material
            // is the sum of the rounded metal and glass figures, while labor stays separate.
            var costs = new JobExportElevationCosts
            {
                Labor = labor.Cost.Total,
                Metal = RoundMoney(parts.Sum(part => part.CostEach)),
                Glass = RoundMoney(glass.Cost)
            };
            costs.Material = costs.Metal + costs.Glass;

            export.Elevations.Add(CreateElevation(
                sourceElevation,
                cache,
                metadata,
                job,
                lengthDivisor,
                areaDivisor,
                validEntrances,
                glass,
                labor,
                costs,
                framingGlass,
                parts));

            // Entrances are appended right after their elevation, tagged with its id, in the order
            // they appear in the metadata.
            foreach (var entrance in validEntrances)
                export.Entrances.Add(CreateEntrance(entrance, sourceElevation.Id!, doorGlassByEntranceId));
        }
    }

    /// <summary>
    /// Assembles one elevation record from the source elevation, its metadata and the totals,
    /// labor, costs, glass and parts computed by the caller.
    /// </summary>
    private static JobExportElevation CreateElevation(
        Elevation elevation,
        ElevationDataCache cache,
        ElevationMetadata metadata,
        Job job,
        double lengthDivisor,
        double areaDivisor,
        List<MetaEntrance> validEntrances,
        GlassTotals glass,
        JobExportLabor labor,
        JobExportElevationCosts costs,
        List<JobExportGlassLite> framingGlass,
        List<JobExportElevationPart> parts)
    {
        // Framing-system id, name and series come from DescribeFramingSystem. The id is null for
        // punch openings and when no system is found.
        var (frameId, frameDescription, frameSeries) = DescribeFramingSystem(elevation, metadata, job);
        // The elevation's finish overrides the job's. A finish id that matches no finish yields an
        // empty name.
        var finishId = elevation.FinishId ?? job.FinishId;
        var finishName = finishId != null ? job.Finishes.FirstOrDefault(item => item.Id == finishId)?.Name ?? "" : "";

        // The ruleset stays null when the elevation has no RulesetId. An id that matches no job
        // ruleset still exports, with an empty name.
        JobExportLaborRuleset? laborRuleset = null;
        if (!string.IsNullOrEmpty(elevation.Labor?.RulesetId))
        {
            var ruleset = job.LaborRulesets.FirstOrDefault(item => item.Id == elevation.Labor.RulesetId);
            laborRuleset = new JobExportLaborRuleset { Id = elevation.Labor.RulesetId, Name = ruleset?.Name ?? "" };
        }

        var caulkJoints = elevation.CaulkJoints;
        // CutCount is the size of the whole unexpanded cut list, including items marked Deleted
        // that CreateElevationParts leaves out. Perimeter and FrameArea come from the metadata
        // region and are converted with the caller's divisors. The glass figures are the
        // framing-only totals.
        return new JobExportElevation
        {
            Id = elevation.Id,
            Mark = elevation.Code,
            Description = elevation.Name ?? "",
            ElevationType = elevation.ElevationType.ToString(),
            FramingSystem = new JobExportFramingSystem
            {
                Id = frameId,
                Name = frameDescription,
                Series = frameSeries,
                Vendor = job.Vendor?.Name ?? ""
            },
            Finish = finishName,
            LaborRuleset = laborRuleset,
            Quantity = elevation.Quantity,
            Panels = elevation.NumberOfPanels,
            OriginalWidth = elevation.OriginalWidth,
            OriginalHeight = elevation.OriginalHeight,
            ActualWidth = metadata.ActualRoughOpeningWidth,
            ActualHeight = metadata.ActualRoughOpeningHeight,
            FrameWidth = metadata.FrameWidth,
            FrameHeight = metadata.FrameHeight,
            CaulkJoints = new JobExportCaulkJoints
            {
                Left = caulkJoints?.Left ?? 0.0,
                Right = caulkJoints?.Right ?? 0.0,
                Top = caulkJoints?.Top ?? 0.0,
                Bottom = caulkJoints?.Bottom ?? 0.0
            },
            EntranceCount = validEntrances.Count,
            DoorCount = CountDoors(validEntrances),
            CutCount = cache.UnexpandedCutList.Count,
            OperableWindowCount = metadata.OperableWindows?.Count ?? 0,
            IntermediateHorizontalCount = metadata.HorizontalRows.Count(row => row.IsIntermediateNonDoorHeadHorizontal),
            EntranceIds = validEntrances
                .Where(entrance => entrance.Command?.Id != null)
                .Select(entrance => entrance.Command!.Id!)
                .ToList(),
            Perimeter = (metadata.ElevationRegion?.GetPerimeter() ?? 0.0) / lengthDivisor,
            FrameArea = metadata.ElevationRegionArea / areaDivisor,
            GlassArea = glass.Area,
            GlassBlockArea = glass.BlockArea,
            GlassPerimeter = glass.Perimeter,
            LiteCount = glass.LiteCount,
            JointCount = metadata.JointCount,
            EdgeJointCount = metadata.EdgeJointCount,
            ReceptorJointCount = metadata.ReceptorJointCount,
            BridgeCount = metadata.BridgeCount,
            Labor = labor,
            Costs = costs,
            Glass = framingGlass,
            Parts = parts
        };
    }

    /// <summary>
    /// Punch openings are described from the first panel's entrance: its system description if
    /// present, else the door frame plus door leaf. Other elevations use the metadata framing
    /// system, falling back to the job system whose id equals the elevation's FrameId.
    /// </summary>
    private static (string? Id, string Description, string Series) DescribeFramingSystem(Elevation elevation,
        ElevationMetadata metadata, Job job)
    {
        if (elevation.IsPunchOpening)
        {
            var entrance = metadata.Panels.Count > 0 ? metadata.Panels[0].Entrance : null;
            if (entrance?.System != null && !string.IsNullOrWhiteSpace(entrance.System.Description))
                return (null, entrance.System.Description, "");
            if (entrance?.DoorFrame != null)
            {
                var description = entrance.DoorFrame.Description ?? "";
                // The leaf is joined with " | ", so frame "A" with leaf "B" gives "A | B". Without
                // a leaf, only the frame description is used.
                if (!string.IsNullOrEmpty(entrance.DoorLeaf1?.Description))
                    description += " | " + entrance.DoorLeaf1.Description;
                return (null, description, "");
            }
            // When nothing can be found, the error text is returned as the description rather than
            // thrown.
            return (null, "Error: Frame or entrance description missing", "");
        }

        var system = metadata.FramingSystem
            ?? job.FramingSystems.FirstOrDefault(frameSystem => frameSystem.Id == elevation.FrameId);
        // Also returned as the description, with empty series, when neither the metadata nor the
        // job supplies a system.
        if (system == null)
            return (null, "Error: Frame or entrance description missing", "");

        return (system.Id, system.Description ?? "", system.Series ?? "");
    }

    /// <summary>
    /// Entrances with no door leaf count as zero doors, and a pair-handed frame counts as two. So
    /// one single and one pair give 3.
    /// </summary>
    private static int CountDoors(IEnumerable<MetaEntrance> entrances)
    {
        var count = 0;
        foreach (var entrance in entrances)
        {
            if (entrance.DoorLeaf1 == null)
                continue;

            count += entrance.DoorFrame?.Hand == Hand.Pair ? 2 : 1;
        }
        return count;
    }

    /// <summary>
    /// Turns the cached labor summary and line items into rates, hours, costs and lines for one
    /// elevation.
    /// </summary>
    private static JobExportLabor CreateLabor(ElevationDataCache cache, LaborSettings? laborConfiguration)
    {
        var summary = cache.LaborSummary;
        // Rates come from the summary when it reports them resolved. Otherwise they come from the
        // job's labor settings, and they are 0 when those settings are null.
        decimal Rate(LaborCategory category) =>
            summary.HourlyRatesResolved ? summary.RateFor(category) : laborConfiguration?.ScalarRate(category) ?? 0m;

        var rates = new JobExportLaborRates
        {
            Fabrication = Rate(LaborCategory.Fabrication),
            Installation = Rate(LaborCategory.Installation),
            Glazing = Rate(LaborCategory.Glazing),
            Misc = Rate(LaborCategory.Misc)
        };

        var hours = new JobExportLaborHours
        {
            Fabrication = Hours(summary.FabMinutes),
            EntranceFabrication = Hours(summary.EntranceFabMinutes),
            Installation = Hours(summary.InstallMinutes),
            EntranceInstallation = Hours(summary.EntranceInstallMinutes),
            Glazing = Hours(summary.GlazingMinutes),
            Misc = Hours(summary.MiscMinutes)
        };
        // The total adds hours that are each already rounded to two places, so it can differ
        // slightly from converting the raw minutes total.
        hours.Total = hours.Fabrication + hours.EntranceFabrication + hours.Installation +
                      hours.EntranceInstallation + hours.Glazing + hours.Misc;

        // Entrance hours are priced at the fabrication and installation rates. For example, 1.5 h
        // at 60 plus 2 h at 50 gives an Entrance cost of 190.00.
        var cost = new JobExportLaborCost
        {
            Fabrication = RoundMoney((decimal)hours.Fabrication * rates.Fabrication),
            Installation = RoundMoney((decimal)hours.Installation * rates.Installation),
            Glazing = RoundMoney((decimal)hours.Glazing * rates.Glazing),
            Misc = RoundMoney((decimal)hours.Misc * rates.Misc),
            Entrance = RoundMoney(
                (decimal)hours.EntranceFabrication * rates.Fabrication + (decimal)hours.EntranceInstallation * rates.Installation)
        };
        // Total sums the five rounded costs, and this total becomes the elevation's Labor cost.
        cost.Total = cost.Fabrication + cost.Installation + cost.Glazing + cost.Misc + cost.Entrance;

        var lines = new List<JobExportLaborLine>();
        // Each line is priced from its own minutes at its category rate: 45 minutes at 80 gives
        // 60.00. Per-door-leaf and per-entrance applications are marked entrance related.
        foreach (var result in cache.LaborListItems)
        {
            var category = result.LineItem.Category;
            var rate = Rate(category);
            var application = result.LineItem.Application;
            lines.Add(new JobExportLaborLine
            {
                Label = result.LineItem.Label,
                Category = category.ToString(),
                Application = application.GetDescription(),
                RateMinutes = result.LineItem.Minutes,
                MinutesEach = result.Minutes,
                HourlyRate = rate,
                CostEach = RoundMoney((decimal)result.Minutes / 60m * rate),
                Calculation = result.Calculation ?? "",
                IsModified = result.IsModified,
                IsEntranceRelated = application is LaborApplication.PerDoorLeaf or
                    LaborApplication.PerEntrance
            });
        }

        return new JobExportLabor
        {
            RateCategory = summary.AppliedLaborRateCategory?.ToString(),
            Rates = rates,
            Hours = hours,
            Cost = cost,
            Lines = lines
        };
    }

    /// <summary>
    /// Prices the elevation's cut-list items and generated misc parts. Results are per single
    /// elevation: quantities and costs are divided by the elevation quantity.
    /// </summary>
    private static List<JobExportElevationPart> CreateElevationParts(ElevationDataCache cache,
        Dictionary<string, Part> partsByNumber, Dictionary<string, Finish> finishesById, string? jobFinishId)
    {
        var rows = new List<JobExportElevationPart>();
        var elevationQuantity = cache.Model.Quantity;
        // The elevation finish, or else the job finish, applies when an item carries no finish of
        // its own.
        var elevationFinishId = cache.Model.FinishId ?? jobFinishId;

        foreach (var cutListItem in cache.UnexpandedCutList)
        {
            // Deleted cut-list items and part numbers missing from the job's parts produce no row.
            if (cutListItem.State == CutListItemState.Deleted ||
                !partsByNumber.TryGetValue(cutListItem.PartNumber, out var part))
                continue;

            // The item's own finish takes precedence. The returned part finish supplies the
            // package price, and a null price is treated as 0.
            var (partFinish, finish) = PartSelectionHelpers.DetermineFinishToUse(part, finishesById,
                cutListItem.Finish?.Id ?? elevationFinishId);
            var pricePerPackage = partFinish.Price ?? 0.0m;
            // Cost is the share of a package used times price times multiplier. For example,
            // length 60, quantity 4, part length 240, 1 per package, price 100 and multiplier 0.5
            // give 240 / 240 * 100 * 0.5 = 50. Zero package units give 0.
            var packageUnits = (decimal)part.Length * part.UnitsPerPackage;
            var cost = packageUnits == 0m
                ? 0m
                : ((decimal)cutListItem.Length * cutListItem.Quantity / packageUnits) * pricePerPackage * (decimal)part.Multiplier;

            // QuantityEach uses integer division, so 5 cuts over an elevation quantity of 2 export
            // as 2.
            rows.Add(CreatePartRow(part, finish.Name, cutListItem.AssemblyType.ToString(), cutListItem.Length,
                QuantityEach(cutListItem.Quantity, elevationQuantity), CostEach(cost, elevationQuantity)));
        }

        // Misc items have no deleted state to check; only parts unknown to the job are skipped.
        foreach (var miscItem in cache.GeneratedMiscPartListItems)
        {
            if (!partsByNumber.TryGetValue(miscItem.PartNumber, out var part))
                continue;

            var (partFinish, finish) = PartSelectionHelpers.DetermineFinishToUse(part, finishesById,
                miscItem.FinishId ?? elevationFinishId);
            var pricePerPackage = partFinish.Price ?? 0.0m;
            decimal cost;
            // Measure parts are priced by length like cut-list items and cost 0 without a length.
            // Other parts are priced by count: 10 items at 4 per package, price 20 and multiplier
            // 1 give 50.
            if (part.Handling == PartHandling.Measure)
            {
                var packageUnits = (decimal)part.Length * part.UnitsPerPackage;
                cost = miscItem.Length.HasValue && packageUnits != 0m
                    ? ((decimal)miscItem.Length.Value * (decimal)miscItem.Quantity / packageUnits) * pricePerPackage * (decimal)part.Multiplier
                    : 0m;
            }
            else
            {
                cost = part.UnitsPerPackage == 0
                    ? 0m
                    : ((decimal)miscItem.Quantity / part.UnitsPerPackage) * pricePerPackage * (decimal)part.Multiplier;
            }

            // Misc rows have no component. The quantity is truncated to an int before being
            // divided by the elevation quantity.
            rows.Add(CreatePartRow(part, finish.Name, null, miscItem.Length,
                QuantityEach((int)miscItem.Quantity, elevationQuantity), CostEach(cost, elevationQuantity)));
        }

        return rows;
    }

    /// <summary>
    /// The display part number is preferred when it is non-empty; otherwise the raw part number is
    /// used.
    /// </summary>
    private static JobExportElevationPart CreatePartRow(Part part, string finishName, string? component, double? length,
        int quantityEach, decimal costEach)
    {
        return new JobExportElevationPart
        {
            PartNumber = string.IsNullOrEmpty(part.DisplayPartNumber) ? part.PartNumber : part.DisplayPartNumber,
            Description = part.Description ?? "",
            Finish = finishName ?? "",
            Handling = part.Handling.ToString(),
            Component = component,
            Length = length,
            QuantityEach = quantityEach,
            CostEach = costEach
        };
    }

    /// <summary>
    /// Door glass is looked up by command id. When the entrance has no door leaf, Door is null and
    /// any glass collected for it does not appear in the output.
    /// </summary>
    private static JobExportEntrance CreateEntrance(MetaEntrance entrance, string elevationId,
        Dictionary<string, List<JobExportGlassLite>> doorGlassByEntranceId)
    {
        var frame = entrance.DoorFrame;
        var door = entrance.DoorLeaf1;
        var command = entrance.Command;
        List<JobExportGlassLite>? doorGlass = null;
        if (command?.Id != null)
            doorGlassByEntranceId.TryGetValue(command.Id, out doorGlass);

        // A missing command gives an empty id and mark and panels 0. A missing frame gives blank
        // text and the None or Undefined enum names.
        return new JobExportEntrance
        {
            Id = command?.Id ?? "",
            EntranceId = entrance.System?.Id ?? "",
            ElevationId = elevationId,
            Mark = command?.Code ?? "",
            Description = DescribeEntrance(entrance),
            StartPanel = command?.StartPanel ?? 0,
            EndPanel = command?.EndPanel ?? 0,
            Frame = new JobExportFrame
            {
                Description = frame?.Description ?? "",
                Width = frame?.Width ?? 0,
                Height = frame?.Height ?? 0,
                Hand = (frame?.Hand ?? Hand.None).ToString(),
                FrameType = (frame?.FrameType ?? DoorFrameType.Undefined).ToString(),
                Swing = (frame?.Swing ?? Swing.None).ToString(),
                Hinge = (frame?.Pivot ?? Pivot.None).ToString(),
                Panic = (frame?.PanicType ?? PanicType.None).ToString(),
                Closure = (frame?.ClosureType ?? ClosureType.None).ToString(),
                HasRemovableMullion = frame?.HasRemovableMullion ?? false,
                Notes = frame?.Notes ?? ""
            },
            Door = door == null
                ? null
                : new JobExportDoor
                {
                    Description = door.Description ?? "",
                    OpeningWidth = door.OpeningWidth,
                    OpeningHeight = door.OpeningHeight,
                    Hand = door.Hand.ToString(),
                    SingleOrPair = door.Hand == Hand.Pair ? "Pair" : "Single",
                    Stile = door.DoorStile.ToString(),
                    LeafType = door.LeafType.ToString(),
                    Swing = door.Swing.ToString(),
                    Hinge = door.Hinge.ToString(),
                    Panic = door.PanicType.ToString(),
                    Closure = door.ClosureType.ToString(),
                    ActiveLeaf = door.ActiveLeaf.ToString(),
                    Notes = door.Notes ?? "",
                    TopGap = door.TopGap,
                    BottomGap = door.BottomGap,
                    HingeSideGap = door.HingeSideGap,
                    LatchSideGap = door.LatchSideGap,
                    ThresholdHeight = door.ThresholdHeight,
                    Glass = doorGlass ?? new List<JobExportGlassLite>()
                }
        };
    }

    /// <summary>
    /// Uses the system description when there is one; otherwise the frame and leaf descriptions
    /// joined with " | ". A leaf alone is used as is, and with nothing found the result is empty
    /// rather than an error text.
    /// </summary>
    private static string DescribeEntrance(MetaEntrance entrance)
    {
        var system = entrance.System?.Description;
        if (!string.IsNullOrEmpty(system))
            return system;

        var description = entrance.DoorFrame?.Description;
        if (!string.IsNullOrEmpty(entrance.DoorLeaf1?.Description))
            description = string.IsNullOrEmpty(description) ? entrance.DoorLeaf1.Description : description + " | " + entrance.DoorLeaf1.Description;
        return description ?? "";
    }

    /// <summary>
    /// Builds one exported lite and also returns the area, block area, converted perimeter, block
    /// price and per-elevation quantity, which the caller uses for totals.
    /// </summary>
    private static GlassLiteRow CreateGlassLite(GlassCut cut, int elevationQuantity, bool isMetric, double areaDivisor,
        double lengthDivisor, Dictionary<string, GlassProduct> glassProductsById, Dictionary<string, string> glassTypeNamesById)
    {
        // A null ProductId is looked up under an empty key, which the filtered dictionary does not
        // hold. The product then stays null, and blank text and zero price are used.
        glassProductsById.TryGetValue(cut.ProductId ?? "", out var product);

        var width = MathEx.RoundToPrecision(cut.GlassCutDimension!.Width, 4);
        var height = MathEx.RoundToPrecision(cut.GlassCutDimension.Height, 4);
        // A positive shape area is preferred; otherwise width times height is used. For example,
        // 48 by 36 in imperial gives 1728 / 144 = 12.
        var area = cut.GlassShapeArea > 0 ? cut.GlassShapeArea / areaDivisor : width * height / areaDivisor;

        var minimumBlockArea = product?.MinimumBlockArea ?? 0.0;
        // The raw block area from width and height goes to GlassBlockMath together with the
        // product's minimum to get the billable area and the price.
        var rawBlockArea = GlassBlockMath.BlockArea(width, height, isMetric);
        var blockArea = GlassBlockMath.BillableArea(rawBlockArea, minimumBlockArea, isMetric);
        var blockPrice = GlassBlockMath.BlockPrice(rawBlockArea, minimumBlockArea,
            product?.PricePerSquareMeterOrFoot ?? 0.0m, isMetric);

        // A fractional result is kept, so 6 cuts over an elevation quantity of 4 gives 1.5. An
        // elevation quantity of zero or less gives 0.
        var quantityEach = elevationQuantity > 0 ? (double)cut.Quantity / elevationQuantity : 0.0;
        var perimeter = width * 2 + height * 2;
        // Special shapes with a contour use the contour length instead of the rectangle's 2w + 2h.
        if (cut.IsSpecialShape && cut.Contour != null)
            perimeter = cut.Contour.Length();

        string glassTypeName = "";
        if (product?.GlassTypeId != null && glassTypeNamesById.TryGetValue(product.GlassTypeId, out var typeName))
            glassTypeName = typeName;

        var lite = new JobExportGlassLite
        {
            ProductId = cut.ProductId ?? "",
            Description = product?.Description ?? "",
            Label = product?.ShowLabel ?? "",
            GlassType = glassTypeName,
            Color = product?.Color ?? "",
            Supplier = product?.Supplier ?? "",
            Thickness = product?.Thickness ?? 0.0,
            Panes = product?.Panes ?? 0,
            Width = width,
            Height = height,
            Area = area,
            BlockArea = blockArea,
            Quantity = quantityEach,
            IsRectangular = !cut.IsSpecialShape,
            LeftLength = cut.IsSpecialShape ? cut.LeftLength : null,
            RightLength = cut.IsSpecialShape ? cut.RightLength : null,
            Location = cut.Location
        };

        // Only the perimeter is divided here. The area was converted above, and the block area is
        // passed on as GlassBlockMath returned it.
        return new GlassLiteRow(lite, area, blockArea, perimeter / lengthDivisor, blockPrice, quantityEach);
    }

    /// <summary>
    /// Integer division truncates, and a zero or negative elevation quantity yields 0 rather than
    /// an exception.
    /// </summary>
    private static int QuantityEach(int quantity, int elevationQuantity) => elevationQuantity > 0 ? quantity / elevationQuantity : 0;
    /// <summary>
    /// Cost per single elevation, rounded to cents; 0 when the elevation quantity is not positive.
    /// </summary>
    private static decimal CostEach(decimal cost, int elevationQuantity) => elevationQuantity > 0 ? RoundMoney(cost / elevationQuantity) : 0m;
    /// <summary>
    /// Rounds to two places away from zero: 50 minutes gives 0.83, and 45 minutes gives 0.75.
    /// </summary>
    private static double Hours(double minutes) => System.Math.Round(minutes / 60.0, 2, MidpointRounding.AwayFromZero);
    /// <summary>
    /// Midpoints round away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35.
    /// </summary>
    private static decimal RoundMoney(decimal value) => System.Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// A mutable class, so the cut loop can update the running framing-glass totals in place.
    /// </summary>
    private sealed class GlassTotals
    {
        public double Area;
        public double BlockArea;
        public double Perimeter;
        public decimal Cost;
        public int LiteCount;
    }

    /// <summary>
    /// Pairs the exported lite with values already in output units, ready for the caller to weight
    /// by QuantityEach.
    /// </summary>
    private readonly record struct GlassLiteRow(JobExportGlassLite Lite, double Area, double BlockArea,
        double Perimeter, decimal BlockPrice, double QuantityEach);
}
