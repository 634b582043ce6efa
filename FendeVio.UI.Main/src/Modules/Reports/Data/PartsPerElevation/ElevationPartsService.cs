/*
 * Prices the parts of one elevation in two halves: misc parts generated for it, priced per item,
 * and cut stock, priced by total cut length against the stock length of the part. Both halves look
 * up parts in the job's part list by part number, and they use the finish chosen by
 * PartSelectionHelpers for the job's finish. GetGeneratedMiscPartsFromAElevation also returns the
 * priced misc items themselves, and the parts-per-elevation report builds its rows from them. Only
 * the combined total is rounded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Reports.Data.FinalParts;

namespace FendeVio.Modules.Reports.Data.PartsPerElevation;
public class ElevationPartsService : IElevationPartsService
{

    /// <summary>
    /// Rounds only the sum, to 2 decimals with Math.Round's default midpoint-to-even rule. For
    /// example, 10.125 becomes 10.12.
    /// </summary>
    public decimal GetTotalPartsCostForAElevation(ElevationDataCache elevation, JobDataCache job, List<Finish> vendorFinishes)
    {
        var totalGeneratedMiscPartsCost = GetTotalCostOfGeneratedMiscPartsForElevation(elevation, job, vendorFinishes);
        var totalCutsCost = GetTotalCostOfCutsForElevation(elevation, job);
        return Math.Round(totalGeneratedMiscPartsCost + totalCutsCost, 2);
    }

    public decimal GetTotalCostOfGeneratedMiscPartsForElevation(
    ElevationDataCache elevation, 
    JobDataCache job,
    List<Finish> vendorFinishes)
    {
        // ToDictionary throws if two job parts share a part number. The lookup is rebuilt on every
        // call.
        var partLookup = job.Model.Parts.ToDictionary(p => p.PartNumber);

        var items = GetGeneratedMiscPartsFromAElevation(elevation, job, partLookup, vendorFinishes);

        decimal total = 0m;

        foreach (var item in items)
        {
            // A multiplier of zero or less counts as 1. For example, a unit price of 5, a
            // multiplier of 0 and a quantity of 3 give 15.
            decimal multiplier = (decimal)item.Part.Multiplier;
            if (multiplier <= 0) multiplier = 1m;

            total += item.UnitPrice * multiplier * (decimal)item.Quantity;
        }

        return total;

    }
    public decimal GetTotalCostOfCutsForElevation(ElevationDataCache elevation, JobDataCache job)
    {
        var partLookup = job.Model.Parts.ToDictionary(p => p.PartNumber);
        decimal total = 0;

        // The anonymous key has only PartNumber, so this is the same as grouping by part number.
        var grouped = elevation.CutList
            .GroupBy(c => new { c.PartNumber });

        foreach (var group in grouped)
        {
            // Cuts whose part number is not in the job's parts add no cost.
            if (!partLookup.TryGetValue(group.Key.PartNumber, out var part))
                continue;

            // Total cut length across the group. For example, cuts of 48 × 2 and 24 × 1 give 120.
            var rawLength = group.Sum(c => c.Length * c.Quantity);
            var finish = PartSelectionHelpers.DetermineFinishToUse(part, job.Model.FinishId);
            // The finish price spreads over the stock length times the units per package. For
            // example, a price of 240, a length of 240 and 2 per package give 0.5, so 120 of cuts
            // costs 60. A zero product makes the decimal division throw.
            decimal pricePerInch = (decimal)finish.Price! / (decimal)(part.Length * part.UnitsPerPackage);

            var multiplier = part.Multiplier > 0 ? part.Multiplier : 1f;

            total += (decimal)rawLength * pricePerInch * (decimal)multiplier;

        }

        return total;

    }

    public List<ExpandedMiscPartListItem> GetGeneratedMiscPartsFromAElevation(
    ElevationDataCache elevation,
    JobDataCache job,
    Dictionary<string, Part> partsByPartNumber,
    List<Finish> vendorFinishes)
    {
        var result = new List<ExpandedMiscPartListItem>();

        // ---- STEP 1: Your inline Select + GroupBy runs HERE ----
        var groupedPartItems =
            elevation.GeneratedMiscPartListItems
                .Select(mp =>
                {
                    if (!mp.Length.HasValue)     //part BY THE KIT is one quantity at a time
                    {

                        // The finish id is carried into the line item, but grouping uses only the
                        // part number, so entries for one part with different finishes merge.
                        return new FinalPartsService.ElevationMiscPartLineItem(elevation.ElevationId, mp.PartNumber, mp.FinishId)
                        {
                            LineItemTotal = mp.Quantity
                        };
                    }
                    else
                    {
                        // The quantity is floored at 1, so a length of 36 with a quantity of 0
                        // counts as 36, and with a quantity of 3 counts as 108.
                        return new FinalPartsService.ElevationMiscPartLineItem(elevation.ElevationId, mp.PartNumber, mp.FinishId)
                        {
                            LineItemTotal = mp.Length.Value * Math.Max(1, mp.Quantity)
                        };
                    }
                })
                .GroupBy(pt => pt.PartNumber)
                .Select(g => new
                {
                    PartNumber = g.Key,
                    JobGeneratedQuantity = g.Sum(pt => pt.LineItemTotal)
                });

        // ---- STEP 2: foreach AFTER query execution ----
        foreach (var g in groupedPartItems)
        {
            // Generated entries with no matching job part are dropped.
            if (!partsByPartNumber.TryGetValue(g.PartNumber, out var part))
                continue;

            // The price comes from the chosen finish. The vendor list is only searched for the
            // Finish object with that id, and a placeholder named "None" is used when none
            // matches.
            var partFinishPrice =
                PartSelectionHelpers.DetermineFinishToUse(part, job.Model.FinishId);

            var finish =
                vendorFinishes.FirstOrDefault(f =>
                    f.Id == partFinishPrice.FinishId) ??
                new Finish(null, null, "None");

            var item = new ExpandedMiscPartListItem(part, finish);

            item.ElevationId = null;
            item.PackagePrice = partFinishPrice.Price!.Value;
            item.Source = MiscPartSource.Generated;
       
            // For Measure parts, the summed length becomes whole stock pieces, rounded up. For
            // example, 300 over a part length of 144 gives 3 pieces, with Length 300. Other parts
            // take the total as a count, truncated by the int cast.
            if(part.Handling == PartHandling.Measure)
            {
                item.Quantity = Math.Ceiling(g.JobGeneratedQuantity / part.Length);
                item.Length = (int)g.JobGeneratedQuantity;
            }
            else
            {
                item.Quantity = (int)g.JobGeneratedQuantity;
            }

            result.Add(item);
        }

        return result;
    }



}
