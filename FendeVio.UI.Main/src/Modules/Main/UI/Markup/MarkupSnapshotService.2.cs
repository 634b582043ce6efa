/*
 * Rebuilds a job's markup summary in place. Material totals come from the final-parts service and
 * glass cost from the final-glass service. Labor comes from per-elevation summaries, or from raw
 * minutes times configured rates, and misc charge prices are summed as outside costs.
 * ApplySnapshot writes those bases, refreshes perimeter and area from elevation geometry, passes
 * the summary and inputs to the calculator, writes its results, then derives per-square-foot
 * figures. Every write goes through Assign, which rounds first and sets a field only when its
 * rounded value differs, so the returned flag says whether any figure actually moved.
 */
using System;
using System.Globalization;
using FendeVio.CommonModels;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.Reports.Data.Markup;
using FendeVio.Modules.Reports.Data.FinalGlass;

namespace FendeVio.Modules.Main.UI.Markup
{
    /// <summary>
    /// Rebuilds the pricing snapshot held in a job's <c>MarkupSummary</c>.
    ///
    /// <para>
    /// Pricing inputs (final-parts materials, final-glass cost, elevation
    /// labor sums, misc charges) are gathered here, and the math runs through
    /// the shared <see cref="IMarkupCalculator"/>. Perimeter and area are
    /// measured separately from the elevation geometry.
    /// </para>
    /// </summary>
    public sealed class MarkupSnapshotService : IMarkupSnapshotService, IMarkupInputBuilder
    {
        private readonly IFinalPartsService _finalPartsService;
        private readonly FendeVio.Modules.Reports.Data.FinalGlass.IFinalGlassService _finalGlassService;
        private readonly IMarkupCalculator _markupCalculator;

        public MarkupSnapshotService(
            IFinalPartsService finalPartsService,
            FendeVio.Modules.Reports.Data.FinalGlass.IFinalGlassService finalGlassService,
            IMarkupCalculator markupCalculator)
        {
            _finalPartsService = finalPartsService;
            _finalGlassService = finalGlassService;
            _markupCalculator = markupCalculator;
        }

        // ------------------------------------------------------------------
        // IMarkupSnapshotService
        // ------------------------------------------------------------------

        /// <summary>
        /// Recomputes every derived figure on the job's
        /// <c>MarkupSummary</c> in place. Returns true when anything changed.
        /// </summary>
        public bool ApplySnapshot(Job job, JobDataCache cache)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (cache == null) throw new ArgumentNullException(nameof(cache));
            // A job without a summary is left alone and reported unchanged, and nothing is built
            // or computed.
            if (job.MarkupSummary == null) return false;

            var S = job.MarkupSummary;
            // Inputs are built before any write, so when the job has no labor configuration, labor
            // falls back on the figures the summary already holds.
            var inputs = BuildInputs(job, cache, S);

            // The non-short-circuit |= makes every later step run even after an earlier one has
            // already reported a change.
            bool changed = WriteBaseCosts(S, inputs);
            changed |= RefreshMeasurements(S, cache);

            // The calculator gets the summary after this run's bases and measurements are written,
            // so it sees current values rather than the previous snapshot's.
            var calc = _markupCalculator.Calculate(S, inputs);
            changed |= WriteCalculated(S, calc);

            // Misc charges are only read (into inputs.OutsideCostsBase above),
            // so the snapshot does not rewrite S.MiscellaneousCharges.

            // Price per square foot (needs Area + JobGrandTotal, so it runs
            // after all the calculators above). Cost per square foot divides
            // total metal + glass material by area.
            if (S.Area > 0m)
            {
                // Example: a grand total of 27600 over an area of 138 gives 200.0000, kept to four
                // places. When Area is 0, both per-square-foot fields keep their old values.
                changed |= Assign(S.PricePerSquareFoot, S.JobGrandTotal / S.Area, 4, v => S.PricePerSquareFoot = v);
                changed |= Assign(S.CostPerSquareFoot, (S.TotalMetal + S.GlassMaterial) / S.Area, 4, v => S.CostPerSquareFoot = v);
            }

            return changed;
        }

        // ------------------------------------------------------------------
        // IMarkupInputBuilder
        // BuildInputs only reads; it writes nothing.
        // ------------------------------------------------------------------

        public MarkupInputs BuildInputs(Job job, JobDataCache cache, MarkupSummary summary)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (cache == null) throw new ArgumentNullException(nameof(cache));
            if (summary == null) throw new ArgumentNullException(nameof(summary));

            // Pricing mode: unit pricing or not, as set on the job.
            bool unit = job.Settings.UseUnitPricing;

            // Takeoff materials, totalled as stock, door and misc.
            var finalParts = _finalPartsService.CreateFinalPartsList(cache);
            // The unit-pricing flag is passed straight through, so the same parts list can total
            // differently depending on the job's pricing mode.
            var (stock, door, misc) = _finalPartsService.GetMaterialTotals(finalParts, unit);

            // Labor defaults to the figures already stored on the summary; with no labor
            // configuration, WriteBaseCosts writes these back only rounded to two places, so
            // entered labor is kept.
            var f = summary.Fabrication;
            var i = summary.Installation;
            var g = summary.Glazing;
            var m = summary.MiscLabor;
            if (job.LaborConfiguration != null)
            {
                // Labor sums from the elevations; see SumLabor for the
                // resolved-vs-raw-rate fork.
                (f, i, g, m) = SumLabor(cache, job.LaborConfiguration);
            }

            decimal outside = 0m;
            // Null entries are skipped, and a null or empty list gives 0 outside costs.
            if (summary.MiscellaneousCharges != null)
                foreach (var c in summary.MiscellaneousCharges) if (c != null) outside += c.Price;

            // Glass cost is read from the cache through its own service, not from the final parts
            // list used for the other materials.
            return new MarkupInputs
            {
                StockMaterialBase = stock,
                DoorMaterialBase = door,
                MiscMaterialBase = misc,
                GlassMaterialBase = _finalGlassService.GetGlassCost(cache),
                FabricationBase = f,
                InstallationBase = i,
                GlazingBase = g,
                MiscLaborBase = m,
                OutsideCostsBase = outside,
            };
        }

        /// <summary>Writes only the pricing-bases fields (all 8); measurements
        /// and derived figures are untouched.</summary>
        public bool WriteBaseCosts(MarkupSummary summary, MarkupInputs inputs)
        {
            // Each field is rounded to two places by Assign, and false means all eight already
            // matched.
            bool changed = false;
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

        // ------------------------------------------------------------------
        // Measurements — Perimeter and Area.
        // ------------------------------------------------------------------

        public bool RefreshMeasurements(MarkupSummary summary, JobDataCache cache)
        {
            bool changed = false;

            // Perimeter — elevation region perimeter (inches) × quantity, in feet.
            decimal perimeter = 0m;
            foreach (var elev in cache.Elevations.Values)
            {
                // Perimeter counts only elevations whose metadata has both lites and panels, and a
                // missing region adds 0.
                if (elev.Metadata == null) continue;
                if (elev.Metadata.Lites != null && elev.Metadata.Panels != null)
                {
                    double perim = elev.Metadata.ElevationRegion?.GetPerimeter() ?? 0d;
                    perimeter += (decimal)perim * elev.Model.Quantity;
                }
            }
            // Example: a 480-inch perimeter at quantity 2 gives 960 inches, stored as 80.00 feet.
            changed |= Assign(summary.Perimeter, perimeter / 12m, 2, v => summary.Perimeter = v);

            // Area — sum of elevation region areas (inch²) × quantity,
            // Math.Round (banker's rounding), integer-divided by 144 → whole
            // square feet, then as decimal.
            double area = 0d;
            foreach (var elev in cache.Elevations.Values)
            {
                // Area, unlike perimeter, counts every elevation that has metadata, whatever its
                // lites or panels.
                if (elev.Metadata != null)
                    area += elev.Metadata.ElevationRegionArea * elev.Model.Quantity;
            }
            // Integer division drops the remainder: 20000 in² gives 20000 / 144 = 138, stored as
            // 138.00 rather than 138.89.
            changed |= Assign(summary.Area, (decimal)((int)Math.Round(area) / 144), 2, v => summary.Area = v);

            return changed;
        }

        // ------------------------------------------------------------------
        // Calculated figures (the MarkupCalculator's output set).
        // ------------------------------------------------------------------

        private static bool WriteCalculated(MarkupSummary summary, MarkupCalculationResult result)
        {
            // Copies all 21 calculator outputs onto the same-named summary fields, each rounded to
            // two places; the result is true if any of them changed.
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

        // ------------------------------------------------------------------
        // Helpers.
        // ------------------------------------------------------------------

        /// <summary>Assigns only when the rounded value actually differs, so
        /// <see cref="ApplySnapshot"/> returns changed=false on a no-op open.</summary>
        private static bool Assign(decimal current, decimal next, int decimals,
            Action<decimal> set)
        {
            // Rounds by formatting to a fixed number of places and parsing back under the
            // invariant culture, so the decimal separator never depends on the user's locale.
            // Example: next = 12.3449 with 2 places becomes 12.34. If current is already 12.34,
            // nothing is set, and since decimal equality ignores trailing zeros, 12.340 also
            // counts as equal.
            decimal rounded = decimal.Parse(next.ToString("F" + decimals, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
            if (current == rounded) return false;
            set(rounded);
            return true;
        }

        /// <summary>
        /// Totals fabrication, installation, glazing and misc labor cost over all elevations, each
        /// scaled by the elevation's quantity. Elevations lacking a labor summary or a model are
        /// skipped.
        /// </summary>
        private static (decimal fab, decimal install, decimal glaze, decimal misc) SumLabor(
            JobDataCache cache, LaborSettings laborConfig)
        {
            decimal f = 0m, i = 0m, g = 0m, m = 0m;
            foreach (var elev in cache.Elevations.Values)
            {
                if (elev.LaborSummary == null || elev.Model == null) continue;
                int q = elev.Model.Quantity;
                var labor = elev.LaborSummary;

                // With resolved rates, the summary's own cost methods supply the figures and the
                // configured rates are not used.
                if (labor.HourlyRatesResolved)
                {
                    // Rates already resolved: the summary supplies the costs
                    // directly.
                    f += labor.FabricationCost(q);
                    i += labor.InstallationCost(q);
                    g += labor.GlazingCost(q);
                    m += labor.MiscCost(q);
                }
                else
                {
                    // Minutes times quantity become hours, then are multiplied by the configured
                    // rate; fabrication and installation include their entrance minutes. Example:
                    // 90 + 30 fab minutes at quantity 2 is 4 hours, and at a rate of 50 this gives
                    // 200.
                    f += ((decimal)(labor.FabMinutes + labor.EntranceFabMinutes) * q / 60m) * laborConfig.FabLaborRate;
                    i += ((decimal)(labor.InstallMinutes + labor.EntranceInstallMinutes) * q / 60m) * laborConfig.InstallLaborRate;
                    // Glazing and misc labor have no entrance component, so only their own minutes
                    // count.
                    g += ((decimal)labor.GlazingMinutes * q / 60m) * laborConfig.GlazingLaborRate;
                    m += ((decimal)labor.MiscMinutes * q / 60m) * laborConfig.MiscLaborRate;
                }
            }
            return (f, i, g, m);
        }
    }
}
