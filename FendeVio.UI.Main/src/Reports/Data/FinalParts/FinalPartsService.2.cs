/*
 * Turns a job's parts into priced final-part data. Items come from three sources,
 * elevation-generated parts, stock cuts and user adjustments, and they are stored on the job
 * cache. Those items are then grouped by part number into report rows with package counts, prices,
 * weights and grand totals. The rows are exported to CSV, or summed into extrusion, door and other
 * totals. CreateFinalPartsList feeds the other public methods, and ExportCsv calls
 * PrepareReportData itself. One shared fallback finish stands in whenever a part's chosen finish
 * is not among the vendor's finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;

namespace FendeVio.Reports.Data.FinalParts
{
    public class FinalPartsService : IFinalPartsService
    {
        #region Public methods
        /// <summary>
        /// The dictionary is keyed by part number, so duplicate part numbers in the model make
        /// ToDictionary throw. Because the job's list is cleared before that, the list is then left
        /// empty.
        /// </summary>
        public IEnumerable<ExpandedMiscPartListItem> CreateFinalPartsList(JobDataCache job)
        {
            // Clearing first makes repeated calls replace the cached list rather than append to
            // it.
            job.ExpandedMiscPartList.Clear();

            List<Finish> vendorFinishes = job.Model.Finishes;
            Dictionary<string, Part> partsByPartNumber = job.Model.Parts.ToDictionary(p => p.PartNumber);

            // Get all parts from Elevations and convert them to MiscPartListItems
            List<ExpandedMiscPartListItem> materialListItems = GetGeneratedMiscPartsFromElevations(job, partsByPartNumber, vendorFinishes);

            // Add any stock and add them to the materialListItems
            materialListItems.AddRange(this.GetStocks(job, partsByPartNumber, vendorFinishes));

            // Add any Misc. Part Line Items that need to appear on the Material List
            materialListItems.AddRange(this.GetManuallyAddedAdjustments(job, partsByPartNumber, vendorFinishes));

            // The cached list and the returned list hold the same items, in order: elevation
            // parts, then stock, then adjustments.
            job.ExpandedMiscPartList.AddRange(materialListItems);

            return materialListItems;
        }

        /// <summary>
        /// The tuple is returned as (extrusion, door, other), which is not the order the locals are
        /// declared. Items sharing a part number are merged: quantities are summed, and the first
        /// item supplies the part, prices and multiplier.
        /// </summary>
        public Tuple<decimal, decimal, decimal> GetMaterialTotals(IEnumerable<ExpandedMiscPartListItem> finalParts, bool useUnitPricing)
        {
            decimal doorPartsTotal = 0;
            decimal handledPartsTotal = 0;
            decimal extrusionPartsTotal = 0;

            // Group final parts by part number to compute sums
            var groupedFinalParts = finalParts.GroupBy(p => p.PartNumber);
            foreach (var finalPart in groupedFinalParts)
            {
                // Sum quantities (due to groupings)  and fetch a single (first) instance of other values
                double aggregatedQuantity = finalPart.Sum(p => p.Quantity);
                ExpandedMiscPartListItem exFinalPart = finalPart.First();
                int unitsPerPackage = Math.Max(exFinalPart.Part.UnitsPerPackage, 1); // Prevent division by 0
                decimal packagePrice = exFinalPart.PackagePrice;
                PartHandling handling = exFinalPart.Part.Handling;

                int packagesForOrder = 0;
                decimal computedTotal = 0;
                switch (handling)
                {
                    case PartHandling.Custom:
                        // Custom parts divide the summed quantity by 12 before pricing. For
                        // example, 60 × unit price 2 × multiplier 1.5 gives 60 / 12 × 2 × 1.5 =
                        // 15.
                        computedTotal = (decimal)aggregatedQuantity / 12 * exFinalPart.UnitPrice * (decimal)exFinalPart.Part.Multiplier;
                        break;
                    default:
                        computedTotal = (decimal)aggregatedQuantity * exFinalPart.UnitPrice * (decimal)exFinalPart.Part.Multiplier;
                        break;
                }

                // UnitsPerPackage is taken as at least 1, as in the report, so the package division
                // stays finite before the int cast.
                if (handling == PartHandling.Custom && aggregatedQuantity > 0)
                    packagesForOrder = (int)Math.Ceiling(aggregatedQuantity / (exFinalPart.Part.Length * unitsPerPackage));
                else
                    packagesForOrder = (int)Math.Ceiling(aggregatedQuantity / unitsPerPackage);

                // A negative summed quantity produces a negative package count, for example
                // ceil(-5 / 2) = -2. Math.Max clamps it to 0, so such a group adds nothing to the
                // package total.
                Decimal total = packagePrice * Math.Max(0, packagesForOrder) * (decimal)exFinalPart.Part.Multiplier;

                // The door test runs first and is a case-insensitive substring match on Type, so a
                // door-type extrusion is counted under doors. Either way, the useUnitPricing flag
                // picks which computed total is added.
                if (exFinalPart.Part.Type.ToLowerInvariant().Contains("door"))
                {
                    decimal finalTotal = useUnitPricing ? computedTotal : total;
                    doorPartsTotal += finalTotal;
                }
                else if (exFinalPart.Part.Handling == PartHandling.Extrusion)
                {
                    decimal finalTotal = useUnitPricing ? computedTotal : total;
                    extrusionPartsTotal += finalTotal;
                }
                else
                {
                    decimal finalTotal = useUnitPricing ? computedTotal : total;
                    handledPartsTotal += finalTotal;
                }
            }

            return new Tuple<decimal, decimal, decimal>(extrusionPartsTotal, doorPartsTotal, handledPartsTotal);
        }
        /// <summary>
        /// Stock is grouped by part number. Quantity is the number of stock entries in a group, and
        /// StockQuantity is the sum of all their cut lengths. For example, two stocks with cuts 10
        /// and 20, and 30, give Quantity 2 and StockQuantity 60. A null StockList yields an empty
        /// list. A part number missing from the dictionary throws, because the indexer is used.
        /// </summary>
        private IEnumerable<ExpandedMiscPartListItem> GetStocks(JobDataCache job, Dictionary<string, Part> partsByPartNumber, IEnumerable<Finish> vendorFinishes)
        {
            if (job.StockList == null)
            {
                return new List<ExpandedMiscPartListItem>();
            }

            List<ExpandedMiscPartListItem> finalParts = new List<ExpandedMiscPartListItem>();
            var groupedParts = from s in job.StockList group s by s.PartNumber into g select g;
            foreach (var groupedPart in groupedParts)
            {
                var part = partsByPartNumber[groupedPart.Key];

                // The part's finish and price are chosen from the job's finish id. If the vendor
                // has no finish with that id, the shared fallback finish is used.
                PartFinish partFinishPrice = PartSelectionHelpers.DetermineFinishToUse(part, job.Model.FinishId);

                var finish = vendorFinishes.FirstOrDefault(f => f.Id == partFinishPrice.FinishId) ?? FINISH_NONE_FOUND;

                var exFinalPart = new ExpandedMiscPartListItem(part, finish) { StockQuantity = groupedPart.Sum(stock => stock.Cuts.Sum(cut => cut.Length)) };
                exFinalPart.ElevationId = null; //Fake Elevation Id for scope
                
                exFinalPart.PackagePrice = partFinishPrice.Price.Value;
                exFinalPart.AlternatePartNumber = partFinishPrice.PartNumber;
                exFinalPart.Source = MiscPartSource.Generated;
                exFinalPart.Quantity = groupedPart.Count();
                finalParts.Add(exFinalPart);
            }


            return finalParts;
        }

        /// <summary>
        /// Throws if the job model or its vendor is null. Items are grouped by part number, and
        /// only groups whose summed quantity is above 0 become rows. Pricing follows the job's
        /// UseUnitPricing setting. Grand totals are computed over the emitted rows only.
        /// </summary>
        public List<FinalPartsReportRow> PrepareReportData(JobDataCache jobDC, IEnumerable<ExpandedMiscPartListItem> expandedMiscPartListItems)
        {
            var job = jobDC.Model;
            if (job == null)
            {
                throw new InvalidOperationException($"Job was null in {nameof(this.PrepareReportData)}");
            }
            if (job.Vendor == null)
            {
                throw new InvalidOperationException($"Vendor was null in {nameof(this.PrepareReportData)}");
            }

            List<FinalPartsReportRow> finalPartsReportRows = new List<FinalPartsReportRow>();

            string jobName = job.Name;
            Vendor vendor = job.Vendor;
            var partsByPartNumber = job.Parts.ToDictionary(p => p.PartNumber);

            this.GetManuallyAddedAdjustments(jobDC, partsByPartNumber, job.Finishes);

            // Group final parts by key that should be unique and identify a part + source of itself
            var groupedFinalParts = expandedMiscPartListItems.GroupBy(g => new { g.PartNumber });
            foreach (var group in groupedFinalParts)
            {
                // At this point, the grouped final parts may be one or two items large
                ExpandedMiscPartListItem exFinalPart = group.FirstOrDefault();

                bool anyGenerated = group.Any(fp => fp.Source == MiscPartSource.Generated);
                bool anyAdded = group.Any(fp => fp.Source == MiscPartSource.AddedByUser);
                // Both sources present gives "Modified", only user-added gives "Added", and
                // anything else gives "Generated".
                string howCreated = anyAdded && anyGenerated ? "Modified" : anyAdded ? "Added" : "Generated";
                
                double aggregatedQuantity = group.Sum(p => p.Quantity);
                double aggregatedStockQuantity = group.Sum(p => p.StockQuantity);
                decimal packagePriceForVendor = exFinalPart.PackagePrice;
                int unitsPerPackage = Math.Max(exFinalPart.Part.UnitsPerPackage, 1); // Prevent division by 0
                PartHandling handling = exFinalPart.Part.Handling;
                
                // The unit price is derived by the Part from the vendor's package price.
                decimal unitPrice = exFinalPart.Part.GetUnitPrice(packagePriceForVendor);

                int packagesForOrder = 0;
                if (handling == PartHandling.Custom && aggregatedQuantity > 0)
                {
                    // Custom parts convert the quantity to stock pieces before packaging. For
                    // example, 300 / length 144 / 2 units ≈ 1.04, which rounds up to 2 packages.
                    packagesForOrder = (int)Math.Ceiling(aggregatedQuantity / exFinalPart.Part.Length / unitsPerPackage);
                }
                else
                {
                    packagesForOrder = (int)Math.Ceiling(aggregatedQuantity / unitsPerPackage);
                }

                // TotalPrice is dependent on if Unit Pricing is being used or not
                decimal totalPrice;
                // Unit pricing uses quantity (divided by 12 for Custom) × unit price × multiplier.
                // Package pricing uses package price × packages × multiplier. Both clamp negatives
                // to 0.
                if (job.Settings.UseUnitPricing)
                {
                    if (handling == PartHandling.Custom)
                    {
                        totalPrice = Math.Max(0, (decimal)aggregatedQuantity / 12) * unitPrice * (decimal)exFinalPart.Part.Multiplier;
                    }
                    else
                    {
                        totalPrice = Math.Max(0, (decimal)aggregatedQuantity) * unitPrice * (decimal)exFinalPart.Part.Multiplier;
                    }
                }
                else
                {
                    totalPrice = packagePriceForVendor * Math.Max(0, packagesForOrder) * (decimal)exFinalPart.Part.Multiplier;
                }

                // The part's Weight is multiplied by the package count, not by the unit quantity.
                float totalWeight = exFinalPart.Part.Weight * packagesForOrder;

                if (aggregatedQuantity > 0)
                {
                    // The finish passed in comes from the first item. A missing job finish name is
                    // shown as "N/A".
                    var finalPart = new FinalPartsReportRow(exFinalPart.Part, exFinalPart, vendor.PartSuffixStyle, jobName, vendor.Name, job.FinishName ?? "N/A", howCreated)
                    {
                        Phone = job.Phone,
                        // Provide required info that isn't part of the part
                        Quantity = aggregatedQuantity,
                        PackagesToOrder = packagesForOrder,
                        PackagePrice = packagePriceForVendor,
                        UnitPrice = unitPrice,
                        TotalPrice = totalPrice,
                        TotalWeight = totalWeight,
                        Company = job.CompanyName,
                        Estimator = job.Estimator,
                        Email = job.Email,
                        StockQuantity = aggregatedStockQuantity
                    };

                    if (job.Settings.UseUnitPricing)
                    {
                        finalPart.PriceByPackage = false;
                    }
                    else
                    {
                        finalPart.PriceByPackage = true;
                    }

                    if (finalPart.PartHandling == PartHandling.Extrusion)
                    {
                        // Only extrusion rows round their stock quantity to two decimals.
                        finalPart.StockQuantity = Math.Round(finalPart.StockQuantity, 2);
                    }

                    finalPartsReportRows.Add(finalPart);
                }
            }

            // Apply sums to all rows
            decimal grandTotalPrice = finalPartsReportRows.Sum(item => item.TotalPrice);
            float grandTotalWeight = finalPartsReportRows.Sum(item => item.TotalWeight);
            foreach (var item in finalPartsReportRows)
            {
                item.GrandTotalPrice = grandTotalPrice;
                item.GrandTotalWeight = grandTotalWeight;
            }

            return finalPartsReportRows;
        }

        // Method to generate the CSV from the collected data
        public void ExportCsv(JobDataCache job, List<ExpandedMiscPartListItem> expandedMiscPartListItems, string path, Notifier toaster)
        {
            try
            {
                List<FinalPartsReportRow> finalPartsReportRows = this.PrepareReportData(job, expandedMiscPartListItems);

                TextWriter tw = new StreamWriter(path);
                var ci = new CultureInfo("en-US");
                using (var csv = new CsvHelper.CsvWriter(tw, ci, leaveOpen: false))
                {
                    // Add header
                    tw.WriteLine("Units Needed,Display Part Number,Part Number,Finish Suffix,Finish Name,Description,Part Type,Handling,Length,Packages To Order,Units/Package,Package Price,Unit Price,Multiplier,Total (by Package),Total (by Units),Package Weight,Total Weight,Alt Part Number");

                    foreach (var item in finalPartsReportRows)
                    {
                        // Both totals are recomputed from the row regardless of the job's pricing
                        // mode, so the CSV always shows package and unit totals side by side.
                        decimal totalPrice = item.PackagePrice * Math.Max(0, item.PackagesToOrder) * (decimal)item.Multiplier;

                        PartHandling handling = item.PartHandling;
                        decimal totalPriceByUnit;
                        switch (handling)
                        {
                            case PartHandling.Custom:
                                totalPriceByUnit = Math.Max(0, (decimal)item.Quantity / 12) * item.UnitPrice * (decimal)item.Multiplier;
                                break;
                            default:
                                totalPriceByUnit = Math.Max(0, (decimal)item.Quantity) * item.UnitPrice * (decimal)item.Multiplier;
                                break;
                        }

                        switch (handling)
                        {
                            case PartHandling.Custom:
                                // Custom rows report the quantity divided by 12 and rounded up;
                                // e.g. 150 gives 13.
                                csv.WriteField(Math.Ceiling(item.Quantity / 12));
                                break;
                            default:
                                csv.WriteField(item.Quantity);
                                break;
                        }
                        csv.WriteField(item.FullPartNumber);
                        csv.WriteField(item.PartNumber);
                        // The finish suffix is always quoted, and a null suffix is written as an
                        // empty field.
                        csv.WriteField(item.Finish.PartSuffix ?? string.Empty, shouldQuote: true);
                        csv.WriteField(item.FinishName);
                        csv.WriteField(item.Description);
                        csv.WriteField(item.PartType);
                        csv.WriteField(handling.ToString());

                        switch (handling)
                        {
                            case PartHandling.Min:
                                // Min-handled parts leave the Length column blank.
                                csv.WriteField(string.Empty);
                                break;
                            default:
                                // Length is turned into text with float.ToString, which uses the
                                // current thread culture rather than the en-US culture passed to
                                // the writer.
                                csv.WriteField(item.StockLength.ToString());
                                break;
                        }

                        csv.WriteField(item.PackagesToOrder);
                        csv.WriteField(item.PackageQuantity);
                        csv.WriteField(item.PackagePrice);
                        csv.WriteField(item.UnitPrice);
                        csv.WriteField(item.Multiplier);
                        csv.WriteField(totalPrice);
                        csv.WriteField(totalPriceByUnit);
                        csv.WriteField(item.Weight);
                        csv.WriteField(item.TotalWeight);
                        // New alt part number column
                        csv.WriteField(item.AlternatePartNumber);
                        csv.NextRecord();
                    }
                }

                // Clicking the success toast opens Explorer with the new file selected.
                toaster.ShowSuccess($"Final Parts Report CSV created: {path}", new MessageOptions
                {
                    // These two lines are needed to allow a notification to be clicked on
                    UnfreezeOnMouseLeave = true,
                    NotificationClickAction = (n) =>
                    {
                        System.Diagnostics.Process.Start("explorer.exe", $"/select, \"{path}\"");
                    }
                });

            }
            catch (Exception ex)
            {
                // Only the exception message is shown to the user.
                toaster.ShowError(ex.Message);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Each elevation line counts as Length × max(1, Quantity) when it has a length, and as
        /// Quantity otherwise. For example, length 36 with quantity 0 gives 36, length 36 with
        /// quantity 3 gives 108, and no length with quantity 4 gives 4. Totals are summed per part
        /// number across all elevations. Part numbers not in the dictionary are skipped without
        /// error.
        /// </summary>
        private List<ExpandedMiscPartListItem> GetGeneratedMiscPartsFromElevations(JobDataCache job, Dictionary<string, Part> partsByPartNumber, IEnumerable<Finish> vendorFinishes)
        {
            // This will be the fina list of parts generated
            List<ExpandedMiscPartListItem> finalParts = new List<ExpandedMiscPartListItem>();

            /** Loop all parts in all elevations
             *  - Group All parts by the Part Number sum up the total quantity
             */
            var groupedParts = from elevation in job.Elevations.Values
                               from mp in elevation.GeneratedMiscPartListItems
                               select new ElevationMiscPartLineItem { ElevationId = elevation.ElevationId, PartNumber = mp.PartNumber, LineItemTotal = mp.Length.HasValue ? mp.Length.Value * Math.Max(1, mp.Quantity) : mp.Quantity };
            var fromElevationsParts = groupedParts.GroupBy(pt => pt.PartNumber).Select(g => new
            {
                PartNumber = g.Key,
                JobGeneratedQuantity = g.Sum(pt => pt.LineItemTotal)
            });

            // Create Final parts from the grouped parts and adjust the quantity for inventoried items
            foreach (var part in fromElevationsParts)
            {
                Part databasePart;
                if (partsByPartNumber.TryGetValue(part.PartNumber, out databasePart))
                {
                    // Get the Part's finish based on the job's finishId.
                    PartFinish partFinishPrice = PartSelectionHelpers.DetermineFinishToUse(databasePart, job.Model.FinishId);

                    var finish = vendorFinishes.FirstOrDefault(f => f.Id == partFinishPrice.FinishId) ?? FINISH_NONE_FOUND;

                    var fromElevationFinalPart = new ExpandedMiscPartListItem(databasePart, finish);
                    // The summed total is truncated, not rounded, so 107.9 becomes 107.
                    fromElevationFinalPart.Quantity = (int)part.JobGeneratedQuantity; // Forcing a whole number instead of decimals due to confusion below
                    fromElevationFinalPart.ElevationId = null; //Fake Elevation Id for scope
                    fromElevationFinalPart.PackagePrice = partFinishPrice.Price.Value;
                    fromElevationFinalPart.AlternatePartNumber = partFinishPrice.PartNumber;
                    fromElevationFinalPart.Source = MiscPartSource.Generated;
                    finalParts.Add(fromElevationFinalPart);
                }
            }

            //Return the List
            return finalParts;
        }
        /// <summary>
        /// Holds one elevation line's part number and computed total. ElevationId is carried along,
        /// but grouping uses only PartNumber.
        /// </summary>
        public class ElevationMiscPartLineItem
        {
            public string ElevationId { get; set; }
            public string PartNumber { get; set; }
            public double LineItemTotal { get; set; }
        }

        // Converts the job's manually added parts and adjustments into expanded list items.
        private List<ExpandedMiscPartListItem> GetManuallyAddedAdjustments(JobDataCache job, Dictionary<string, Part> partsByPartNumber, IEnumerable<Finish> vendorFinishes)
        {
            List<MiscPartListItem> miscParts = job.Model.FinalPartAdjustments;

            List<ExpandedMiscPartListItem> finalParts = new List<ExpandedMiscPartListItem>();
            foreach (var fpAdjustment in miscParts)
            {
                Part part = partsByPartNumber[fpAdjustment.PartNumber];

                PartFinish partFinishPrice = PartSelectionHelpers.DetermineFinishToUse(part, job.Model.FinishId);

                var finish = vendorFinishes.FirstOrDefault(f => f.Id == partFinishPrice.FinishId) ?? FINISH_NONE_FOUND;

                var exFinalPart = new ExpandedMiscPartListItem(part, finish);
                exFinalPart.Id = fpAdjustment.Id;
                exFinalPart.Quantity = fpAdjustment.Quantity;
                exFinalPart.Length = fpAdjustment.Length;
                exFinalPart.Reason = fpAdjustment.Reason;
                exFinalPart.ElevationId = null; //Fake Elevation Id for scope
                exFinalPart.PackagePrice = partFinishPrice.Price.Value;
                exFinalPart.Source = MiscPartSource.AddedByUser;
                finalParts.Add(exFinalPart);
            }

            return finalParts;
        }
        /// <summary>
        /// A single fallback finish shared by every item built by this service when no vendor
        /// finish matches, so all such items reference the same object.
        /// </summary>
        private readonly Finish FINISH_NONE_FOUND = new Finish(null, null, "None");
        #endregion
    }
}
