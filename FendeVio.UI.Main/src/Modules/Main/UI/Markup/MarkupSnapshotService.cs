/*
 * Recalculates a job's markup summary in a fixed order. ApplySnapshot builds inputs from the
 * cache, writes the base costs and fresh area and perimeter onto the summary, and passes that same
 * summary with the inputs to the calculator. It then copies the results back and derives the
 * per-square-foot figures. The summary is the only shared state and is changed in place. Every
 * write goes through Assign, which rounds first and sets the field only when the rounded value
 * differs. The combined flag therefore tells the caller whether anything on the summary actually
 * moved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FendeVio.Core.Processing;
using FendeVio.CommonModels;
using FendeVio.Models;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.Reports.Data.Markup;

namespace FendeVio.Modules.Main.UI.Markup
{
    /// <summary>
    /// Builds the <see cref="MarkupInputs"/> for a job from its data cache, writes the base costs and
    /// fresh measurements onto the job's <see cref="MarkupSummary"/>, recalculates it through the
    /// <see cref="IMarkupCalculator"/>, and writes the rounded results back. Each write reports
    /// whether any value changed.
    /// </summary>
    public sealed class MarkupSnapshotService : IMarkupSnapshotService, IMarkupInputBuilder
    {
        /// <summary>
        /// Provides the final parts list and splits it into stock, door and misc material totals.
        /// </summary>
        private readonly IFinalPartsService _finalPartsService;
        private readonly IFinalGlassService _finalGlassService;
        /// <summary>
        /// Receives the summary after the bases are written, so it sees the refreshed values rather
        /// than the previous snapshot.
        /// </summary>
        private readonly IMarkupCalculator _markupCalculator;

        public MarkupSnapshotService(
            IFinalPartsService finalPartsService,
            IFinalGlassService finalGlassService,
            IMarkupCalculator markupCalculator)
        {
            _finalPartsService = finalPartsService;
            _finalGlassService = finalGlassService;
            _markupCalculator = markupCalculator;
        }

        /// <inheritdoc />
        public bool ApplySnapshot(Job job, JobDataCache cache)
        {
            if (job is null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            if (cache is null)
            {
                throw new ArgumentNullException(nameof(cache));
            }

            // A job without a summary has nothing to recalculate — not an error.
            if (job.MarkupSummary is not MarkupSummary summary)
            {
                return false;
            }

            // Rebuild the Markup inputs from the cache and recompute the base costs,
            // fresh measurements, and derived fields.
            MarkupInputs inputs = BuildInputs(job, cache, summary);
            // The bases and measurements are written before Calculate runs, so the summary handed
            // to the calculator already carries them.
            bool changed = WriteBaseCosts(summary, inputs);
            // Using |= rather than || keeps every write running even after an earlier step has
            // reported a change.
            changed |= RefreshMeasurements(summary, cache);

            MarkupCalculationResult calculated = _markupCalculator.Calculate(summary, inputs);
            changed |= WriteCalculated(summary, calculated);

            // A zero area skips both ratios, which avoids division by zero; the two fields then
            // keep their previous values.
            if (summary.Area > 0)
            {
                // For example, a JobGrandTotal of 12500.00 over an Area of 250 gives 50.0000.
                changed |= Assign(
                    summary.PricePerSquareFoot,
                    summary.JobGrandTotal / summary.Area,
                    4,
                    v => summary.PricePerSquareFoot = v);
                // Only metal and glass material count here, using the TotalMetal just written by
                // WriteCalculated; for example, (4000 + 1000) / 250 gives 20.0000.
                changed |= Assign(
                    summary.CostPerSquareFoot,
                    (summary.TotalMetal + summary.GlassMaterial) / summary.Area,
                    4,
                    v => summary.CostPerSquareFoot = v);
            }

            return changed;
        }

        /// <inheritdoc />
        public MarkupInputs BuildInputs(Job job, JobDataCache cache, MarkupSummary summary)
        {
            if (job is null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            if (cache is null)
            {
                throw new ArgumentNullException(nameof(cache));
            }

            if (summary is null)
            {
                throw new ArgumentNullException(nameof(summary));
            }

            // Material bases
            IEnumerable<ExpandedMiscPartListItem> finalParts = _finalPartsService.CreateFinalPartsList(cache);
            (decimal stockMaterial, decimal doorMaterial, decimal miscMaterial) = _finalPartsService.GetMaterialTotals(
                finalParts,
                job.Settings.UseUnitPricing);

            // Labor bases: recomputed from the elevations only when the job has a labor
            // configuration; otherwise the summary's own values are kept.
            decimal fabBase = summary.Fabrication;
            // Seeding the labor bases from the summary means that, without a labor configuration,
            // WriteBaseCosts writes them back unchanged, apart from rounding to 2 places.
            decimal installBase = summary.Installation;
            decimal glazingBase = summary.Glazing;
            decimal miscLaborBase = summary.MiscLabor;
            if (job.LaborConfiguration is LaborSettings laborConfig)
            {
                (fabBase, installBase, glazingBase, miscLaborBase) = SumLabor(cache, laborConfig);
            }

            // Outside costs base: the sum of the summary's own MiscellaneousCharges.
            decimal outsideBase = 0;
            // A null list or null entries add nothing, so an empty or missing list gives an
            // outside base of 0.
            if (summary.MiscellaneousCharges is not null)
            {
                foreach (MiscellaneousCharge charge in summary.MiscellaneousCharges)
                {
                    if (charge is not null)
                    {
                        outsideBase += charge.Price;
                    }
                }
            }

            // The glass base comes straight from the glass service, not from the parts totals.
            return new MarkupInputs
            {
                StockMaterialBase = stockMaterial,
                DoorMaterialBase = doorMaterial,
                MiscMaterialBase = miscMaterial,
                GlassMaterialBase = _finalGlassService.GetGlassCost(cache),
                FabricationBase = fabBase,
                InstallationBase = installBase,
                GlazingBase = glazingBase,
                MiscLaborBase = miscLaborBase,
                OutsideCostsBase = outsideBase
            };
        }

        /// <inheritdoc />
        public bool WriteBaseCosts(MarkupSummary summary, MarkupInputs inputs)
        {
            // MaterialTax is a calculation output, not a base cost — left untouched here.
            bool changed = false;
            // Each base is rounded to 2 places before it is compared, so repeated snapshots with
            // the same inputs report no change.
            changed |= Assign(summary.StockMaterialTotal, inputs.StockMaterialBase, 2, v => summary.StockMaterialTotal = v);
            changed |= Assign(summary.DoorMaterialTotal, inputs.DoorMaterialBase, 2, v => summary.DoorMaterialTotal = v);
            changed |= Assign(summary.MiscMaterialTotal, inputs.MiscMaterialBase, 2, v => summary.MiscMaterialTotal = v);
            changed |= Assign(summary.GlassMaterial, inputs.GlassMaterialBase, 2, v => summary.GlassMaterial = v);
            changed |= Assign(summary.Fabrication, inputs.FabricationBase, 2, v => summary.Fabrication = v);
            changed |= Assign(summary.Installation, inputs.InstallationBase, 2, v => summary.Installation = v);
            changed |= Assign(summary.Glazing, inputs.GlazingBase, 2, v => summary.Glazing = v);
            changed |= Assign(summary.MiscLabor, inputs.MiscLaborBase, 2, v => summary.MiscLabor = v);
            return changed;
        }

        /// <inheritdoc />
        public bool RefreshMeasurements(MarkupSummary summary, JobDataCache cache)
        {
            // Fresh area and perimeter from the elevation metadata, scaled by quantity.
            bool changed = false;

            // Both totals restart at zero on every call, so the values are rebuilt from the cache
            // and never added to the old summary values.
            decimal perimeter = 0;
            double area = 0;

            // Elevations without metadata add neither area nor perimeter.
            foreach (ElevationDataCache elevation in cache.Elevations.Values)
            {
                if (elevation.Metadata is not null)
                {
                    area += elevation.Metadata.ElevationRegionArea * elevation.Model.Quantity;

                    // Perimeter counts only when both Lites and Panels are present; a missing
                    // region adds 0.
                    if (elevation.Metadata.Lites is not null &&
                        elevation.Metadata.Panels is not null)
                    {
                        perimeter += (decimal)(elevation.Metadata.ElevationRegion?.GetPerimeter() ?? 0) *
                                     elevation.Model.Quantity;
                    }
                }
            }

            // The summed perimeter is divided by 12; for example, 480 gives 40.00.
            changed |= Assign(summary.Perimeter, perimeter / 12, 2, v => summary.Perimeter = v);

            // The area is rounded to an integer and then integer-divided by 144 before it becomes
            // decimal, so the fraction is dropped. For example, 36,000 and 36,100 both give 250,
            // and any total under 144 gives 0, which skips the per-square-foot figures.
            decimal calculatedArea = (int)Math.Round(area) / 144;
            changed |= Assign(summary.Area, calculatedArea, 2, v => summary.Area = v);

            return changed;
        }

        /// <summary>
        /// Copies every calculator output onto its matching summary field at 2 places. This
        /// includes MaterialTax, which WriteBaseCosts deliberately skips.
        /// </summary>
        private static bool WriteCalculated(MarkupSummary summary, MarkupCalculationResult result)
        {
            bool changed = false;
            changed |= Assign(summary.TotalMetal, result.TotalMetal, 2, v => summary.TotalMetal = v);
            changed |= Assign(summary.MetalSurcharge, result.MetalSurcharge, 2, v => summary.MetalSurcharge = v);
            changed |= Assign(summary.MetalAndMiscMarkup, result.MetalAndMiscMarkup, 2, v => summary.MetalAndMiscMarkup = v);
            changed |= Assign(summary.MetalMiscMarkupTaxTotal, result.MetalMiscMarkupTaxTotal, 2, v => summary.MetalMiscMarkupTaxTotal = v);
            changed |= Assign(summary.GlassSurcharge, result.GlassSurcharge, 2, v => summary.GlassSurcharge = v);
            changed |= Assign(summary.GlassMarkup, result.GlassMarkup, 2, v => summary.GlassMarkup = v);
            changed |= Assign(summary.GlassMarkupTaxTotal, result.GlassMarkupTaxTotal, 2, v => summary.GlassMarkupTaxTotal = v);
            changed |= Assign(summary.MaterialTax, result.MaterialTax, 2, v => summary.MaterialTax = v);
            changed |= Assign(summary.MaterialSubtotal, result.MaterialSubtotal, 2, v => summary.MaterialSubtotal = v);
            changed |= Assign(summary.TotalMaterial, result.TotalMaterial, 2, v => summary.TotalMaterial = v);
            changed |= Assign(summary.JobLabor, result.JobLabor, 2, v => summary.JobLabor = v);
            changed |= Assign(summary.LaborSubtotal, result.LaborSubtotal, 2, v => summary.LaborSubtotal = v);
            changed |= Assign(summary.LaborMarkup, result.LaborMarkup, 2, v => summary.LaborMarkup = v);
            changed |= Assign(summary.LaborTax, result.LaborTax, 2, v => summary.LaborTax = v);
            changed |= Assign(summary.TotalLabor, result.TotalLabor, 2, v => summary.TotalLabor = v);
            changed |= Assign(summary.OutsideCosts, result.OutsideCosts, 2, v => summary.OutsideCosts = v);
            changed |= Assign(summary.OutsideMarkup, result.OutsideMarkup, 2, v => summary.OutsideMarkup = v);
            changed |= Assign(summary.OutsideTax, result.OutsideTax, 2, v => summary.OutsideTax = v);
            changed |= Assign(summary.TotalOutsideCosts, result.TotalOutsideCosts, 2, v => summary.TotalOutsideCosts = v);
            changed |= Assign(summary.MarkupSubtotal, result.MarkupSubtotal, 2, v => summary.MarkupSubtotal = v);
            changed |= Assign(summary.JobGrandTotal, result.JobGrandTotal, 2, v => summary.JobGrandTotal = v);
            return changed;
        }

        /// <summary>
        /// Rounds by formatting with "F" plus the place count in the invariant culture and parsing
        /// the text back. For example, 12.3467 at 2 places becomes "12.35", which parses to 12.35.
        /// </summary>
        private static bool Assign(decimal current, decimal next, int decimals, Action<decimal> set)
        {
            decimal rounded = decimal.Parse(next.ToString("F" + decimals, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            // The comparison uses the rounded value, so a change beyond the kept places reports
            // false and skips the setter.
            if (current == rounded)
            {
                return false;
            }

            set(rounded);
            return true;
        }

        /// <summary>
        /// Sums the four labor costs over every elevation that has both a labor summary and a
        /// model; the others are skipped.
        /// </summary>
        private static (decimal Fab, decimal Install, decimal Glazing, decimal Misc) SumLabor(
            JobDataCache cache,
            LaborSettings laborConfig)
        {
            decimal fab = 0, install = 0, glazing = 0, misc = 0;

            foreach (ElevationDataCache elevation in cache.Elevations.Values)
            {
                if (elevation.LaborSummary is not { } labor || elevation.Model is null)
                {
                    continue;
                }

                int qty = elevation.Model.Quantity;
                // With resolved hourly rates, the elevation's own cost methods price the quantity.
                // Otherwise, minutes are priced at the job-wide rates from the labor
                // configuration.
                if (labor.HourlyRatesResolved)
                {
                    fab += labor.FabricationCost(qty);
                    install += labor.InstallationCost(qty);
                    glazing += labor.GlazingCost(qty);
                    misc += labor.MiscCost(qty);
                }
                else
                {
                    // Minutes × qty ÷ 60 × job rate, standard and entrance minutes combined.
                    fab += (decimal)(labor.FabMinutes + labor.EntranceFabMinutes) * qty / 60M * laborConfig.FabLaborRate;
                    // For example, 90 install minutes plus 30 entrance minutes at a quantity of 3
                    // gives 360 minutes, which is 6 hours; at a rate of 40 that adds 240.
                    install += (decimal)(labor.InstallMinutes + labor.EntranceInstallMinutes) * qty / 60M * laborConfig.InstallLaborRate;
                    // Glazing and misc have no entrance minutes to combine.
                    glazing += (decimal)labor.GlazingMinutes * qty / 60M * laborConfig.GlazingLaborRate;
                    misc += (decimal)labor.MiscMinutes * qty / 60M * laborConfig.MiscLaborRate;
                }
            }

            return (fab, install, glazing, misc);
        }
    }
}
