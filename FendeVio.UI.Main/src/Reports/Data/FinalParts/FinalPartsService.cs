/*
 * Turns a job's generated, stocked and manually adjusted parts into one final parts list, prices
 * it, and writes it out as report rows or CSV files. CreateFinalPartsList gathers three sources in
 * turn: elevation-generated misc parts, bought stock bars and user adjustments. Each item is
 * resolved against the job's part and finish tables, and the combined list is stored on the job
 * cache. GetMaterialTotals and PrepareReportData then regroup that list and work out packages to
 * order and totals, by unit or by package. Both export methods call PrepareReportData first, show
 * a success toast only after the file is written, and hand any exception to the error logger.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;

namespace FendeVio.Reports.Data.FinalParts
{
    /// <summary>
    /// Keeps no per-job state; every method works from the JobDataCache passed in.
    /// </summary>
    public class FinalPartsService : IFinalPartsService
    {
        /// <summary>
        /// Receives the exceptions caught by the two export methods.
        /// </summary>
        private readonly IErrorLogger _errorLogger;

        private readonly Finish FINISH_NONE_FOUND = new Finish(null, null, "None");

        public FinalPartsService(IErrorLogger errorLogger) => _errorLogger = errorLogger;

        public IEnumerable<ExpandedMiscPartListItem> CreateFinalPartsList(JobDataCache job)
        {
            // Cleared first so that rebuilding replaces, rather than appends to, whatever a
            // previous call stored on the job.
            job.ExpandedMiscPartList.Clear();
            var vendorFinishes = job.Model.Finishes;
            // ToDictionary throws if two parts share a part number, so the job's part table must
            // have unique numbers before any list can be built.
            var partsByPartNumber = job.Model.Parts.ToDictionary(p => p.PartNumber);
            var setList = GetGeneratedMiscPartsFromElevations(job, partsByPartNumber, vendorFinishes);

            // The three sources are concatenated without merging, so one part and finish can
            // appear on several lines; GetMaterialTotals and PrepareReportData combine them later
            // by grouping.
            setList.AddRange(GetStocks(job, partsByPartNumber, vendorFinishes));
            setList.AddRange(GetManuallyAddedAdjustments(job, partsByPartNumber, vendorFinishes));

            // The job's list and the returned list hold the same items.
            job.ExpandedMiscPartList.AddRange(setList);
            return setList;
        }

        /// <summary>
        /// Returns (track, metal, misc) in that order. Lines are grouped by part number only, so
        /// items with different finishes pool their quantity and are priced with the first item's
        /// prices.
        /// </summary>
        public Tuple<decimal, decimal, decimal> GetMaterialTotals(
            IEnumerable<ExpandedMiscPartListItem> finalParts,
            bool useUnitPricing)
        {
            decimal metalTotal = 0;
            decimal trackTotal = 0;
            decimal miscTotal = 0;
            var partGroups = finalParts.GroupBy(p => p.PartNumber);

            foreach (var partGroup in partGroups)
            {
                var netOrderedQty = partGroup.Sum(p => p.Quantity);

                var first = partGroup.First();
                // Clamped to at least 1 so that a part with zero or negative units per package
                // never divides by zero.
                var unitsPerPackage = Math.Max(first.Part.UnitsPerPackage, 1);
                var packagePrice = first.PackagePrice;
                var handling = first.Part.Handling;

                var packagesNeeded = 0;
                decimal unitTotal = 0;

                // Measured quantities are divided by 12 before the unit price applies: 240 with
                // unit price 2 and multiplier 1 gives 20 × 2 = 40.
                if (handling == PartHandling.Measure)
                    unitTotal = ((decimal)netOrderedQty / 12m) * first.UnitPrice * (decimal)first.Part.Multiplier;
                else
                    unitTotal = (decimal)netOrderedQty * first.UnitPrice * (decimal)first.Part.Multiplier;

                // For a measured part, one package holds Length × unitsPerPackage of quantity: 240
                // with Length 120 and 2 per package needs ceil(240 / 240) = 1 package. A zero or
                // negative measured quantity uses the count formula instead.
                if (handling == PartHandling.Measure && netOrderedQty > 0)
                    packagesNeeded = (int)Math.Ceiling(netOrderedQty / (first.Part.Length * unitsPerPackage));
                else
                    packagesNeeded = (int)Math.Ceiling(netOrderedQty / unitsPerPackage);

                // A negative package count, which adjustments can produce, is clamped to 0 so that
                // the group adds nothing by package.
                var packageTotal = packagePrice * Math.Max(0, packagesNeeded) * (decimal)first.Part.Multiplier;

                // Precedence: a part type containing "door" (in any case) counts as metal even
                // when its handling is Optimize. Remaining Optimize parts count as track, and
                // everything else counts as misc.
                if (first.Part.Type.ToLowerInvariant().Contains("door"))
                {
                    var value = useUnitPricing ? unitTotal : packageTotal;
                    metalTotal += value;
                }
                else if (first.Part.Handling == PartHandling.Optimize)
                {
                    var value = useUnitPricing ? unitTotal : packageTotal;
                    trackTotal += value;
                }
                else
                {
                    var value = useUnitPricing ? unitTotal : packageTotal;
                    miscTotal += value;
                }
            }

            return new Tuple<decimal, decimal, decimal>(trackTotal, metalTotal, miscTotal);
        }

        /// <summary>
        /// Builds one Generated line per bought stock part and finish, and returns an empty list
        /// when the job has no stock list. Unlike the elevation path, an unknown part number throws
        /// KeyNotFoundException from the dictionary lookup instead of being skipped.
        /// </summary>
        IEnumerable<ExpandedMiscPartListItem> GetStocks(
            JobDataCache job,
            Dictionary<string, Part> partsByPartNumber,
            IEnumerable<Finish> vendorFinishes)
        {
            if (job.StockList == null)
                return new List<ExpandedMiscPartListItem>();

            var stocksList = new List<ExpandedMiscPartListItem>();
            // Each bought stock entry counts as one unit (a bar taken from inventory is not
            // bought). Entries are grouped so that every part number and finish pair becomes a
            // single line, with both quantities equal to the entry count.
            var list = job.StockList.Where(s => !s.IsInventoryItem).GroupBy(s => new { s.PartNumber, s.FinishId });

            var finishesById = job.Model.Finishes.ToDictionary(f => f.Id);
            foreach (var partGroup in list)
            {
                var part = partsByPartNumber[partGroup.Key.PartNumber];
                // Taking the finish from the group's first entry is enough, since FinishId is part
                // of the group key.
                var (partFinish, finish) = PartSelectionHelpers.DetermineFinishToUse(part, finishesById, partGroup.First().FinishId);
                // PackagePrice reads Price.Value, so a resolved part finish without a price makes
                // this throw.
                var stockItem = new ExpandedMiscPartListItem(part, finish)
                {
                    StockQuantity = partGroup.Count(),
                    ElevationId = null,
                    PackagePrice = partFinish.Price.Value,
                    AlternatePartNumber = partFinish.PartNumber,
                    Source = MiscPartSource.Generated,
                    Quantity = partGroup.Count()
                };
                stocksList.Add(stockItem);
            }

            return stocksList;
        }

        /// <summary>
        /// Sums every elevation's generated misc parts into one Generated line per part number and
        /// finish.
        /// </summary>
        List<ExpandedMiscPartListItem> GetGeneratedMiscPartsFromElevations(
            JobDataCache job,
            Dictionary<string, Part> partsByPartNumber,
            IEnumerable<Finish> vendorFinishes)
        {
            var generatedList = new List<ExpandedMiscPartListItem>();

            // A line with a length contributes Length × Quantity, with Quantity raised to at least
            // 1: Length 96 gives 288 with Quantity 3 and 96 with Quantity 0. A line without a
            // length contributes its Quantity, and totals for the same part and finish are summed
            // across elevations.
            var list = job.Elevations.Values
                .SelectMany(e =>
                    e.GeneratedMiscPartListItems.Select(mp => mp.Length.HasValue
                        ? new ElevationMiscPartLineItem(e.ElevationId, mp.PartNumber, mp.FinishId)
                        {
                            LineItemTotal = mp.Length.Value * Math.Max(1, mp.Quantity)
                        }
                        : new ElevationMiscPartLineItem(e.ElevationId, mp.PartNumber, mp.FinishId)
                        {
                            LineItemTotal = mp.Quantity
                        }))
                .GroupBy(pt => new { pt.PartNumber, pt.FinishId })
                .Select(g => new
                {
                    g.Key.PartNumber,
                    JobGeneratedQuantity = g.Sum(pt => pt.LineItemTotal),
                    g.Key.FinishId
                });

            var finishesById = job.Model.Finishes.ToDictionary(f => f.Id);
            foreach (var genericPartType in list)
            {
                // Part numbers missing from the job's part table are dropped without notice.
                if (partsByPartNumber.TryGetValue(genericPartType.PartNumber, out var part))
                {
                    var (partFinish, finish) = PartSelectionHelpers.DetermineFinishToUse(part, finishesById, genericPartType.FinishId);
                    // The summed double is cast to int, which drops any fraction (287.5 becomes
                    // 287).
                    var generated = new ExpandedMiscPartListItem(part, finish)
                    {
                        Quantity = (int)genericPartType.JobGeneratedQuantity,
                        ElevationId = null,
                        PackagePrice = partFinish.Price.Value,
                        AlternatePartNumber = partFinish.PartNumber,
                        Source = MiscPartSource.Generated,
                    };

                    generatedList.Add(generated);
                }
            }

            return generatedList;
        }

        /// <summary>
        /// Turns each final part adjustment on the job model into a UserAdded line that keeps its
        /// Id, Length and Reason.
        /// </summary>
        List<ExpandedMiscPartListItem> GetManuallyAddedAdjustments(
            JobDataCache job,
            Dictionary<string, Part> partsByPartNumber,
            IEnumerable<Finish> vendorFinishes)
        {
            var specificPartList = job.Model.FinalPartAdjustments;
            var adjustmentsList = new List<ExpandedMiscPartListItem>();

            var finishesById = job.Model.Finishes.ToDictionary(f => f.Id);
            foreach (var mPart in specificPartList)
            {
                var part = partsByPartNumber[mPart.PartNumber];
                // An adjustment with no finish of its own falls back to the job's finish.
                var (partFinish, finish) = PartSelectionHelpers.DetermineFinishToUse(part, finishesById, mPart.FinishId ?? job.Model.FinishId);

                var r = new ExpandedMiscPartListItem(part, finish)
                {
                    Id = mPart.Id,
                    Quantity = mPart.Quantity,
                };

                // Only Optimize parts get a StockQuantity, because PrepareReportData reports
                // Optimize parts by their summed StockQuantity; setting it keeps the adjustment
                // counted there.
                if (part.Handling == PartHandling.Optimize)
                    r.StockQuantity = mPart.Quantity;

                r.Length = mPart.Length;
                r.Reason = mPart.Reason;
                r.ElevationId = null;
                r.PackagePrice = partFinish.Price.Value;
                r.Source = MiscPartSource.UserAdded;

                adjustmentsList.Add(r);
            }

            return adjustmentsList;
        }

        /// <summary>
        /// Groups the final list by part number and finish, and turns each group with a positive
        /// net quantity into one report row carrying packages, prices, totals, weight and a source
        /// label.
        /// </summary>
        public List<FinalPartsReportDataItem> PrepareReportData(
            JobDataCache jobDC,
            IEnumerable<ExpandedMiscPartListItem> expandedMiscPartListItems)
        {
            // Throws when the job model or its vendor is missing; the vendor's part suffix style
            // is needed to build full part numbers.
            var Job = jobDC.Model ?? throw new InvalidOperationException("Job was null in PrepareReportData");
            if (Job.Vendor == null) throw new InvalidOperationException("Vendor was null in PrepareReportData");

            var finalPartList = new List<FinalPartsReportDataItem>();
            var jobName = Job.Name;
            var vendor = Job.Vendor;

            var partsByPartNumber = Job.Parts.ToDictionary(p => p.PartNumber);
            var finishesById = Job.Finishes.ToDictionary(f => f.Id);
            var list = expandedMiscPartListItems.GroupBy(g => new { g.PartNumber, g.Finish?.Id });

            var allFinishIds = expandedMiscPartListItems
                .Select(item => item.Finish?.Id)
                .Distinct();

            foreach (var partGroup in list)
            {
                var firstFinalPart = partGroup.First();
                var part = firstFinalPart.Part;

                var hasGenerated = partGroup.Any(fp => fp.Source == MiscPartSource.Generated);
                var hasManual = partGroup.Any(fp => fp.Source == MiscPartSource.UserAdded);

                // Generated only, Added only, or Modified when a group mixes both sources.
                var partSource =
                    hasGenerated && hasManual ? "Modified" :
                    hasManual ? "Added" : "Generated";

                // Adjustments can make quantities negative; a group whose net is zero or less is
                // skipped below.
                var netOrderedQty = partGroup.Sum(p => p.Quantity);
                var totalToDeliver = partGroup.Sum(p => p.StockQuantity);
                decimal packagePrice = firstFinalPart.PackagePrice;
                var unitsPerPackage = Math.Max(part.UnitsPerPackage, 1);
                var handling = part.Handling;
                var unitPrice = part.GetUnitPrice(packagePrice);

                var packagesNeeded = 0;
                // Measured example: 300 with Length 144 and 1 per package needs ceil(2.08) = 3
                // packages. The count branch casts to double so that a remainder rounds up: 7
                // units at 3 per package gives 3 packages.
                if (handling == PartHandling.Measure && netOrderedQty > 0)
                    packagesNeeded = (int)Math.Ceiling(netOrderedQty / part.Length / unitsPerPackage);
                else
                    packagesNeeded = (int)Math.Ceiling((double)netOrderedQty / unitsPerPackage);

                decimal unitTotal;
                decimal packageTotal;

                // The measured unit total charges the exact fraction of packages used: with
                // package price 50, the example above gives 300 / 144 × 50 ≈ 104.17, against a
                // package total of 3 × 50 = 150.
                if (handling == PartHandling.Measure)
                    unitTotal = Math.Max(0, (decimal)netOrderedQty) / (decimal)(unitsPerPackage * part.Length) * packagePrice * (decimal)part.Multiplier;
                else
                    unitTotal = (decimal)netOrderedQty / unitsPerPackage * packagePrice * (decimal)part.Multiplier;

                packageTotal = packagePrice * Math.Max(0, packagesNeeded) * (decimal)part.Multiplier;

                // Weight is taken from the unclamped package count.
                var packageWeight = part.Weight * packagesNeeded;

                if (netOrderedQty > 0)
                {
                    // Optimize parts report the summed StockQuantity, which only stock lines and
                    // Optimize adjustments set, instead of the net ordered quantity.
                    var units = (int)(handling == PartHandling.Optimize ? totalToDeliver : netOrderedQty);

                    // Length is passed only for non-Count parts. The flag near the end is true
                    // when the job prices by package, that is, when UseUnitPricing is off.
                    var itemToWrite = new FinalPartsReportDataItem(
                        units,
                        (int)part.Handling,
                        part.PartNumber,
                        part.DisplayPartNumber,
                        firstFinalPart.Finish?.PartSuffix,
                        Part.ComputeFullPartNumber(Job.Vendor.PartSuffixStyle, part, firstFinalPart.Finish?.PartSuffix),
                        firstFinalPart.AlternatePartNumber,
                        part.Description,
                        firstFinalPart.Finish?.Name ?? "",
                        firstFinalPart.FinishId,
                        part.Type,
                        part.Handling != PartHandling.Count ? part.Length : null,
                        part.Multiplier,
                        part.UnitsPerPackage,
                        packagesNeeded,
                        packagePrice,
                        unitPrice,
                        packageTotal,
                        unitTotal,
                        part.Weight,
                        packageWeight,
                        !Job.Settings.UseUnitPricing,
                        partSource);

                    finalPartList.Add(itemToWrite);
                }
            }

            return finalPartList;
        }

        /// <summary>
        /// One elevation's contribution to a generated misc part; it serves only as an intermediate
        /// value before grouping by part number and finish.
        /// </summary>
        public class ElevationMiscPartLineItem
        {
            public ElevationMiscPartLineItem(string elevationId, string partNumber, string finishId)
            {
                ElevationId = elevationId;
                PartNumber = partNumber;
                FinishId = finishId;
            }
            public string ElevationId { get; private set; }
            public string PartNumber { get; private set; }
            public string FinishId { get; }
            public double LineItemTotal { get; set; }
        }

        /// <summary>
        /// Writes a CSV with no header, holding one row per report row: the full part number and
        /// the packages to order.
        /// </summary>
        public void ExportForOldcastle(
            JobDataCache job,
            List<ExpandedMiscPartListItem> expandedMiscPartListItems,
            string path,
            Notifier toaster)
        {
            try
            {
                var finalPartList = PrepareReportData(job, expandedMiscPartListItems);

                // The CsvWriter is created with leaveOpen false, so disposing it at the end of the
                // using also closes this StreamWriter and flushes the file.
                var writer = new System.IO.StreamWriter(path);
                var cult = new CultureInfo("en-US");
                using (var csv = new CsvHelper.CsvWriter(writer, cult, false))
                {
                    foreach (var item in finalPartList)
                    {
                        csv.WriteField(item.FullPartNumber);
                        csv.WriteField<int>(item.PackagesToOrder);

                        csv.NextRecord();
                    }
                }

                // Reached only after the file is closed; clicking the toast opens Explorer with
                // the file selected.
                toaster.ShowSuccess($"Final Parts Report CSV (for OBE) created: {path}", new MessageOptions()
                {
                    UnfreezeOnMouseLeave = true,
                    NotificationClickAction = (x) =>
                    {
                        System.Diagnostics.Process.Start("explorer.exe", $"/select, \"{path}\"");
                    }
                });
            }
            catch (Exception ex)
            {
                // Any failure, whether from PrepareReportData's checks or from file access, is
                // logged instead of rethrown, and no success toast appears.
                _errorLogger.Catch2(ex, true);
            }
        }

        /// <summary>
        /// Writes a full CSV with a header and 19 columns per report row, working out prices and
        /// totals again from each row's fields.
        /// </summary>
        public void ExportCsv(
            JobDataCache job,
            List<ExpandedMiscPartListItem> expandedMiscPartListItems,
            string path,
            Notifier toaster)
        {
            try
            {
                var finalPartList = PrepareReportData(job, expandedMiscPartListItems);

                var writer = new System.IO.StreamWriter(path);
                var cult = new CultureInfo("en-US");
                using (var csv = new CsvHelper.CsvWriter(writer, cult, false))
                {
                    // The header goes straight to the StreamWriter before anything passes through
                    // csv, so it lands on the first line.
                    writer.WriteLine("Units Needed,Display Part Number,Part Number,Finish Suffix,Finish Name,Description,Part Type,Handling,Length,Packages To Order,Units/Package,Package Price,Unit Price,Multiplier,Total (by Package),Total (by Units),Package Weight,Total Weight,Alt Part Number");

                    foreach (var item in finalPartList)
                    {
                        // The same clamped package total as in PrepareReportData.
                        var packageTotal = item.PricePerPackage * Math.Max(0, item.PackagesToOrder) * (decimal)item.Multiplier;

                        decimal unitPrice;
                        decimal unitTotal;
                        if (item.PartHandling == (int)PartHandling.Measure)
                        {
                            // A measured part divides the package price by unitsPerPackage ×
                            // Length / 12. Price 50, 1 per package and Length 144 give 50 / 12 ≈
                            // 4.167, and a quantity of 300 gives 25 × 4.167 ≈ 104.17, matching
                            // PrepareReportData's unit total.
                            unitPrice = item.PricePerPackage / (decimal)(Math.Max(item.UnitsPerPackage, 1) * item.Length.Value / 12d);
                            unitTotal = Math.Max(0, (decimal)item.Quantity / 12) * unitPrice * (decimal)item.Multiplier;
                        }
                        else
                        {
                            unitPrice = item.PricePerPackage / Math.Max(item.UnitsPerPackage, 1);
                            unitTotal = Math.Max(0, (decimal)item.Quantity) * unitPrice * (decimal)item.Multiplier;
                        }

                        // Measured quantities are shown divided by 12 and rounded up (300 gives
                        // 25); other quantities are shown as they are.
                        csv.WriteField<double>(item.PartHandling == (int)PartHandling.Measure ? Math.Ceiling(item.Quantity / 12d) : item.Quantity);
                        csv.WriteField(item.FullPartNumber);
                        csv.WriteField(item.PartNumber);
                        // The suffix is always quoted, and written empty when it is null.
                        csv.WriteField(item.PartSuffix ?? string.Empty, true);
                        csv.WriteField(item.FinishName);
                        csv.WriteField(item.Description);
                        csv.WriteField(item.PartType);
                        csv.WriteField(((PartHandling)item.PartHandling).ToString());
                        // The length is divided by 12 for measured parts, left blank for Count
                        // parts and written unchanged otherwise.
                        csv.WriteField(item.PartHandling == (int)PartHandling.Measure ? item.Length / 12 : (item.PartHandling == (int)PartHandling.Count ? null : item.Length));
                        csv.WriteField(item.PackagesToOrder);
                        csv.WriteField(item.UnitsPerPackage);
                        csv.WriteField(item.PricePerPackage);
                        // Unit price and unit total are rounded to 3 places away from zero, while
                        // the package total is written unrounded.
                        csv.WriteField(Math.Round(unitPrice, 3, MidpointRounding.AwayFromZero));
                        csv.WriteField(item.Multiplier);
                        csv.WriteField(packageTotal); // Total (by Package)
                        csv.WriteField(Math.Round(unitTotal, 3, MidpointRounding.AwayFromZero)); // Total (by Unit)
                        csv.WriteField(Math.Round(item.WeightPerPackage, 3, MidpointRounding.AwayFromZero));
                        csv.WriteField(Math.Round(item.TotalWeight, 2, MidpointRounding.AwayFromZero));
                        csv.WriteField(item.AltPartNumber);

                        csv.NextRecord();
                    }
                }

                toaster.ShowSuccess($"Final Parts Report CSV created: {path}", new MessageOptions()
                {
                    UnfreezeOnMouseLeave = true,
                    NotificationClickAction = (x) =>
                    {
                        System.Diagnostics.Process.Start("explorer.exe", $"/select, \"{path}\"");
                    }
                });
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }
    }
}
