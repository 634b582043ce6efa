/*
 * Assembles a job report from a job and its data cache, and does nothing when the save gate
 * reports saving as off. Build copies job details, builds a parts and glass export from the cache
 * and reads alerts from the shared error list. It adds totals and markup rates only when the job
 * has both a markup summary and a labor configuration. Those totals come from the markup
 * calculator, fed with inputs built from the job, the cache and the summary. Parts, glass and
 * alerts are sorted on fixed keys, so identical data always produces the same report order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommonModels = FendeVio.CommonModels;
using ModelsCore = FendeVio.Models;
using ModelsJob = FendeVio.Models.Job;
using FendeVio.Core;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;

using Markup = FendeVio.Reports.Data.Markup;
using MarkupUI = FendeVio.Modules.Main.UI.Markup;
using FinalPartsPkg = FendeVio.Reports.Data.FinalParts;
using FinalGlassPkg = FendeVio.Modules.Reports.Data.FinalGlass;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Holds only readonly references set in the constructor, so each Build call creates a new
    /// report and carries nothing over from earlier calls.
    /// </summary>
    public sealed class JobReportBuilder : IJobReportBuilder
    {
        /// <summary>
        /// Used only in Build's last step, after the markup and labor configuration checks have
        /// both passed.
        /// </summary>
        private readonly Markup.IMarkupCalculator _markupCalculator;
        /// <summary>
        /// Turns the job, cache and markup summary into calculator inputs. It is called only when
        /// Totals will be filled.
        /// </summary>
        private readonly MarkupUI.IMarkupInputBuilder _markupInputBuilder;
        /// <summary>
        /// Read by MapAlerts during Build, so the report shows whatever errors the list holds at
        /// that moment.
        /// </summary>
        private readonly IErrorListService _errorList;
        /// <summary>
        /// Consulted before any mapping. A false result makes Build return null.
        /// </summary>
        private readonly IJobReportSaveGate _saveGate;
        private readonly JobExportBuilder _exportBuilder;

        public JobReportBuilder(
            Markup.IMarkupCalculator markupCalculator,
            MarkupUI.IMarkupInputBuilder markupInputBuilder,
            IErrorListService errorList,
            FinalPartsPkg.IFinalPartsService finalPartsService,
            FinalGlassPkg.IFinalGlassService finalGlassService,
            IJobReportSaveGate saveGate)
        {
            _markupCalculator = markupCalculator;
            _markupInputBuilder = markupInputBuilder;
            _errorList = errorList;
            _saveGate = saveGate;
            // Created here rather than injected. The final parts and final glass services reach
            // the report only through this builder.
            _exportBuilder = new JobExportBuilder(finalPartsService, finalGlassService);
        }

        /// <summary>
        /// Returns null when the server says saving is off, before any mapping work is done. A
        /// missing markup summary or labor configuration still yields a report, with only a
        /// ReasonCode and no Totals or Markup.
        /// </summary>
        public ModelsCore.JobReport Build(ModelsJob job, JobDataCache cache)
        {
            // Both arguments are validated before the save gate is asked, so a null argument
            // throws even when saving is off.
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (cache == null) throw new ArgumentNullException(nameof(cache));
            // Checked first so a disabled or unreachable flag service costs no export or markup
            // work.
            if (!_saveGate.IsSavingEnabled()) return null;

            var markup = job.MarkupSummary;
            // BuildExport and MapAlerts run on every non-null return, including the two early
            // reason-code returns below.
            var report = new ModelsCore.JobReport
            {
                Details = MapDetails(job, markup),
                Export = BuildExport(cache),
                Alerts = MapAlerts()
            };

            // Details, Export and Alerts are filled even on this path, so callers can show partial
            // data alongside the reason code.
            if (markup == null)
            {
                // Totals and Markup are not assigned on this path, so callers tell incomplete
                // reports apart by ReasonCode.
                report.ReasonCode = "NoMarkupSummary";
                return report;
            }
            // Checked only after markup is known to be present, so a job missing both reports
            // NoMarkupSummary.
            if (job.LaborConfiguration == null)
            {
                report.ReasonCode = "NoLaborConfiguration";
                return report;
            }

            // Runs only once both markup and labor configuration are known to be present.
            var inputs = _markupInputBuilder.BuildInputs(job, cache, markup);
            // Receives the same summary that MapMarkup copies below, so the rates in the report
            // match the ones behind the totals.
            var calc = _markupCalculator.Calculate(markup, inputs);

            // Totals are assigned only after the calculator returns, so an exception from it
            // propagates and no report is returned.
            report.Totals = MapTotals(calc);
            report.Markup = MapMarkup(markup);
            return report;
        }

        /// <summary>
        /// Builds the export without images and puts parts and glass in a fixed order, so the same
        /// job data gives the same report regardless of source ordering.
        /// </summary>
        private ModelsCore.JobExport BuildExport(JobDataCache cache)
        {
            // Contours are turned off here. The glass ordering below uses only product, rounded
            // size and the rectangular flag.
            var export = _exportBuilder.Build(cache, includeGlassContours: false);

            // Ordinal comparison keeps the order independent of the current culture. Later keys
            // only break ties left by earlier ones.
            export.Parts =
                export.Parts
                    .OrderBy(part => part.FullPartNumber, System.StringComparer.Ordinal)
                    .ThenBy(part => part.PartNumber, System.StringComparer.Ordinal)
                    .ThenBy(part => part.FinishName, System.StringComparer.Ordinal)
                    .ThenBy(part => part.HowCreated, System.StringComparer.Ordinal)
                    .ToList();

            // Read once, so every glass comparison rounds in the same unit system. For example,
            // inch widths of 36.0 and 36.0001 round to the same 64th, and height decides their
            // order. On IsRectangular, false sorts before true.
            var isMetric = export.IsMetric;
            // Sizes are compared after rounding to a 64th in the job's unit system, so tiny
            // floating differences don't reorder otherwise equal pieces.
            export.Glass =
                export.Glass
                    .OrderBy(glass => glass.ProductId, System.StringComparer.Ordinal)
                    .ThenBy(glass => MathEx.RoundTo64th(glass.Width, isMetric))
                    .ThenBy(glass => MathEx.RoundTo64th(glass.Height, isMetric))
                    .ThenBy(glass => glass.IsRectangular)
                    .ToList();
            // Returns the same object the export builder produced, with its Parts and Glass
            // replaced by the new sorted lists.
            return export;
        }

        /// <summary>
        /// Alerts are sorted by elevation, then code, then message, giving a stable order for
        /// identical error lists.
        /// </summary>
        private List<ModelsCore.JobReportAlert> MapAlerts()
        {
            // Severity is stored as its ToString text. The ordinal comparer puts a null
            // ElevationId before any string. LINQ ordering is stable, so alerts equal on all three
            // keys keep the error list's order.
            return _errorList.JobErrors
                .Select(error => new ModelsCore.JobReportAlert
                {
                    Code = error.Code,
                    Severity = error.Severity.ToString(),
                    ElevationId = error.ElevationId,
                    Message = error.Error,
                    Resolution = error.Resolution
                })
                .OrderBy(alert => alert.ElevationId, System.StringComparer.Ordinal)
                .ThenBy(alert => alert.Code, System.StringComparer.Ordinal)
                .ThenBy(alert => alert.Message, System.StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Job-level fields are always copied. Markup fields are null when there is no markup
        /// summary, which is why this runs before the markup null check.
        /// </summary>
        private static ModelsCore.JobDetails MapDetails(ModelsJob job, CommonModels.MarkupSummary markup)
        {
            // Estimator and Email fill the estimator fields, while estimator address and phone
            // come from the markup summary. Contractor fields become the Customer fields. The
            // job's Notes and the summary's Notes go to separate properties, Notes and QuoteNotes.
            return new ModelsCore.JobDetails
            {
                Name = job.Name,
                Status = job.Status,
                FinishName = job.FinishName,
                VendorName = job.VendorName,
                Notes = job.Notes,
                CompanyName = job.CompanyName,
                EstimatorName = job.Estimator,
                EstimatorEmail = job.Email,
                EstimatorAddress = markup?.Address,
                EstimatorPhone = markup?.Phone,
                CustomerCompanyName = markup?.ContractorCompanyName,
                CustomerName = markup?.ContractorName,
                CustomerAddress = markup?.ContractorAddress,
                CustomerEmail = markup?.ContractorEmail,
                CustomerPhone = markup?.ContractorPhone,
                QuoteString = markup?.QuoteString,
                BidDate = markup?.BidDate,
                WorkStartDate = markup?.StartDate,
                WorkEndDate = markup?.EndDate,
                ValidUntil = markup?.ValidUntil,
                PaymentDueBy = markup?.PaymentDueBy,
                SectionsBid = markup?.SectionsBid,
                Exclusions = markup?.Exclusions,
                QuoteNotes = markup?.Notes
            };
        }

        /// <summary>
        /// Copies every calculator field one for one, with no rounding or summing, so the report
        /// totals equal the calculation exactly. A new calculator field reaches the report only if
        /// it is added here.
        /// </summary>
        private static ModelsCore.JobReportTotals MapTotals(Markup.MarkupCalculationResult calc)
        {
            // Needs a non-null calc. Build guarantees this by calling it only with the
            // calculator's result.
            return new ModelsCore.JobReportTotals
            {
                StockMaterial = calc.StockMaterial,
                EntrancesMaterial = calc.EntrancesMaterial,
                MiscMaterial = calc.MiscMaterial,
                GlassMaterial = calc.GlassMaterial,
                TotalMetal = calc.TotalMetal,
                MetalAdjustments = calc.MetalAdjustments,
                MetalSurcharge = calc.MetalSurcharge,
                StockSurcharge = calc.StockSurcharge,
                EntrancesSurcharge = calc.EntrancesSurcharge,
                MiscSurcharge = calc.MiscSurcharge,
                StockMarkup = calc.StockMarkup,
                EntrancesMarkup = calc.EntrancesMarkup,
                MiscMarkup = calc.MiscMarkup,
                MetalAndMiscMarkup = calc.MetalAndMiscMarkup,
                MetalMiscMarkupTaxTotal = calc.MetalMiscMarkupTaxTotal,
                GlassAdjustments = calc.GlassAdjustments,
                GlassSurcharge = calc.GlassSurcharge,
                GlassMarkup = calc.GlassMarkup,
                GlassMarkupTaxTotal = calc.GlassMarkupTaxTotal,
                MaterialTax = calc.MaterialTax,
                MaterialSubtotal = calc.MaterialSubtotal,
                TotalMaterial = calc.TotalMaterial,
                Fabrication = calc.Fabrication,
                Installation = calc.Installation,
                Glazing = calc.Glazing,
                MiscLabor = calc.MiscLabor,
                LaborAdjustments = calc.LaborAdjustments,
                JobLabor = calc.JobLabor,
                LaborSubtotal = calc.LaborSubtotal,
                FabricationMarkup = calc.FabricationMarkup,
                InstallationMarkup = calc.InstallationMarkup,
                GlazingMarkup = calc.GlazingMarkup,
                MiscLaborMarkup = calc.MiscLaborMarkup,
                LaborMarkup = calc.LaborMarkup,
                LaborTax = calc.LaborTax,
                TotalLabor = calc.TotalLabor,
                OutsideCosts = calc.OutsideCosts,
                OutsideMarkup = calc.OutsideMarkup,
                OutsideTax = calc.OutsideTax,
                TotalOutsideCosts = calc.TotalOutsideCosts,
                MarkupSubtotal = calc.MarkupSubtotal,
                JobGrandTotal = calc.JobGrandTotal
            };
        }

        /// <summary>
        /// Called only after markup was checked for null in Build.
        /// </summary>
        private static ModelsCore.JobReportMarkup MapMarkup(CommonModels.MarkupSummary markup)
        {
            // MarkupIsTaxed and SurchargesAreMarkedUp default to true when the summary leaves them
            // unset; for example, a null MarkupIsTaxed is reported as true. Every other rate,
            // override flag and area metric is copied as is. A null markup would throw on the
            // first property read.
            return new ModelsCore.JobReportMarkup
            {
                MetalSurchargeRate = markup.MetalSurchargeRate,
                GlassSurchargeRate = markup.GlassSurchargeRate,
                MetalAndMiscMarkupRate = markup.MetalAndMiscMarkupRate,
                GlassMarkupRate = markup.GlassMarkupRate,
                LaborMarkupRate = markup.LaborMarkupRate,
                OutsideCostsMarkupRate = markup.OutsideCostsMarkupRate,
                MaterialTaxRate = markup.MaterialTaxRate,
                LaborTaxRate = markup.LaborTaxRate,
                OutsideCostsTaxRate = markup.OutsideCostsTaxRate,
                SurchargeTaxRate = markup.SurchargeTaxRate,
                StockMarkupRate = markup.StockMarkupRate,
                IsStockMarkupRateOverridden = markup.IsStockMarkupRateOverridden,
                EntrancesMarkupRate = markup.EntrancesMarkupRate,
                IsEntrancesMarkupRateOverridden = markup.IsEntrancesMarkupRateOverridden,
                MiscMarkupRate = markup.MiscMarkupRate,
                IsMiscMarkupRateOverridden = markup.IsMiscMarkupRateOverridden,
                FabricationMarkupRate = markup.FabricationMarkupRate,
                IsFabricationMarkupRateOverridden = markup.IsFabricationMarkupRateOverridden,
                InstallationMarkupRate = markup.InstallationMarkupRate,
                IsInstallationMarkupRateOverridden = markup.IsInstallationMarkupRateOverridden,
                GlazingMarkupRate = markup.GlazingMarkupRate,
                IsGlazingMarkupRateOverridden = markup.IsGlazingMarkupRateOverridden,
                MiscLaborMarkupRate = markup.MiscLaborMarkupRate,
                IsMiscLaborMarkupRateOverridden = markup.IsMiscLaborMarkupRateOverridden,
                MarkupIsTaxed = markup.MarkupIsTaxed ?? true,
                SurchargesAreMarkedUp = markup.SurchargesAreMarkedUp ?? true,
                IncludeAreaMetrics = markup.IncludeAreaMetrics,
                IncludeMarkupAndSurchargeTotals = markup.IncludeMarkupAndSurchargeTotals,
                Area = markup.Area,
                Perimeter = markup.Perimeter,
                CostPerSquareFoot = markup.CostPerSquareFoot,
                PricePerSquareFoot = markup.PricePerSquareFoot
            };
        }
    }
}
