/*
 * Turns the open job into row lists for reports. Each public Get method reads the job model
 * (_appService.Job) and its computed cache (_appService.JobDataCache) and builds rows for the
 * header, glass, elevations, parts, entrances, stock, optimized cuts, labor, final parts, markup
 * sheets, the job summary and labels. GetElevationSet supplies the elevation list that most
 * reports walk: it gives each elevation its 1-based position in the job and then applies
 * ElevationFilter. CutOrder is loaded from team settings when the object is built and reloaded on
 * a settings event; IterateStockCuts reads it. Several methods call each other: for example,
 * GetElevations pulls labor, glass data, elevation parts and the two dropped-material
 * calculations, and the misc-part one calls GetFinalParts. Most methods throw
 * InvalidOperationException when no job or cache is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using CsvHelper;
using CsvHelper.Configuration;
using MeasurementFormatters = ValvoTec.Controls.Input.MeasurementUtils;
using FendeVio.CommonModels;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Markup;
using FendeVio.Modules.Main.UI.Settings;
using FendeVio.Modules.Main.Reports;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Reports.Data;
using Prism.Events;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.Reports.Data.Markup;
using FendeVio.UI.Main.Services;
namespace FendeVioReportingDemo
{
    /// <summary>
    /// This class attempts to support all data retrieval needs of the application's reports.
    /// </summary>
    public class FendeVioRuntimeDataSource : IFendeVioReportDataSource
    {
        /// <summary>
        /// Imperial weight scales this value by the ratio of the total material thickness to 1/8
        /// inch and by the area in square feet. For example, 0.25 in of material over 10 sq ft
        /// gives 0.25 / 0.125 = 2, then 2 × 1.635 × 10 = 32.7 lb.
        /// </summary>
        const double LB_PER_SQFT_OF_1_8TH_INCH_GLASS = 1.635; // Source: PPG; lb/sq ft of 1/8" glass
        /// <summary>
        /// Metric weight is the thickness in mm divided by 1000 (giving metres), times this
        /// density, times the area in square metres. For example, 6 mm over 2 m² gives 0.006 × 2500
        /// × 2 = 30 kg.
        /// </summary>
        const double KG_PER_CUBIC_METER_OF_GLASS = 2500; // Source: https://www.ppgideascapes.com/glass-facts/ppg-industries-inc

        /// <summary>
        /// The services below are injected once and kept for the object's lifetime. Every report
        /// method reads the current job through _appService at call time, so results follow
        /// whichever job is open when the report asks for data.
        /// </summary>
        private readonly FendeVio.Modules.Main.Services.IAppService _appService;
        private readonly FendeVio.Modules.Main.Services.IUserSettingsService _userSettingsService;
        private readonly IFinalPartsService _finalPartsService;
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// The constructor checks this for null before subscribing, so it may be absent. In that
        /// case cut order is loaded once and is not reloaded when settings change.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly IGlassProductImageService _glassProductImageService;
        private readonly IElevationImageService _elevationImageService;
        /// <summary>
        /// The markup calculator and input builder are used only by the markup sheet path and the
        /// job summary. Those two paths feed the calculator with inputs built from the same summary
        /// they pass it.
        /// </summary>
        private readonly FendeVio.Reports.Data.Markup.IMarkupCalculator _markupCalculator;
        private readonly FendeVio.Modules.Main.UI.Markup.IMarkupInputBuilder _markupInputBuilder;

        /// <summary>
        /// Stores the services, then starts loading the cut order. It also subscribes to
        /// TeamSettingsUpdatedEvent so that a change to the team settings reloads CutOrder while
        /// the data source lives.
        /// </summary>
        public FendeVioRuntimeDataSource(FendeVio.Modules.Main.Services.IAppService appService, FendeVio.Modules.Main.Services.IUserSettingsService userSettingsService, IFinalPartsService finalPartsService, IErrorLogger errorLogger, IEventAggregator eventAggregator, IGlassProductImageService glassProductImageService, IElevationImageService elevationImageService, FendeVio.Reports.Data.Markup.IMarkupCalculator markupCalculator, FendeVio.Modules.Main.UI.Markup.IMarkupInputBuilder markupInputBuilder)
        {
            _appService = appService;
            _userSettingsService = userSettingsService;
            _finalPartsService = finalPartsService;
            _errorLogger = errorLogger;
            _eventAggregator = eventAggregator;
            _glassProductImageService = glassProductImageService;
            _elevationImageService = elevationImageService;
            _markupCalculator = markupCalculator;
            _markupInputBuilder = markupInputBuilder;

            // GetCutOrder is async void, so the constructor returns before the settings call
            // finishes. Until it completes, CutOrder keeps its default value, and any failure in
            // that call is not seen here.
            GetCutOrder();

            // With a null aggregator the null-conditional skips the whole chain, so no
            // subscription is made.
            _eventAggregator?
                .GetEvent<TeamSettingsUpdatedEvent>()
                .Subscribe(() => GetCutOrder());
        }

        /// <summary>
        /// Reports on the computed cache rather than the job model, so a job whose cache has not
        /// been built counts as not open.
        /// </summary>
        public bool IsJobOpen => _appService.JobDataCache != null;

        /// <summary>
        /// Read by IterateStockCuts on every pass. Only the LongestToShortest value changes the
        /// order of pieces; any other value keeps each stock row's stored order.
        /// </summary>
        public CutsInOrder CutOrder { get; set; }

        /// <summary>
        /// Fire-and-forget loader shared by the constructor and the settings event. Each completion
        /// overwrites CutOrder with the latest team setting, and nothing awaits it.
        /// </summary>
        private async void GetCutOrder()
        {
            CutOrder = (await _userSettingsService.GetTeamWbpSettingsAsync()).CutOrder;
        }

        /// <summary>
        /// Ids of the elevations the reports are limited to; null or empty means all elevations.
        /// </summary>
        public HashSet<string> ElevationFilter { get; set; }

        /// <summary>
        /// When true, GetHeaderData blanks any slot mapped to vendor name or finish, and leaves the
        /// VendorName and Finish properties null.
        /// </summary>
        public bool IsAGlassReportContext { get; set; }

        /// <summary>
        /// When true, GetGlassData() will include the makeup image for each glass row,
        /// generating the glass product images first.
        /// </summary>
        public bool GenerateGlassMakeupImages { get; set; }

        /// <summary>
        /// When true, GetElevations() will include the proposal image of each elevation row.
        /// </summary>
        public bool GenerateElevationImages { get; set; }

        /// <summary>
        /// Part thumbnail key -> image bytes.
        /// </summary>
        public Dictionary<string, byte[]> PartThumbnailImagesByKey { get; set; }

        /// <summary>
        /// Full override applied to the final list from GetFinalParts().
        /// </summary>
        public Func<IEnumerable<FinalPartsReportDataItem>, IEnumerable<FinalPartsReportDataItem>> FinalPartsSortAndFilterOverride { get; set; }

        /// <summary>
        /// Full override applied to the final list from GetOptimizedCuts().
        /// </summary>
        public Func<IEnumerable<OptimizedCutReportListItem>, IEnumerable<OptimizedCutReportListItem>> OptimizedCutSortAndFilterOverride { get; set; }

        /// <summary>
        /// Full override applied to the final list from GetLabelData().
        /// </summary>
        public Func<IEnumerable<LabelReportDataItem>, IEnumerable<LabelReportDataItem>> LabelSortAndFilterOverride { get; set; }

        /// <summary>
        /// Builds a single-row list holding the header for any report. It resolves eight
        /// label/value slots from the job's header mapping, plus the PO numbers, the logo and the
        /// vendor, finish and estimator values.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<ReportHeaderData> GetHeaderData()
        {
            // The header needs the job model only; the computed cache is not required here.
            var job = _appService.Job ?? throw new InvalidOperationException("Job must be set to get header data");

            // Built once and shared by every slot that shows the finish and by the Finish
            // property, so they all read the same text.
            string finishesText = BuildFinishesText(job);

            // A job without its own mapping falls back to the default layout, so the header is
            // never built from a null mapping.
            var mapping = job.ReportHeaderMapping ?? ReportHeaderMapping.CreateDefault();
            var myCompany = _userSettingsService.MyCompanyContact;
            // May be null; the personal fields then fall back to null unless report settings
            // supply them.
            var currentUser = TryGetCurrentUser();
            // Values from report settings win over the signed-in user's profile. If the name
            // setting is blank and the user has first name "A" and an empty last name, the joined
            // "A " is trimmed to "A".
            var reportSettings = _userSettingsService.RoamingUserSettings?.ReportSettings;
            string? personalName = FirstNonBlank(reportSettings?.PersonalHeaderName, currentUser is null ? null : $"{currentUser.FirstName} {currentUser.LastName}".Trim());
            string? personalPhone = FirstNonBlank(reportSettings?.PersonalHeaderPhone, currentUser?.PhoneNumber);
            string? personalEmail = FirstNonBlank(reportSettings?.PersonalHeaderEmail, currentUser?.Email);

            // Computed once so that the slot resolution and the property scan below agree on
            // whether vendor and finish are hidden.
            bool blankVendorAndFinish = IsAGlassReportContext;

            (string label, string value) s1 = ResolveSlotAt(mapping, 0, job, finishesText, myCompany, personalName, personalPhone, personalEmail, blankVendorAndFinish);
            (string label, string value) s2 = ResolveSlotAt(mapping, 1, job, finishesText, myCompany, personalName, personalPhone, personalEmail, blankVendorAndFinish);
            (string label, string value) s3 = ResolveSlotAt(mapping, 2, job, finishesText, myCompany, personalName, personalPhone, personalEmail, blankVendorAndFinish);
            (string label, string value) s4 = ResolveSlotAt(mapping, 3, job, finishesText, myCompany, personalName, personalPhone, personalEmail, blankVendorAndFinish);
            (string label, string value) s5 = ResolveSlotAt(mapping, 4, job, finishesText, myCompany, personalName, personalPhone, personalEmail, blankVendorAndFinish);
            (string label, string value) s6 = ResolveSlotAt(mapping, 5, job, finishesText, myCompany, personalName, personalPhone, personalEmail, blankVendorAndFinish);
            (string label, string value) s7 = ResolveSlotAt(mapping, 6, job, finishesText, myCompany, personalName, personalPhone, personalEmail, blankVendorAndFinish);
            (string label, string value) s8 = ResolveSlotAt(mapping, 7, job, finishesText, myCompany, personalName, personalPhone, personalEmail, blankVendorAndFinish);

            // Takes the first vendor, finish and estimator slot in mapping order; the "is null"
            // guards keep later duplicates from reassigning. A value stays null when the mapping
            // has no such slot. Vendor and finish also stay null in a glass report context, while
            // the estimator is never blanked.
            string? finish_value = null, vendor_value = null, estimator_value = null;
            foreach (var slot in mapping.Slots)
            {
                switch (slot.Field)
                {
                    case ReportHeaderField.JobVendorName when !blankVendorAndFinish && vendor_value is null:
                        vendor_value = job.VendorName;
                        break;
                    case ReportHeaderField.JobFinish when !blankVendorAndFinish && finish_value is null:
                        finish_value = finishesText;
                        break;
                    case ReportHeaderField.JobEstimator when estimator_value is null:
                        estimator_value = job.Estimator;
                        break;
                }
            }

            // A logo stored on the mapping takes priority. The company contact's logo is used only
            // when the mapping has none, and the result is null when neither has one.
            byte[]? resolvedLogo = mapping.LogoImageBytes ?? myCompany?.Logo;

            // Slot indexes past the mapping's count come back as empty pairs. So a mapping with
            // five slots leaves Slot6 to Slot8 blank, and any slots beyond eight are never shown.
            return new List<ReportHeaderData>
            {
                new ReportHeaderData(job.Name, job.GlassPONumber)
                {
                    FinalPartsPONumber = job.FinalPartsPONumber,
                    LogoImageBytes = resolvedLogo,
                    Slot1Label = s1.label, Slot1Value = s1.value,
                    Slot2Label = s2.label, Slot2Value = s2.value,
                    Slot3Label = s3.label, Slot3Value = s3.value,
                    Slot4Label = s4.label, Slot4Value = s4.value,
                    Slot5Label = s5.label, Slot5Value = s5.value,
                    Slot6Label = s6.label, Slot6Value = s6.value,
                    Slot7Label = s7.label, Slot7Value = s7.value,
                    Slot8Label = s8.label, Slot8Value = s8.value,
                    VendorName = vendor_value,
                    Finish = finish_value,
                    Estimator = estimator_value
                }
            };
        }

        /// <summary>
        /// Returns the label and value for one slot position. An index outside the mapping gives
        /// ("", ""), and so does a vendor or finish slot while blanking is on. Otherwise the label
        /// is the slot's custom label, or "" when it has none, and the value comes from
        /// ResolveSlot.
        /// </summary>
        private static (string label, string value) ResolveSlotAt(
            ReportHeaderMapping mapping,
            int index,
            Job job,
            string finishesText,
            Contact myCompany,
            string? personalName,
            string? personalPhone,
            string? personalEmail,
            bool blankVendorAndFinish)
        {
            // Bounds check so that fixed positions 0–7 can be asked for whatever the mapping's
            // length.
            if (index < 0 || index >= mapping.Slots.Count)
                return ("", "");

            var slot = mapping.Slots[index];

            // Blanks the label too, not just the value, so the hidden slot leaves no caption on
            // the page.
            if (blankVendorAndFinish &&
                (slot.Field == ReportHeaderField.JobVendorName || slot.Field == ReportHeaderField.JobFinish))
            {
                return ("", "");
            }

            return (
                slot.CustomLabel ?? "",
                ResolveSlot(slot, job, finishesText, myCompany, personalName, personalPhone, personalEmail));
        }

        /// <summary>
        /// Fills framingPartNumbers with every part number the framing system references. That
        /// covers the assembly, splice and end dam parts of its assemblies, the parts of all its
        /// accessory lists, and the bridge, plug and per-joint parts of its joint assemblies. A
        /// null collection at any level is walked as empty. GetElevationPartsExcludingEntrances
        /// uses the set to keep entrance parts that the frame also uses.
        /// </summary>
        private static void AddFramingSystemPartNumbers(
            FramingSystem framingSystem,
            Dictionary<string, Part> partsByPartNumber,
            HashSet<string> framingPartNumbers)
        {
            // Adds the raw part number and, when the part is known and has a non-blank display
            // number, that display number as well. Entrance rows carry display numbers (TryAdd),
            // so a match works against either form. Blank numbers are ignored.
            void AddSourcePart(string? partNumber)
            {
                if (string.IsNullOrWhiteSpace(partNumber)) return;

                framingPartNumbers.Add(partNumber);
                if (partsByPartNumber.TryGetValue(partNumber, out var part) && !string.IsNullOrWhiteSpace(part.DisplayPartNumber))
                {
                    framingPartNumbers.Add(part.DisplayPartNumber);
                }
            }

            foreach (var assembly in framingSystem.Assemblies ?? new List<FramingSystemAssembly>())
            {
                foreach (var asmPart in assembly.AssemblyParts ?? Array.Empty<AssemblyPart>())
                {
                    AddSourcePart(asmPart.PartNumber);
                }

                foreach (var asmPart in assembly.SpliceParts ?? Array.Empty<AssemblyPart>())
                {
                    AddSourcePart(asmPart.PartNumber);
                }

                foreach (var asmPart in assembly.EndDamParts ?? Array.Empty<AssemblyPart>())
                {
                    AddSourcePart(asmPart.PartNumber);
                }
            }

            foreach (var accessoryList in framingSystem.AccessoryLists ?? new List<AccessoryList>())
            {
                foreach (var accessoryPart in accessoryList.AccessoryParts ?? new List<AccessoryPart>())
                {
                    AddSourcePart(accessoryPart.PartNumber);
                }
            }

            foreach (var joint in framingSystem.JointAssemblies ?? new List<JointConfiguration>())
            {
                foreach (var asmPart in joint.BridgeParts ?? new List<AssemblyPart>())
                {
                    AddSourcePart(asmPart.PartNumber);
                }

                foreach (var asmPart in joint.PlugParts ?? new List<AssemblyPart>())
                {
                    AddSourcePart(asmPart.PartNumber);
                }

                foreach (var asmPart in joint.PerJointParts ?? new List<AssemblyPart>())
                {
                    AddSourcePart(asmPart.PartNumber);
                }
            }
        }

        /// <summary>
        /// Any exception while reading the thread principal's user is swallowed and gives null, so
        /// a header can still be built without an identifiable user.
        /// </summary>
        private static User? TryGetCurrentUser()
        {
            try
            {
                return System.Threading.Thread.CurrentPrincipal?.GetUserFromPrincipal();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A null, empty or whitespace-only primary yields the fallback, which may itself be null.
        /// For example, ("  ", "x") gives "x", and ("y", "x") gives "y".
        /// </summary>
        private static string? FirstNonBlank(string? primary, string? fallback) =>
            string.IsNullOrWhiteSpace(primary) ? fallback : primary;

        /// <summary>
        /// Lists the job's finish name first, then the name of each elevation finish that differs
        /// from the job finish, in elevation order, skipping names already listed and ids not found
        /// among the job's finishes. For example, a job finish "Clear" with elevations on Bronze,
        /// Bronze and the job's own finish gives "Clear, Bronze". No finishes at all give "".
        /// </summary>
        private static string BuildFinishesText(Job job)
        {
            var finishNames = new List<string>();

            if (!string.IsNullOrEmpty(job.FinishName))
                finishNames.Add(job.FinishName);

            foreach (var elevation in job.Elevations)
            {
                if (!string.IsNullOrEmpty(elevation.FinishId) && elevation.FinishId != job.FinishId)
                {
                    var finish = job.Finishes.FirstOrDefault(f => f.Id == elevation.FinishId);
                    if (finish != null && !string.IsNullOrEmpty(finish.Name) && !finishNames.Contains(finish.Name))
                        finishNames.Add(finish.Name);
                }
            }

            // Joined with comma and space, so a single finish shows without separators.
            return string.Join(", ", finishNames);
        }

        /// <summary>
        /// A StaticText slot shows its fixed text, or "" when none is set; every other field is
        /// looked up from the job and contacts by ResolveField.
        /// </summary>
        private static string ResolveSlot(
            ReportHeaderSlot slot,
            Job job,
            string finishesText,
            Contact myCompany,
            string? personalName,
            string? personalPhone,
            string? personalEmail)
        {
            if (slot.Field == ReportHeaderField.StaticText)
                return slot.StaticTextValue ?? "";

            return ResolveField(slot.Field, job, finishesText, myCompany, personalName, personalPhone, personalEmail);
        }

        /// <summary>
        /// Maps a header field to its text, and every missing source becomes "": a null contact,
        /// architect, developer or contractor, or a null property. Any field not listed also yields
        /// "". The bid date goes through ToShortDateString, so its format follows the current
        /// culture.
        /// </summary>
        private static string ResolveField(
            ReportHeaderField field,
            Job job,
            string finishesText,
            Contact myCompany,
            string? personalName,
            string? personalPhone,
            string? personalEmail) => field switch
            {
                ReportHeaderField.JobName             => job.Name ?? "",
                ReportHeaderField.JobEstimator           => job.Estimator ?? "",
                ReportHeaderField.JobBidDate             => job.BidDate?.ToShortDateString() ?? "",
                ReportHeaderField.JobStatus           => job.Status ?? "",
                ReportHeaderField.JobFinish        => finishesText,
                ReportHeaderField.JobVendorName          => job.VendorName ?? "",
                ReportHeaderField.JobCompany         => job.CompanyName ?? "",
                ReportHeaderField.JobPhone               => job.Phone ?? "",
                ReportHeaderField.JobEmail               => job.Email ?? "",
                ReportHeaderField.MyPersonalName        => personalName ?? "",
                ReportHeaderField.MyPersonalPhone       => personalPhone ?? "",
                ReportHeaderField.MyPersonalEmail       => personalEmail ?? "",
                ReportHeaderField.MyCompany       => myCompany?.CompanyName ?? "",
                ReportHeaderField.MyName       => myCompany?.Name ?? "",
                ReportHeaderField.MyPhone      => myCompany?.Phone ?? "",
                ReportHeaderField.MyEmail      => myCompany?.Email ?? "",
                ReportHeaderField.MyAddress    => myCompany?.Address ?? "",
                ReportHeaderField.ArchitectCompany => job.Architect?.CompanyName ?? "",
                ReportHeaderField.ArchitectName        => job.Architect?.Name ?? "",
                ReportHeaderField.ArchitectPhone       => job.Architect?.Phone ?? "",
                ReportHeaderField.ArchitectEmail       => job.Architect?.Email ?? "",
                ReportHeaderField.ArchitectAddress     => job.Architect?.Address ?? "",
                ReportHeaderField.DeveloperCompany => job.Developer?.CompanyName ?? "",
                ReportHeaderField.DeveloperName        => job.Developer?.Name ?? "",
                ReportHeaderField.DeveloperPhone       => job.Developer?.Phone ?? "",
                ReportHeaderField.DeveloperEmail       => job.Developer?.Email ?? "",
                ReportHeaderField.DeveloperAddress     => job.Developer?.Address ?? "",
                ReportHeaderField.ContractorCompany => job.Contractor?.CompanyName ?? "",
                ReportHeaderField.ContractorName        => job.Contractor?.Name ?? "",
                ReportHeaderField.ContractorPhone       => job.Contractor?.Phone ?? "",
                ReportHeaderField.ContractorEmail       => job.Contractor?.Email ?? "",
                ReportHeaderField.ContractorAddress     => job.Contractor?.Address ?? "",
                _                                     => ""
            };

        /// <summary>
        /// Glass rows for reports. Makeup images are generated and attached only when
        /// GenerateGlassMakeupImages is set.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<GlassReportDataItem> GetGlassData() =>
            BuildGlassLiteRows(GenerateGlassMakeupImages).Select(r => r.Item).ToList();

        /// <summary>
        /// Same rows as GetGlassData but keeps only the outlines, and never triggers image
        /// generation.
        /// </summary>
        public IReadOnlyList<GlassLiteOutline> GetGlassLiteOutlines() =>
            BuildGlassLiteRows(populateMakeupImages: false).Select(r => r.Outline).ToList();

        /// <summary>
        /// Pairs each report row with its outline so that one pass builds both; the two public
        /// methods each take one half.
        /// </summary>
        private sealed record GlassLiteRow(GlassReportDataItem Item, GlassLiteOutline Outline);

        /// <summary>
        /// Walks the filtered elevations in order, and each glass cut of each, building a report
        /// item and an outline per cut. It then appends one row per ad hoc glass modification that
        /// has no elevation. Area, weight, perimeter and an SVG drawing are computed per row. The
        /// shapeGroup counter numbers special shapes across both loops.
        /// </summary>
        private List<GlassLiteRow> BuildGlassLiteRows(bool populateMakeupImages)
        {
            // Rows come from the computed cache, so this throws when no cache exists.
            var job = _appService.JobDataCache ?? throw new InvalidOperationException("Job must be set to get header data");
            if (_appService.JobDataCache == null)
                throw new InvalidOperationException("JobCache is null");
            var jobCache = job.Model;
            // The vendor's unit system decides the area divisor for every row: mm² to m², or in²
            // to ft².
            bool isMetric = jobCache.Vendor.IsMetric;

            // Generate the makeup images when requested.
            var glassImages = JobRenderImageCache.For(job).GlassProductMakeupImages;
            // Images are regenerated only when requested and at least one product has layers. The
            // result is stored in the job's render cache so later calls reuse it. When generation
            // is skipped, the cached dictionary is used as it is.
            if (populateMakeupImages && jobCache.GlassProducts.Any(gp => gp.Layers != null && gp.Layers.Count > 0))
            {
                try
                {
                    // Result blocks until the image task finishes. A failure arrives as an
                    // exception caught below, and rows are then built with whatever images the
                    // cache already held.
                    glassImages = _glassProductImageService.GenerateGlassProductImages(
                        jobCache.GlassProducts, isMetric).Result;
                    JobRenderImageCache.For(job).GlassProductMakeupImages = glassImages;
                }
                catch (Exception ex)
                {
                    // The user sees a modal error box and the exception is logged; report building
                    // carries on rather than aborting.
                    MessageBox.Show(
                        "Error generating glass product images. If the issue persists, please contact technical support.",
                        "Image Generation Failed",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);

                    _errorLogger.Log(ex);
                }
            }

            var reportRows = new List<GlassLiteRow>();
            // ToDictionary throws on duplicate product ids, and the lookups below throw
            // KeyNotFoundException for a cut whose product id is not in the job.
            var glassProductsById = jobCache.GlassProducts.ToDictionary(gp => gp.Id);
            var elevations = _appService.JobDataCache.Elevations;
            // Used with TryGetValue, so an unknown glass type gives an empty name instead of an
            // exception.
            var glassTypeNamesById = jobCache.GetGlassTypes().ToDictionary(gt => gt.Id, gt => gt.GlassTypeName);
            // Starts at 1 and increases only for special shapes, across elevations and ad hoc rows
            // alike. So the third special shape in the report gets group 3, and rectangular lites
            // get 0.
            int shapeGroup = 1;

            // Report order follows the job's elevation order, narrowed by ElevationFilter.
            var orderedElevations = GetElevationSet();

            foreach (var elevationOrder in orderedElevations)
            {
                // The indexer throws if the cache has no entry for a filtered elevation.
                var elevationCache = elevations[elevationOrder.Elevation.Id];
                foreach (var glassCut in elevationCache.GlassCuts)
                {
                    var glassProduct = glassProductsById[glassCut.ProductId];
                    // TryGetValue leaves the name null when missing, which the next lines turn
                    // into an empty string.
                    glassTypeNamesById.TryGetValue(glassProduct.GlassTypeId, out var glassTypeName);
                    if (glassTypeName == null)
                    {
                        glassTypeName = string.Empty;
                    }
                    // Uses the shape's own area, so special shapes are not priced as their
                    // bounding box. For example, 1,440 in² / 144 gives 10 ft², and 1,500,000 mm² /
                    // 1,000,000 gives 1.5 m².
                    var area = glassCut.GlassShapeArea / (isMetric ? 1000d * 1000d : 12 * 12);
                    // Width and height are rounded to 4 decimals here. Perimeter, the outline and
                    // the drawing all use these rounded values, not the raw dimensions.
                    var reportDataItem = new GlassReportDataItem(elevationCache.Model.Code, elevationCache.Model.Name, glassCut.ProductId, glassProduct.Description, isMetric)
                    {
                        ElevationSortOrder = elevationOrder.SortOrder,
                        ProductColor = glassProduct.Color,
                        ProductGlassTypeName = glassTypeName,
                        ProductLabel = glassProduct.ShowLabel,
                        ProductPanes = glassProduct.Panes,
                        ProductThickness = glassProduct.Thickness,
                        ProductPricePerSquareUnit = glassProduct.PricePerSquareMeterOrFoot,

                        Area = area,
                        IsSpecialShape = glassCut.IsSpecialShape,
                        Quantity = glassCut.Quantity,
                        Width = MathEx.RoundToPrecision(glassCut.GlassCutDimension.Width, 4),
                        Height = MathEx.RoundToPrecision(glassCut.GlassCutDimension.Height, 4),

                        Weight = glassProduct.IsMetric
                            ? glassProduct.TotalMaterialThickness / 1000.0 * KG_PER_CUBIC_METER_OF_GLASS * area // mm to meters
                            : glassProduct.TotalMaterialThickness / 0.125 * LB_PER_SQFT_OF_1_8TH_INCH_GLASS * area, // pounds per square foot of 1/8" glass

                        LocationCode = glassCut.Location,

                        MinimumBlockArea = glassProduct.MinimumBlockArea,

                        ShapeGroup = glassCut.IsSpecialShape ? shapeGroup++ : 0,
                        IsDoorGlass = glassCut.IsDoorGlass,
                        Supplier = glassProduct.Supplier

                    };
                    // A special shape with a contour uses the contour length. Anything else uses
                    // 2W + 2H of the rounded sizes, so a 24 × 36 lite gives 120.
                    reportDataItem.Perimeter = glassCut.IsSpecialShape && glassCut.Contour != null
                        ? glassCut.Contour.Length()
                        : (reportDataItem.Width * 2) + (reportDataItem.Height * 2);
                    // Points are computed once and shared by the outline object and the SVG path,
                    // so both show the same geometry.
                    var computedOutlinePoints = GlassLiteOutlineMapper.GetPoints(glassCut, reportDataItem.Width, reportDataItem.Height);
                    var glassOutline = new GlassLiteOutline(
                        elevationCache.Model.Code, glassCut.Location, glassCut.ProductId, reportDataItem.ShapeGroup,
                        computedOutlinePoints);

                    // We need to translate the glass path so the left corner is x:4, y:4.
                    // There is a 4 pixel clip region, and we want to clip the edges.
                    var sb = new StringBuilder();
                    // The group below flips y with y' = Height − y. After the offset, a path y of
                    // −4 lands at Height + 4 and a y of Height − 4 lands at 4, so the shape sits
                    // inside the Width + 8 by Height + 8 canvas with a 4-unit margin.
                    GlassLiteOutlineMapper.AppendSvgPath(sb, computedOutlinePoints, 4, -4);

                    // XData gets rounded left and right lengths only for special shapes whose
                    // contour has a single curve that is a linear path with 4 or 5 vertices. Every
                    // other shape leaves XData as it is.
                    if (glassCut.IsSpecialShape)
                    {
                        // Gets the nesting data for single four sided outlines.
                        if (glassCut.Contour?.CurveList.Count == 1)
                        {
                            if (glassCut.Contour.CurveList[0] is devDept.Eyeshot.Entities.LinearPath linearPath)
                            {
                                if (linearPath.Vertices.Length == 5 || linearPath.Vertices.Length == 4)
                                {
                                    reportDataItem.XData ??= new Dictionary<string, double>();
                                    reportDataItem.XData.Add("Left", MathEx.RoundToPrecision(glassCut.LeftLength, 4));
                                    reportDataItem.XData.Add("Right", MathEx.RoundToPrecision(glassCut.RightLength, 4));
                                }
                            }
                        }
                    }

                    // Adds a 4 pixel visual clip to the edges; the path above had to be translated too.
                    reportDataItem.Drawing = FormattableString.Invariant($@"<svg height=""{reportDataItem.Height + 8}"" width=""{reportDataItem.Width + 8}"">
  <g transform=""matrix(1 0 0 -1 0 {reportDataItem.Height})"">
    <path d=""{sb}"" shape-rendering=""crispEdges"" vector-effect=""non-scaling-stroke"" stroke=""black"" stroke-width=""1"" fill=""transparent"" />
  </g>
</svg>");

                    // Attaches the image only when images were requested and one exists for the
                    // product; rows for products without layers stay without an image.
                    if (populateMakeupImages && glassImages.TryGetValue(glassCut.ProductId, out var productImage))
                        reportDataItem.MakeupImage = productImage;

                    // Item and outline go in together, keeping the two lists in the same order.
                    reportRows.Add(new GlassLiteRow(reportDataItem, glassOutline));
                }
            }

            // Ad hoc glass cuts with no elevation.
            foreach (var ad in jobCache.GlassListModifications.Where(gm => gm.ElevationId == null)
                         .Select(gm => new GlassCut(gm.Id, null, null, null, gm.ProductId,
                             new GlassCutDimension { Width = gm.Width, Height = gm.Height })
                         {
                             // Resolves the product once more while building the synthetic cut; an
                             // unknown product id throws here.
                             Product = glassProductsById[gm.ProductId],
                             Quantity = gm.Quantity
                         }))
            {
                // Ad hoc modifications carry only product, size and quantity. They have no
                // location, contour or special shape data, and no elevation sort order is set.
                var glassProduct = glassProductsById[ad.ProductId];
                glassTypeNamesById.TryGetValue(glassProduct.GlassTypeId, out var adGlassTypeName);
                if (adGlassTypeName == null)
                    adGlassTypeName = string.Empty;

                // Ad hoc area is plain width × height converted to square units. For example, a 30
                // × 40 in lite gives 1,200 / 144 ≈ 8.33 ft².
                var area = ad.GlassCutDimension.Width * ad.GlassCutDimension.Height / (isMetric ? 1000d * 1000d : 12 * 12);
                var reportDataItem = new GlassReportDataItem("Ad Hoc", "", ad.ProductId, glassProduct.Description, isMetric)
                {
                    ProductColor = glassProduct.Color,
                    ProductGlassTypeName = adGlassTypeName,
                    ProductLabel = glassProduct.ShowLabel,
                    ProductPanes = glassProduct.Panes,
                    ProductThickness = glassProduct.Thickness,
                    ProductPricePerSquareUnit = glassProduct.PricePerSquareMeterOrFoot,

                    Area = area,
                    IsSpecialShape = ad.IsSpecialShape,
                    Quantity = ad.Quantity,
                    Width = MathEx.RoundToPrecision(ad.GlassCutDimension.Width, 4),
                    Height = MathEx.RoundToPrecision(ad.GlassCutDimension.Height, 4),

                    Weight = glassProduct.IsMetric
                        ? glassProduct.TotalMaterialThickness / 1000.0 * KG_PER_CUBIC_METER_OF_GLASS * area // mm to meters
                        : glassProduct.TotalMaterialThickness / 0.125 * LB_PER_SQFT_OF_1_8TH_INCH_GLASS * area, // pounds per square foot of 1/8" glass

                    LocationCode = ad.Location,

                    MinimumBlockArea = glassProduct.MinimumBlockArea,

                    ShapeGroup = ad.IsSpecialShape ? shapeGroup++ : 0,
                    IsDoorGlass = ad.IsDoorGlass,
                    Supplier = glassProduct.Supplier

                };
                // With no contour on the synthetic cut, this falls to 2W + 2H.
                reportDataItem.Perimeter = ad.IsSpecialShape && ad.Contour != null
                    ? ad.Contour.Length()
                    : (reportDataItem.Width * 2) + (reportDataItem.Height * 2);
                // Outline built by the mapper's Create overload from the cut itself. No SVG
                // drawing is set for ad hoc rows.
                var adGlassOutline = GlassLiteOutlineMapper.Create(
                    "Ad Hoc", ad.Location, ad.ProductId, reportDataItem.ShapeGroup,
                    ad, reportDataItem.Width, reportDataItem.Height);

                // Same image rule as for elevation glass.
                if (populateMakeupImages && glassImages.TryGetValue(ad.ProductId, out var adProductImage))
                    reportDataItem.MakeupImage = adProductImage;

                // Ad hoc rows always follow all elevation rows.
                reportRows.Add(new GlassLiteRow(reportDataItem, adGlassOutline));
            }

            // Rows follow filtered elevation order, then ad hoc modifications in the job's order.
            return reportRows;
        }

        /// <summary>
        /// An elevation paired with its 1-based position in the job's full list; the position is
        /// kept after filtering, so reports number elevations the same way whatever the filter.
        /// </summary>
        private record ElevationOrder
        {
            internal required Elevation Elevation { get; init; }
            internal required int SortOrder { get; init; }
        }

        /// <summary>
        /// Per-elevation running total of dropped-material cost that the two drop calculations add
        /// into.
        /// </summary>
        private class ElevationDroppedMaterial
        {
            public ElevationDroppedMaterial(Elevation elevation)
            {
                Elevation = elevation;
            }

            internal Elevation Elevation { get; }

            internal decimal DroppedMaterialCost { get; set; }
        }

        /// <summary>
        /// Spreads the cost of each part/finish's waste and drop, taken from the stock list, over
        /// elevations by their share of that part/finish's cut quantity. For example, price 60 per
        /// package of one 240-inch length gives 0.25 per inch; 48 dropped inches cost 12; an
        /// elevation with 3 of the 12 cuts gets 3. Throws NullReferenceException when there is no
        /// stock list.
        /// </summary>
        private static IReadOnlyDictionary<string, ElevationDroppedMaterial> CalculateDroppedExtrusionsPerElevation(JobDataCache job)
        {
            if (job.StockList == null)
            {
                throw new NullReferenceException("job.StockList is null");
            }

            // Every job elevation starts at zero, so elevations without cuts still have an entry;
            // duplicate elevation ids would throw here.
            var elevationsById = job.Model.Elevations.Select(e => new ElevationDroppedMaterial(e)).ToDictionary(e => e.Elevation.Id);

            // Approach: Calculate all drop cuts on an elevation basis.
            // The drop cost of a part and finish is split between the elevations by their share of its cuts.
            var dropCutCountPerElevation = job.Elevations.Values
                .SelectMany(e => e.CutList)
                .GroupBy(c => new { c.PartNumber, FinishId = c.Finish?.Id })
                .ToDictionary(g => new { g.Key.PartNumber, g.Key.FinishId }, g => g.Sum(c => c.Quantity));

            // Grouping adds the elevation to the key, giving the per-elevation numerator for the
            // share computed below.
            var cutsByElevation = job.Elevations.Values
                .SelectMany(e => e.CutList)
                .GroupBy(c => new { c.PartNumber, c.ElevationId, FinishId = c.Finish?.Id });

            // Unknown part numbers throw at the indexer below rather than being skipped.
            var partsByPartNumber = job.Model.Parts.ToDictionary(p => p.PartNumber);
            foreach (var partGroup in cutsByElevation)
            {
                // The group's part must exist in the job model.
                var part = partsByPartNumber[partGroup.Key.PartNumber];
                // A group without a finish prices at the job's default finish.
                var finishToUse =
                    PartSelectionHelpers.DetermineFinishToUse(
                        part,
                        job.Model.Finishes.ToDictionary(f => f.Id), partGroup.Key.FinishId ?? job.Model.FinishId);
                // Its price is read with .Value below, which throws when the part finish has no
                // price.
                var partFinishToUse = finishToUse.PartFinish;

                // Stock rows are matched on the group's own finish id, so cuts without a finish
                // only collect stock rows that also have no finish id.
                var normalizedDroppedInches = job.StockList
                    .Where(js => js.PartNumber == partGroup.Key.PartNumber && js.FinishId == partGroup.Key.FinishId)
                    .Sum(s => s.Waste + s.Drop);

                // Price per inch: package price over length × units per package. A zero length or
                // unit count makes the decimal division throw.
                var totalMaterialCost = partFinishToUse.Price.Value / (decimal)(part.Length * part.UnitsPerPackage);
                // A multiplier of zero or less counts as 1, so the drop cost is never zeroed or
                // negated by it.
                var multiplier = part.Multiplier > 0 ? part.Multiplier : 1;
                var materialCost = ((decimal)normalizedDroppedInches * totalMaterialCost) * (decimal)multiplier;

                // This group's share of all cuts of the same part and finish across elevations;
                // for example, 3 of 12 gives 0.25.
                var dropPercent = (decimal)partGroup.Sum(c => c.Quantity) /
                    dropCutCountPerElevation[new {
                        partGroup.Key.PartNumber,
                        partGroup.Key.FinishId
                    }];

                var materialCostPerElevation = materialCost * dropPercent;

                // The indexer throws if a cut names an elevation missing from the job model.
                var elevationDrop = elevationsById[partGroup.Key.ElevationId];
                elevationDrop.DroppedMaterialCost += materialCostPerElevation;
            }
            return elevationsById;
        }

        /// <summary>
        /// For misc (generated) parts, works out the surplus the order leaves over what the job
        /// needs, prices it, and spreads it over elevations by their share of the needed amount.
        /// Parts absent from the final parts list are skipped. Throws NullReferenceException when
        /// there is no stock list.
        /// </summary>
        private IReadOnlyDictionary<string, ElevationDroppedMaterial> CalculateDroppedMiscPartPerElevation(JobDataCache job)
        {
            if (job.StockList == null)
            {
                throw new NullReferenceException("job.StockList is null");
            }

            var elevationsById = job.Model.Elevations.Select(e => new ElevationDroppedMaterial(e)).ToDictionary(e => e.Elevation.Id);

            // Approach: Calculate all MISC Part drop cuts on an elevation basis.
            // If an elevation has N cut instances then we'll split a master drop quanity between
            // that many elevations.

            // the Finished parts will contain the dropped amount
            var finalParts = this.GetFinalParts();

            // Keyed by part number and finish id; when two rows share a key, the later one wins.
            // GetFinalParts applies FinalPartsSortAndFilterOverride, so rows an override drops are
            // missing here.
            Dictionary<(string, string), FinalPartsReportDataItem> finalPartsReportDataItems = new Dictionary<(string, string), FinalPartsReportDataItem>();

            foreach(var fp in finalParts)
            {
                finalPartsReportDataItems[(fp.PartNumber, fp.FinishId)] = fp;
            }

            // Populate the elevation ID for each misc part according to the parent ID
            var elevations = job.Elevations.Values;
            // Writes each elevation's id onto its generated misc items in the shared cache, which
            // the grouping below needs; the change stays on the cached objects after this method
            // returns.
            foreach (var elevation in elevations)
            {
                foreach(var mp in elevation.GeneratedMiscPartListItems)
                {
                    mp.ElevationId = elevation.Model.Id;
                }
            }

            // List of parts by elevation and finish
            var miscPartsPerElevationFinish = job.Elevations.Values
                .SelectMany(e => e.GeneratedMiscPartListItems)
                .GroupBy(mp => new { mp.PartNumber, mp.ElevationId, mp.FinishId});

            
            // As in the extrusion calculation, unknown part numbers throw at the indexer.
            var partsByPartNumber = job.Model.Parts.ToDictionary(p => p.PartNumber);

            // process misc parts for each elevation
            foreach(var miscPartModel in miscPartsPerElevationFinish)
            {
                // elevation supporting this drop part
                var elevationId = miscPartModel.Key.ElevationId;
                // Items are grouped by part, elevation and finish, so one part can be handled once
                // per elevation and finish.
                var part = partsByPartNumber[miscPartModel.Key.PartNumber];
                var partHandling = part.Handling;

                // part & finish to use
                var finishToUse =
                PartSelectionHelpers.DetermineFinishToUse(
                    part,
                    job.Model.Finishes.ToDictionary(f => f.Id), miscPartModel.Key.FinishId ?? elevationsById[elevationId].Elevation.FinishId ?? job.Model.FinishId);
                // The finish falls back from the item to the elevation and then to the job, and
                // its price is read with .Value.
                var partFinishToUse = finishToUse.PartFinish;

                // find the service to determine the amoutn the user needs to order
                FinalPartsReportDataItem finalPartsReportItem;
                // Looks up by the resolved finish id, so an item without a finish matches the
                // final parts row of the finish it fell back to.
                finalPartsReportDataItems.TryGetValue((part.PartNumber, finishToUse.Finish.Id), out finalPartsReportItem);

                // not accounting for now; misc parts not found in the final drop list are typically larger lengths that are cut down
                // if we need to, we'll deal with consolidated parts later
                if (finalPartsReportItem == null)
                {
                    // Skipped groups add nothing to any elevation.
                    continue;
                }

                // non measured parts
                if(partHandling == PartHandling.Count)
                {
                    // total material cost
                    var totalMaterialCost = partFinishToUse.Price.Value / part.UnitsPerPackage;   
                    
                    // Dropped material is calculated using the quantity the user needs to order minus the quantity the jobs need
                    var nonNormalizedDroppedMaterialValue = ((finalPartsReportItem.PackagesToOrder * finalPartsReportItem.UnitsPerPackage) - finalPartsReportItem.Quantity);                  

                    // extended dropped value
                    var droppedMaterialValue = nonNormalizedDroppedMaterialValue * totalMaterialCost;

                    // elevation percent allocation
                    var elevationQuantity = miscPartModel.Sum(mp => mp.Quantity);
                    // Count parts: surplus units = packages × units per package − needed quantity.
                    // For example, 3 × 10 − 24 = 6 units at 50 / 10 = 5 each gives 30; an
                    // elevation needing 8 of the 24 gets 10.
                    var elevationPercent = elevationQuantity / finalPartsReportItem.Quantity;

                    // dropped hardware per elevation
                    var elevationDropMaterialValue = droppedMaterialValue * (decimal)elevationPercent;

                    // Added to the running total because an elevation can appear in several finish
                    // groups of the same part.
                    elevationsById[miscPartModel.Key.ElevationId].DroppedMaterialCost += elevationDropMaterialValue;                    
                }
                // measured parts
                else
                {
                    // Measured parts are priced per unit of length, as in the extrusion
                    // calculation.
                    var totalMaterialCost = partFinishToUse.Price.Value / (decimal)(part.Length * part.UnitsPerPackage);

                    // Surplus length = packages × stock length × units − needed length. For
                    // example, 2 × 240 × 1 − 400 = 80 inches, which at 0.25 per inch costs 20.
                    var nonNormalizedDroppedMaterialValue = ((finalPartsReportItem.PackagesToOrder * finalPartsReportItem.Length.Value * finalPartsReportItem.UnitsPerPackage) - finalPartsReportItem.Quantity);

                    var droppedMaterialValue = (decimal)nonNormalizedDroppedMaterialValue * totalMaterialCost;

                    // elevation percent allocation
                    var elevationQuantity = miscPartModel.Sum(mp => mp.Quantity * mp.Length);
                    // The elevation's share is its quantity × length over the total needed length;
                    // for example, 100 of 400 inches gives 0.25, so 5 of the 20.
                    var elevationPercent = elevationQuantity.Value / finalPartsReportItem.Quantity;

                    // dropped hardware per elevation
                    var elevationDropMaterialValue = droppedMaterialValue * (decimal)elevationPercent;

                    elevationsById[miscPartModel.Key.ElevationId].DroppedMaterialCost += elevationDropMaterialValue;
                }
            }

            // Returns every job elevation, including those with no misc parts, which keep zero.
            return elevationsById;
        }

        /// <summary>
        /// One summary row per filtered elevation with a non-zero quantity. It covers framing
        /// description, sizes, counts, glass totals, material, labor and dropped costs per
        /// elevation instance, the finish and, when requested, the proposal image.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<ElevationReportDataItem> GetElevations()
        {
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            var jobCache = _appService.JobDataCache ?? throw new InvalidOperationException("JobCache is null");
            var orderedElevations = GetElevationSet();
            var elevations = jobCache.Elevations;
            var finishesById = job.Finishes.ToDictionary(f => f.Id);

            // Counts door leaves over valid entrances only: a pair adds 2, any other hand 1, and
            // an entrance without a first leaf 0. For example, a single, a pair and a frame-only
            // entrance give 3.
            static int CalculateDoorLeafCount(ElevationMetadata metadata)
            {
                var doorLeafCount = 0;

                foreach (var entrance in metadata.Entrances.Where(ev => !ev.InvalidEntrance))
                {
                    if (entrance.DoorLeaf1 is not null)
                    {
                        // A Pair leaf counts as two leaves, and any other hand counts as one.
                        doorLeafCount += entrance.DoorLeaf1.Hand == Hand.Pair ? 2 : 1;
                    }
                }

                return doorLeafCount;
            }

            // Both lists are built once for all filtered elevations and then matched per elevation
            // below. GetGlassData can also generate makeup images when that flag is set.
            var laborList = this.GetLabor();
            var glassReportData = this.GetGlassData();
            // The image dictionary lives in the job's render cache and is filled only while it is
            // empty, so later calls reuse the decoded images.
            var elevationImages = JobRenderImageCache.For(_appService.JobDataCache).ElevationImages;

            // Load the proposal images into the render cache when requested.
            if (GenerateElevationImages && elevationImages.Count == 0)
            {
                try
                {
                    foreach (var elev in orderedElevations)
                    {
                        var b = elev.Elevation.ProposalImageBytes;
                        if (b != null && b.Length != 0)
                        {
                            // The MemoryStream is left open because System.Drawing images read
                            // from their stream for their lifetime. If one image fails to decode,
                            // the loop stops, the error is logged, and the images already loaded
                            // stay.
                            elevationImages[elev.Elevation.Id] = System.Drawing.Image.FromStream(new MemoryStream(b));
                        }
                    }
                }
                catch (Exception ex)
                {
                    _errorLogger.Log(ex);
                }
            }

            // Always computed, so elevation reports throw when the stock list has not been
            // populated.
            var droppedMaterialPerElevation = CalculateDroppedExtrusionsPerElevation(_appService.JobDataCache);
            IReadOnlyDictionary<string, ElevationDroppedMaterial> droppedMiscPartsPerElevation = null;

            // UnitPrice is the "per unit" so if the company used unit pricing, we
            // obviously wouldn't need to calculate the dropped hardware per part
            // since the handling wouldn't matter.
            if (job.Settings.UseUnitPricing == false)
            {
                // Computed only when the job does not use unit pricing; otherwise the dictionary
                // stays null and adds nothing to the dropped cost.
                droppedMiscPartsPerElevation = this.CalculateDroppedMiscPartPerElevation(_appService.JobDataCache);
            }

            var reportDataItemList = new List<ElevationReportDataItem>();

            foreach (var elevationOrder in orderedElevations)
            {
                var elevation = elevationOrder.Elevation;
                var elevationCache = elevations[elevation.Id];
                var elevationMetadata = elevationCache.Metadata;

                // Elevations with a zero quantity are just templates and are not reported on
                if (elevation.Quantity == 0)
                {
                    // Zero-quantity elevations are skipped, which also keeps the per-instance
                    // divisions below from dividing by zero.
                    continue;
                }

                string framingSystemDescription;
                string? framingSystemNotes = null;
                string framingSystemSeries = "";
                // Standard elevations take description, notes and series from the framing system
                // with a matching id; First throws when none matches.
                if (elevation.ElevationType == ElevationTypesEnum.Standard)
                {
                    var framingSystem = job.FramingSystems.First(fs => fs.Id == elevation.FrameId);
                    framingSystemDescription = framingSystem.Description;
                    framingSystemNotes = framingSystem.Notes;
                    framingSystemSeries = framingSystem.Series ?? "";
                }
                else
                {
                    // Other elevations describe their entrance, found through the first
                    // EntranceCommand. First throws when the elevation has no such command or the
                    // entrance id is unknown.
                    var entrance = job.Entrances.First(ent => ent.Id == elevation.Commands.OfType<EntranceCommand>().First().EntranceId);
                    if (entrance.Description is not null)
                    {
                        // The entrance's own description wins; otherwise the frame description is
                        // used, with " | " and the leaf description appended when a leaf has one.
                        framingSystemDescription = entrance.Description;
                    }
                    else
                    {
                        framingSystemDescription = entrance.DoorFrame.Description;
                        if (entrance.DoorLeaf1?.Description is not null)
                        {
                            framingSystemDescription += " | " + entrance.DoorLeaf1.Description;
                        }
                    }
                }
                // Non-count parts are summed as framing material and count parts as hardware, both
                // from the per-instance cost computed by GetElevationParts.
                var framingPartsInElevation = GetElevationParts(elevation.Id, elevation.FinishId);
                var framingMaterialCostRetail = framingPartsInElevation
                    .Where(p => p.Handling != (int)PartHandling.Count)
                    .Sum(p => p.CostPerElevationInstance);

                var hardwareMaterialCostRetail = framingPartsInElevation
                    .Where(p => p.Handling == (int)PartHandling.Count)
                    .Sum(p => p.CostPerElevationInstance);

                // Each labor line costs minutes / 60 × hourly rate; for example, 90 minutes at 40
                // per hour gives 60. Lines are matched by elevation code, so elevations sharing a
                // code share labor lines.
                var laborCost = laborList
                    .Where(l => l.ElevationMark == elevation.Code)
                    .Sum(l => ((decimal)l.MinutesPerElevation / 60) * l.LaborCategoryHourlyRate);

                // Left as a deferred query and re-run by each Sum below; rows are matched by
                // elevation code.
                var glassCost = glassReportData
                    .Where(l => l.ElevationMark == elevation.Code);

                bool isMetric = job.Vendor.IsMetric;

                // Determine Finish
                var elevationFinishId = elevation.FinishId ?? job.FinishId;
                // The elevation's finish falls back to the job finish; an id not in the job gives
                // an empty finish name.
                var elevationFinish = finishesById.TryGetValue(elevationFinishId, out var elevationFinishObj)
                    ? elevationFinishObj
                    : null;

                var elevationFinishName = elevationFinish != null ? elevationFinish.Name : "";

                // Glass area, perimeter, block price and dropped cost are divided by the elevation
                // quantity to give per-instance values. Rough opening area goes from mm² to m² or
                // in² to ft², and perimeter from mm to m or in to ft; for example, 480 in gives 40
                // ft. Missing metadata gives zeros.
                reportDataItemList.Add(new ElevationReportDataItem(
                    elevation.Id,
                    elevationOrder.SortOrder,
                    elevation.Code,
                    elevation.Name,
                    (ElevationType)elevation.ElevationType,
                    framingSystemDescription,
                    framingSystemNotes,
                    elevation.Quantity,
                    elevation.NumberOfPanels,
                    elevationMetadata?.ActualRoughOpeningWidth ?? 0,
                    elevationMetadata?.RoughOpeningHeight ?? 0,
                    elevationMetadata?.Entrances.Count ?? 0,
                    elevationMetadata != null ? CalculateDoorLeafCount(elevationMetadata) : 0,
                    ((elevationMetadata?.ElevationRegionArea ?? 0) / (isMetric ? 1000 * 1000 : 12 * 12)), // Square meters or Square feet
                    ((elevationMetadata?.ElevationRegion?.GetPerimeter() ?? 0) / (isMetric ? 1000 : 12)), // Meters or Feet
                    glassCost.Sum(l => l.Area * l.Quantity / elevation.Quantity),
                    glassCost.Sum(l => l.Perimeter * l.Quantity / elevation.Quantity),
                    elevationCache.GlassCuts.Count,
                    elevationCache.CutList.Count(c => c.State != CutListItemState.Deleted) / elevation.Quantity,
                    elevationMetadata?.JointCount ?? 0,
                    framingMaterialCostRetail,
                    hardwareMaterialCostRetail,
                    glassCost.Sum(l => l.BlockPrice * l.Quantity / elevation.Quantity),
                    (droppedMaterialPerElevation != null ? (droppedMaterialPerElevation[elevation.Id].DroppedMaterialCost / elevation.Quantity) : 0) + (droppedMiscPartsPerElevation != null ? (droppedMiscPartsPerElevation[elevation.Id].DroppedMaterialCost / elevation.Quantity) : 0),
                    laborCost,
                    0m,
                    elevationFinishName,
                    elevationMetadata?.OperableWindows?.Count ?? 0,
                    0,
                    framingSystemSeries,
                    elevationImages.TryGetValue(elevation.Id, out var img) ? img : null
                ));
            }

            // Rows follow filtered elevation order, without zero-quantity elevations.
            return reportDataItemList;
        }

        /// <summary>
        /// Concatenates the part rows of each filtered elevation, in elevation order, each priced
        /// with its own elevation finish.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<ElevationPartReportDataItem> GetElevationParts()
        {
            // These lookups only check that a job and cache exist before any per-elevation work.
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            var jobCache = _appService.JobDataCache ?? throw new InvalidOperationException("JobCache is null");

            var partsReportData = new List<ElevationPartReportDataItem>();

            var orderedElevations = GetElevationSet();

            foreach (var elevationOrder in orderedElevations)
            {
                partsReportData.AddRange(GetElevationParts(elevationOrder.Elevation.Id, elevationOrder.Elevation.FinishId));
            }
            return partsReportData;
        }

        /// <summary>
        /// Builds part rows for one elevation from its unexpanded cut list (skipping deleted cuts)
        /// and its generated misc parts. When excludedEntranceParts is set, rows marked as
        /// entrance-related are dropped. Each part's finish falls back to the elevation's, then the
        /// job's. Each row carries its total cost and the cost per elevation instance.
        /// </summary>
        private List<ElevationPartReportDataItem> GetElevationParts(string elevationId, string? elevationFinishId, bool excludedEntranceParts = false)
        {
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            var jobCache = _appService.JobDataCache ?? throw new InvalidOperationException("JobCache is null");

            var elevation = jobCache.Elevations[elevationId];
            var partsReportData = new List<ElevationPartReportDataItem>();

            // Duplicate part numbers in the job throw here; a cut or misc item naming an unknown
            // part throws below.
            var partsById = job.Parts.ToDictionary(p => p.PartNumber);
            var cpsById = job.Finishes.ToDictionary(f => f.Id); // Added to find finishes

            // The base finish used whenever a cut or misc item has no finish of its own.
            var baseFinishToUse = elevationFinishId ?? job.FinishId;

            foreach (var cutItem in elevation.UnexpandedCutList)
            {
                partsById.TryGetValue(cutItem.PartNumber, out var part);
                if (part is null) throw new Exception($"CutList contains a part '{cutItem.PartNumber}' but the part was not defined in the job.");

                var finishResult = PartSelectionHelpers.DetermineFinishToUse(part, cpsById, cutItem.Finish?.Id ?? baseFinishToUse);
                var pricedPartFinish = finishResult.PartFinish;
                var finish = finishResult.Finish;

                // Deleted cuts are skipped only after part and finish resolution, so an undefined
                // part still throws for a deleted cut.
                if (cutItem.State == CutListItemState.Deleted) continue;

                if (excludedEntranceParts && cutItem.IsEntranceRelated) continue;

                // A missing price counts as zero, so the row is still listed, with no cost.
                var price = pricedPartFinish.Price ?? 0;
                var partPackageLengthInInches = part.Length * part.UnitsPerPackage; // 19 * 6 

                // cost per cut instance
                var cutCost = (decimal)((double)cutItem.Length * cutItem.Quantity / partPackageLengthInInches) * price * (decimal)part.Multiplier;

                // cost per cut instance divided by elevation quantity
                var elevationCutCostEach = ((decimal)cutItem.Length * (cutItem.Quantity / (decimal)elevation.Model.Quantity)) / (decimal)partPackageLengthInInches * price * (decimal)part.Multiplier;

                // The second argument divides the cut quantity by the elevation quantity to give
                // the per-instance count.
                var reportDataItem = new ElevationPartReportDataItem(
                    cutItem.Quantity,
                    cutItem.Quantity / elevation.Model.Quantity,
                    elevation.ElevationId,
                    elevation.Model.Code,
                    part.Id,
                    part.DisplayPartNumber,
                    part.Description,
                    part.Type,
                    (int)part.Handling,
                    cutItem.Length,
                    cutCost,
                    elevationCutCostEach,
                    cutItem.AssemblyType.ToString(),
                    finish.Id,
                    finish.Name
                );

                partsReportData.Add(reportDataItem);
            }
            // Entrance filtering happens before the part lookup here, so excluded misc items never
            // throw for a missing part.
            foreach (var miscPart in elevation.GeneratedMiscPartListItems)
            {
                if (excludedEntranceParts && miscPart.IsEntranceRelated) continue;

                partsById.TryGetValue(miscPart.PartNumber, out var part);
                if (part is null) throw new Exception($"CutList contains a part '{miscPart.PartNumber}' but the part was not defined in the job.");

                var finishResult = PartSelectionHelpers.DetermineFinishToUse(part, cpsById, miscPart.FinishId ?? baseFinishToUse);
                var pricedPartFinish = finishResult.PartFinish;
                var finish = finishResult.Finish;

                var price = pricedPartFinish.Price ?? 0;
                var partPackageLengthInInches = part.Length * part.UnitsPerPackage;

                decimal cost = 0;
                // A measured part without a length is reported to the error logger and keeps cost
                // 0, but its row is still added.
                if (part.Handling == PartHandling.Measure)
                {
                    if (miscPart.Length is not null)
                    {
                        cost = (decimal)(((miscPart.Length * miscPart.Quantity) / partPackageLengthInInches) ?? 0) * price * (decimal)part.Multiplier;
                    }
                    else
                    {
                        var jobInformation = job.Vendor?.Name;
                        _errorLogger.Catch(new NullReferenceException($"A measured part has a null length in GetElevationParts. Vendor: {jobInformation} PartNumber: {part.PartNumber}"));
                    }
                }
                else
                {
                    // Count parts cost quantity / units per package × price × multiplier. For
                    // example, 10 pieces from a package of 100 at price 20 give 2.
                    cost = ((decimal)miscPart.Quantity / part.UnitsPerPackage) * price * (decimal)part.Multiplier;
                }
                // misc parts cost is only added to the report once
                var elevationCutCostEach = cost / elevation.Model.Quantity;

                // Quantities are cast to int, so fractional misc quantities are truncated on the
                // row. The assembly type is null for misc parts.
                var reportDataItem = new ElevationPartReportDataItem(
                    (int)miscPart.Quantity,
                    (int)miscPart.Quantity / elevation.Model.Quantity,
                    elevation.ElevationId,
                    elevation.Model.Code,
                    part.Id,
                    part.DisplayPartNumber,
                    part.Description,
                    part.Type,
                    (int)part.Handling,
                    miscPart.Length,
                    cost,
                    elevationCutCostEach,
                    null,
                    finish.Id,
                    finish.Name
                );

                partsReportData.Add(reportDataItem);
            }
            return partsReportData;
        }

        /// <summary>
        /// Public lookup for one elevation by id. An id not found among the job's elevations uses
        /// the job finish, but the cache lookup still throws if the cache lacks that id.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<ElevationPartReportDataItem> GetElevationParts(string elevationId)
        {
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            if (elevationId == null) throw new ArgumentNullException(nameof(elevationId));

            var elevation = job.Elevations.FirstOrDefault(e => e.Id == elevationId);
            var elevationFinishId = elevation?.FinishId;

            return GetElevationParts(elevationId, elevationFinishId);
        }

        /// <summary>
        /// Returns the same parts as GetElevationParts but won't include parts that are exclusive to entrances.
        /// </summary>
        /// <param name="elevationId"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public List<ElevationPartReportDataItem> GetElevationPartsExcludingEntrances(string elevationId)
        {
            // Like GetElevationParts(id), but leaves out parts used only by entrances. Rows whose
            // part number appears among the elevation's entrance parts and not in its framing
            // system are removed; comparison ignores case.
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            if (elevationId == null) throw new ArgumentNullException(nameof(elevationId));

            var elevation = job.Elevations.FirstOrDefault(e => e.Id == elevationId);
            var elevationFinishId = elevation?.FinishId;

            var allParts = this.GetElevationParts(elevationId, elevationFinishId);

            // Entrance rows give the candidate part numbers; these are display numbers, or raw
            // numbers when a part has no display number.
            var entranceParts = this.GetEntranceParts(elevationId);
            var potentialEntrancePartNumbers = entranceParts
                .Select(p => p.PartNumber)
                .Where(pn => !string.IsNullOrEmpty(pn))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // With no entrance parts, no frame, or an unknown framing system, the list comes back
            // unfiltered, since there is nothing to subtract from.
            if (potentialEntrancePartNumbers.Count == 0)
            {
                return allParts;
            }

            if (elevation?.FrameId == null)
            {
                return allParts;
            }

            var framingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId);
            if (framingSystem == null)
            {
                return allParts;
            }

            var partsByPartNumber = job.Parts.ToDictionary(p => p.PartNumber, StringComparer.OrdinalIgnoreCase);

            var framingPartNumbers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Collects raw and display numbers of every framing-system part, so a part shared by
            // the frame and the entrance stays in the list.
            AddFramingSystemPartNumbers(framingSystem, partsByPartNumber, framingPartNumbers);

            var exclusiveEntrancePartNumbers = potentialEntrancePartNumbers
                .Where(pn => !framingPartNumbers.Contains(pn))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            if (exclusiveEntrancePartNumbers.Count == 0)
            {
                return allParts;
            }

            // Rows without a part number are always kept.
            var filteredParts = allParts
                .Where(p => string.IsNullOrEmpty(p.PartNumber) || !exclusiveEntrancePartNumbers.Contains(p.PartNumber))
                .ToList();

            return filteredParts;
        }

        /// <summary>
        /// One row per valid entrance in the elevation's metadata: description, frame size, hand,
        /// hinge or pivot, stile, swing, panic type and elevation quantity. An elevation missing
        /// from the cache or without entrance metadata gives an empty list.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<EntranceReportDataItem> GetEntrances(string elevationId)
        {
            if (_appService.Job == null)
            {
                throw new InvalidOperationException("Job is null");
            }
            var jobDataCache = _appService.JobDataCache ?? throw new InvalidOperationException("JobCache is null");
            if (elevationId == null) throw new ArgumentNullException(nameof(elevationId));

            // A missing or null cache entry gives an empty list instead of an exception.
            if (!jobDataCache.Elevations.TryGetValue(elevationId, out var elevationDataCache) || elevationDataCache == null)
            {
                return new List<EntranceReportDataItem>();
            }

            var list = new List<EntranceReportDataItem>();
            var metadata = elevationDataCache.Metadata;
            if (metadata?.Entrances == null)
            {
                return list;
            }

            // Null entries, invalid entrances and entrances without a system are skipped.
            foreach (var me in metadata.Entrances.Where(e => e != null && !e.InvalidEntrance))
            {
                var entrance = me.System;
                if (entrance == null) continue;

                var frame = entrance.DoorFrame;
                var leaf = entrance.DoorLeaf1;

                // A right-hand leaf passes 2 in the row below; any other hand, or no leaf, passes
                // 1.
                var hand = leaf?.Hand == Hand.Right;

                // An empty entrance description falls back to the frame description, with " | "
                // and the leaf description when both exist; for example, frame "F" and leaf "L"
                // give "F | L", and only a leaf gives "L".
                var description = entrance.Description;
                if (string.IsNullOrEmpty(description))
                {
                    description = frame?.Description;
                    if (!string.IsNullOrEmpty(leaf?.Description))
                    {
                        description = string.IsNullOrEmpty(description) ? leaf.Description : description + " | " + leaf.Description;
                    }
                }

                // Defaults when parts are missing: hand None, hinge from the leaf or else the
                // frame pivot or None, swing In, and empty stile and panic text without a leaf.
                list.Add(new EntranceReportDataItem(
                    elevationDataCache.ElevationId,
                    elevationDataCache.Model?.Code ?? "",
                    me.Command?.Code ?? "", // Tag
                    description,
                    frame?.Width ?? 0,
                    frame?.Height ?? 0,
                    (frame?.Hand ?? Hand.None).GetDescription(),
                    (leaf?.Hinge ?? frame?.Pivot ?? Pivot.None).GetDescription(),
                    leaf != null ? leaf.DoorStile.GetDescription() : "",
                    (frame?.Swing ?? Swing.In).GetDescription(),
                    leaf != null ? leaf.PanicType.GetDescription() : "",
                    hand ? 2 : 1,
                    elevationDataCache.Model?.Quantity ?? 0
                ));
            }

            return list;
        }

        /// <summary>
        /// Entrances for every filtered elevation. An elevation that throws is logged and skipped,
        /// so one bad elevation does not empty the whole report.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<EntranceReportDataItem> GetAllEntrances()
        {
            var all = new List<EntranceReportDataItem>();
            var orderedElevations = GetElevationSet();

            foreach (var elevationOrder in orderedElevations)
            {
                try
                {
                    all.AddRange(GetEntrances(elevationOrder.Elevation.Id));
                }
                catch (Exception ex)
                {
                    _errorLogger.Log(ex);
                }
            }
            return all;
        }

        /// <summary>
        /// Part rows for each valid entrance of one elevation: frame assemblies and per-entrance
        /// accessories, then leaf assemblies, accessories and lineal components. Rows are merged
        /// per entrance, part and elevation. An empty id or missing metadata gives an empty list.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<EntrancePartReportDataItem> GetEntranceParts(string elevationId)
        {
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            var jobCache = _appService.JobDataCache ?? throw new InvalidOperationException("JobCache is null");

            if (string.IsNullOrEmpty(elevationId))
                return new List<EntrancePartReportDataItem>();

            if (!jobCache.Elevations.TryGetValue(elevationId, out var elevationDataCache) || elevationDataCache == null)
                return new List<EntrancePartReportDataItem>();
            var metadata = elevationDataCache.Metadata;

            if (metadata?.Entrances == null)
                return new List<EntrancePartReportDataItem>();

            // Duplicate job part numbers throw here. Part numbers not in the dictionary are
            // skipped quietly by TryAdd.
            var partsByNumber = job.Parts.ToDictionary(p => p.PartNumber);
            var rows = new List<EntrancePartReportDataItem>();

            // The entrance mark is the command code, or "" when there is no command.
            foreach (var me in metadata.Entrances.Where(e => e != null && !e.InvalidEntrance))
            {
                if (me.System == null) continue;
                var entranceMark = me.Command?.Code ?? "";
                AppendEntranceParts(rows, me, elevationId, entranceMark, partsByNumber);
            }

            // Merging happens per call, so rows from different elevations never combine.
            return Aggregate(rows);
        }

        /// <summary>
        /// Adds unmerged rows for one entrance. Frame assemblies with door-frame type values get a
        /// run length, per-entrance frame accessories add counted rows, and leaf assemblies are
        /// measured from their region's extent. Leaf accessories are scaled by the leaf's component
        /// count, and lineal components take the leaf's base length plus each part's adjustment.
        /// Without a leaf, only frame rows are added.
        /// </summary>
        private void AppendEntranceParts(
            List<EntrancePartReportDataItem> rows,
            MetaEntrance me,
            string elevationId,
            string entranceMark,
            Dictionary<string, Part> partsByNumber)
        {
            var frame = me.DoorFrame;
            if (frame != null)
            {
                // SUBFRAME adds the header profile to the jamb length.
                // Profile comes from the head assembly; DefaultProfile is the fallback.
                var headProfile = frame.Assemblies?
                    .FirstOrDefault(a => a.Type == AssemblyType.THEAD_TST)?.Profile ?? frame.DefaultProfile;

                // Only assemblies whose type value is 100–113 are treated as frame members; their
                // head profile falls back to the frame's default profile.
                foreach (var a in frame.Assemblies ?? Enumerable.Empty<DoorFrameAssembly>())
                    if (a != null && IsDoorFrameAssembly(a.Type))
                        AppendAssemblyRun(rows, elevationId, entranceMark, partsByNumber, a,
                            DoorFrameRunLength(a.Type, frame, me.IsSubframe, headProfile),
                            a.Type.ToString());

                // Only PerEntrance accessory lists of the frame are listed; their rows carry no
                // cut length.
                foreach (var list in frame.AccessoryLists ?? Enumerable.Empty<AccessoryList>())
                {
                    if (list.Type != AccessoryType.PerEntrance)
                        continue;

                    foreach (var p in list.AccessoryParts ?? Enumerable.Empty<AccessoryPart>())
                        TryAdd(rows, elevationId, entranceMark, partsByNumber, p.PartNumber, p.Quantity,
                            list.Type.ToString(), null);
                }
            }

            var leaf = me.DoorLeaf1;
            // Leaf rows need a leaf; a frame-only entrance stops here.
            if (leaf == null) return;

            // Horizontal tenon assemblies use the region's width, vertical ones its height, and an
            // asymmetric outline the longer of the two. For example, a region spanning x 0..36
            // gives 36 for a top tenon; other types get 0.
            if (me.MetaDoorLeaf?.RegionWrappers != null)
            {
                foreach (var w in me.MetaDoorLeaf.RegionWrappers)
                {
                    var la = w.Assembly;
                    if (la == null) continue;

                    double len = la.Type switch
                    {
                        AssemblyType.TTENON_TST or AssemblyType.TTENON_TSE or AssemblyType.BTENON_TST
                            => w.Region.GetMaxX() - w.Region.GetMinX(),   // horizontal — width
                        AssemblyType.LTENON_TST or AssemblyType.RTENON_TST or AssemblyType.LTENON_TSE
                            => w.Region.GetMaxY() - w.Region.GetMinY(),   // vertical — height
                        AssemblyType.ASYMMETRIC_OUTLINE                  // any direction — longest span
                            => Math.Max(w.Region.GetMaxX() - w.Region.GetMinX(), w.Region.GetMaxY() - w.Region.GetMinY()),
                        _ => 0
                    };
                    // The assembly type name becomes the component label.
                    AppendAssemblyRun(rows, elevationId, entranceMark, partsByNumber, la, len, la.Type.ToString());
                }
            }

            foreach (var list in leaf.AccessoryLists ?? Enumerable.Empty<AccessoryList>())
            {
                // Each part's quantity is multiplied by the leaf's component count for the list
                // type, or by 1 without leaf metadata. For example, count 3 and quantity 2 give 6.
                var count = me.MetaDoorLeaf?.GetAccessoryComponentCount(list.Type) ?? 1.0;
                foreach (var p in list.AccessoryParts ?? Enumerable.Empty<AccessoryPart>())
                    TryAdd(rows, elevationId, entranceMark, partsByNumber, p.PartNumber, count * p.Quantity,
                        list.Type.ToString(), null);
            }

            foreach (var ll in leaf.LinealComponents ?? Enumerable.Empty<LinealComponent>())
            {
                // Lineal length = the leaf's length for the component type (0 without metadata)
                // plus the part's adjustment; for example, 80 + (−0.5) gives 79.5. The quantity is
                // not scaled.
                var baseLength = me.MetaDoorLeaf?.GetLinealComponentLength(ll.Type) ?? 0.0;
                foreach (var p in ll.Parts ?? Enumerable.Empty<LinealPart>())
                    TryAdd(rows, elevationId, entranceMark, partsByNumber, p.PartNumber, p.Quantity,
                        ll.Type.ToString(), baseLength + (p.LengthAdjustment ?? 0.0));
            }
        }

        /// <summary>
        /// Relies on the enum's numbering: types whose numeric value falls in 100–113 inclusive
        /// count as frame assemblies.
        /// </summary>
        private static bool IsDoorFrameAssembly(AssemblyType type)
        {
            var value = (int)type;
            return value >= 100 && value <= 113;
        }

        /// <summary>
        /// Horizontal frame members run the frame width. Jambs run the frame height, plus the
        /// header profile on a subframe, so height 84 with profile 2 gives 86. Any other type runs
        /// the frame height.
        /// </summary>
        private static double DoorFrameRunLength(AssemblyType type, DoorFrame frame, bool isSubframe, double headerProfile)
        {
            switch (type)
            {
                case AssemblyType.THEAD_TST:
                case AssemblyType.SILL_TST:
                case AssemblyType.TRANSOM_TST:
                case AssemblyType.SUB_HEAD_TST:
                case AssemblyType.HEAD_RECEPTOR_TST:
                    return frame.Width;
                case AssemblyType.LJAMB_TST:
                case AssemblyType.RJAMB_TST:
                    return isSubframe ? frame.Height + headerProfile : frame.Height;
                default:
                    return frame.Height;
            }
        }

        /// <summary>
        /// Adds one row per part of the assembly. ExactLength is used as given; otherwise the run
        /// plus the part's adjustment, so a run of 84 with adjustment −0.25 gives 83.75. A null
        /// assembly or part list adds nothing.
        /// </summary>
        private static void AppendAssemblyRun(
            List<EntrancePartReportDataItem> rows,
            string elevationId,
            string entranceMark,
            Dictionary<string, Part> partsByNumber,
            AssemblyBase assembly,
            double runLength,
            string component)
        {
            if (assembly?.AssemblyParts == null) return;
            foreach (var p in assembly.AssemblyParts)
            {
                // ExactLength replaces the run and is not offset by the part's length adjustment.
                var lenIn = p.ExactLength ?? (runLength + (p.LengthAdjustment ?? 0));
                TryAdd(rows, elevationId, entranceMark, partsByNumber, p.PartNumber, p.Quantity, component, lenIn);
            }
        }

        /// <summary>
        /// Adds one row when the part number is non-empty and known. The cut length is kept only
        /// for parts not handled by count. The displayed number falls back to the raw part number,
        /// and the description to "".
        /// </summary>
        private static void TryAdd(
            List<EntrancePartReportDataItem> rows,
            string elevationId,
            string entranceMark,
            Dictionary<string, Part> partsByNumber,
            string partNumber,
            double quantity,
            string component,
            double? cutLength)
        {
            if (string.IsNullOrEmpty(partNumber)) return;
            if (!partsByNumber.TryGetValue(partNumber, out var part) || part == null) return;

            // Only keep cut length for measured parts.
            double? len = part.Handling != PartHandling.Count ? cutLength : null;

            rows.Add(new EntrancePartReportDataItem(
                elevationId,
                entranceMark,
                part.DisplayPartNumber ?? part.PartNumber, // display pn (falls back to pn)
                part.Description ?? "",
                quantity,
                component,
                (int)part.Handling,
                len
            ));
        }

        /// <summary>
        /// Merges rows with the same entrance mark, part number, description and elevation by
        /// summing quantity; for example, rows of 2 and 3 give 5. The first row's component,
        /// handling and cut length are kept, so merged rows with different lengths show the first
        /// one.
        /// </summary>
        private static List<EntrancePartReportDataItem> Aggregate(List<EntrancePartReportDataItem> rows)
        {
            return rows
                .GroupBy(r => new { r.EntranceMark, r.PartNumber, r.PartDescription, r.ElevationId })
                .Select(g => g.First() with { Quantity = g.Sum(x => x.Quantity) })
                .ToList();
        }

        /// <summary>
        /// One row per stock length of a part and finish the optimizer used: how many stocks, and
        /// whether that length of the part stands in the job's inventory.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<StockReportDataItem> GetStocks()
        {
            // Throws when no job, no cache or no stock list exists.
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            var jobCache = _appService.JobDataCache ?? throw new InvalidOperationException("JobCache is null");
            if (jobCache.StockList == null)
            {
                throw new InvalidOperationException("StockList has not been populated.");
            }

            // Inventory is a set of (part number, length) pairs with the length as double, so
            // matching depends on the exact length value and ignores finish.
            var inventory = (job.Inventory ?? new List<InventoryItem>())
                .Select(i => (i.PartNumber, Length: (double)i.Length))
                .ToHashSet();

            // The first grouping keeps one entry per stock item. The second groups those by part
            // number, finish name and stock length, so three 240-inch bars of the same part and
            // finish give one row with count 3.
            return IterateStockCuts()
                .GroupBy(c => c.Stock)
                .Select(g => g.First())
                .GroupBy(c => (c.Part.PartNumber, FinishName: c.Finish.Name, c.Stock.Length))
                .Select(g =>
                {
                    var first = g.First();
                    // All other columns come from the first stock in the group; the last argument
                    // marks whether that part number and length are held in inventory.
                    return new StockReportDataItem(
                        g.Count(),
                        first.Part.Id,
                        first.Part.DisplayPartNumber,
                        first.Part.PartNumber,
                        first.Finish.PartSuffix,
                        first.PartFinish.PartNumber,
                        first.Part.Description,
                        first.Part.Type,
                        first.PartFinish.Price ?? 0,
                        first.Part.Multiplier,
                        first.Stock.Length,
                        first.Finish.Name,
                        inventory.Contains((first.Part.PartNumber, first.Stock.Length)));
                })
                .ToList();
        }

        /// <summary>
        /// One row per cut on each optimized stock item, followed by a drop row for that stock.
        /// Rake legend flags are set, then the optional override is applied. Throws when the job,
        /// vendor, cache or stock list is missing.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<OptimizedCutReportListItem> GetOptimizedCuts()
        {
            var job = _appService.Job;
            var jobCache = _appService.JobDataCache;

            if (job == null)
            {
                throw new InvalidOperationException("Job is null");
            }
            if (job.Vendor == null)
            {
                throw new InvalidOperationException("Job.Vendor is null");
            }
            if (jobCache == null)
            {
                throw new InvalidOperationException("JobCache is null");
            }
            if (jobCache.StockList == null)
            {
                throw new InvalidOperationException("StockList has not been populated.");
            }

            var vendor = job.Vendor;

            var reportItems = new List<OptimizedCutReportListItem>();

            // IterateStockCuts yields each stock's cuts one after another, so grouping by stock
            // gathers one stock's pieces; each group has at least one cut.
            foreach (var stockGroup in IterateStockCuts().GroupBy(c => c.Stock))
            {
                // The stock group is all the same so we just need the first one to get all the common data
                var iterationContext = stockGroup.First();
                var part = iterationContext.Part;
                var finish = iterationContext.Finish;
                var partFinish = iterationContext.PartFinish;
                var stockItem = iterationContext.Stock;

                // The finish-specific part number from the part finish, shown next to the finish
                // suffix and the full part number.
                var finishSuffix = partFinish.PartNumber;

                // Get the thumbnail image for the part
                byte[]? thumbnailImageBytes = null;
                // Thumbnails are found by the part's thumbnail key as a string; without the
                // dictionary or a match, the rows carry no image.
                if (part.Thumbnail != null
                    && PartThumbnailImagesByKey is not null
                    && PartThumbnailImagesByKey.TryGetValue(part.Thumbnail.ToString(), out var imageBytes))
                {
                    thumbnailImageBytes = imageBytes;
                }

                // Each cut gets a row with its length, number, label and elevation. After the
                // loop, one drop row follows with the stock's drop as its length and a cut number
                // one past the previous row's, for example 5 after cut 4.
                foreach (var cutContext in stockGroup)
                {
                    reportItems.Add(
                        new OptimizedCutReportListItem(
                            part.PartNumber,
                            part.DisplayPartNumber,
                            finishSuffix,
                            finish.PartSuffix,
                            Part.ComputeFullPartNumber(vendor.PartSuffixStyle, part, finish.PartSuffix),
                            part.Description,
                            part.Type,
                            part.Length,
                            partFinish.Price ?? 0,
                            part.Multiplier,
                            part.UnitsPerPackage,
                            stockItem.Length,
                            stockItem.Drop,
                            finish.Name,
                            stockItem.StockNumber,
                            stockItem.StockNumberOf,
                            cutContext.Cut.Length,
                            cutContext.Cut.CutNumber,
                            cutContext.Cut.ShowLabel ?? cutContext.Cut.Label,
                            cutContext.Cut.AssemblyType.ToString(),
                            cutContext.Elevation?.Code,
                            cutContext.Elevation?.Name,
                            false, // IsDrop
                            false, // IsWaste
                            cutContext.Cut.IsRaked,
                            cutContext.Cut.RakeDropAdded,
                            thumbnailImageBytes
                        )
                    );
                }

                // Add the drop for the end of the cut list
                reportItems.Add(
                    new OptimizedCutReportListItem(
                        part.PartNumber,
                        part.DisplayPartNumber,
                        finishSuffix,
                        finish.PartSuffix,
                        Part.ComputeFullPartNumber(vendor.PartSuffixStyle, part, finish.PartSuffix),
                        part.Description,
                        part.Type,
                        part.Length,
                        partFinish.Price ?? 0,
                        part.Multiplier,
                        part.UnitsPerPackage,
                        stockItem.Length,
                        stockItem.Drop,
                        finish.Name,
                        stockItem.StockNumber,
                        stockItem.StockNumberOf,
                        stockItem.Drop,
                        reportItems[^1].CutNumber + 1,
                        string.Empty,
                        null,
                        "Drop",
                        "Drop",
                        false,
                        true,
                        false,
                        null,
                        thumbnailImageBytes
                    )
                 );
            }

            // Show the rake legend on every item when any cut is raked
            if (reportItems.Any(i => i.IsRaked))
            {
                // Once any row is raked, every row shows the rake legend, so the legend is
                // consistent across the whole report.
                foreach (var item in reportItems)
                {
                    item.ShowRakeLegend = true;
                }
            }

            // Extra specialized sorting hook for arbitrary summary grids
            if (OptimizedCutSortAndFilterOverride != null)
            {
                // Applied last, after the drop rows and legend flags exist, so the override sees
                // and may reorder or remove them.
                reportItems = OptimizedCutSortAndFilterOverride(reportItems).ToList();
            }

            return reportItems;
        }

        /// <summary>
        /// One row per labor line of each filtered elevation, in elevation order, carrying its
        /// minutes, rate and calculation text. Throws when the job, cache or labor configuration is
        /// missing.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<LaborReportDataItem> GetLabor()
        {
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            var jobCache = _appService.JobDataCache ?? throw new InvalidOperationException("JobDataCache is null");

            var laborConfiguration = job.LaborConfiguration ?? throw new InvalidOperationException("LaborConfiguration is null.");

            List<LaborReportDataItem> laborReportDataItems = new List<LaborReportDataItem>();

            var orderedElevations = GetElevationSet();

            // LaborLineItemResult already carries the calculation string and flags, so
            // we don't re-run any arithmetic here.
            foreach (var elevationOrder in orderedElevations)
            {
                var elevation = elevationOrder.Elevation;
                // A filtered elevation without a cache entry throws, stopping the whole labor
                // report.
                if (!jobCache.Elevations.TryGetValue(elevation.Id, out var elevationCache))
                {
                    throw new NullReferenceException(
                        $"Elevation data cache missing for elevation '{elevation.Code}'. " +
                        $"The elevation may contain errors or another issue prevented it from generating.");
                }

                foreach (var line in elevationCache.LaborListItems)
                {
                    var cat = line.LineItem.Category;
                    // The elevation's own resolved rate is used when the summary has rates
                    // resolved; otherwise the configuration's scalar rate for the category.
                    var rate = elevationCache.LaborSummary.HourlyRatesResolved
                        ? elevationCache.LaborSummary.RateFor(cat)
                        : laborConfiguration.ScalarRate(cat);

                    var report = new LaborReportDataItem(
                        line.LineItem.Label,
                        (FendeVio.Reports.Data.LaborCategory)cat,
                        (FendeVio.Reports.Data.LaborApplication)line.LineItem.Application,
                        line.Minutes,
                        elevationCache.Model.Code,
                        elevationCache.Model.Name,
                        elevationOrder.SortOrder,
                        elevationCache.Model.Quantity,
                        rate,
                        line.Calculation)
                    {
                        IsModified = line.IsModified,
                    };
                    laborReportDataItems.Add(report);
                }
            }

            return laborReportDataItems;
        }

        /// <summary>
        /// Builds final parts through the same service the final parts view uses: it first expands
        /// the list, then turns it into report rows. The optional override is applied last.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<FinalPartsReportDataItem> GetFinalParts()
        {
            if (_appService.JobDataCache == null)
            {
                throw new InvalidOperationException("JobDataCache is null");
            }
            // Build the expanded list of final parts using the same service
            // used by the Drop Final view.
            var expandedParts = _finalPartsService.CreateFinalPartsList(_appService.JobDataCache);

            // Convert the expanded list into the report-friendly data items
            var reportData = _finalPartsService.PrepareReportData(_appService.JobDataCache, expandedParts);

            // Extra specialized sorting hook for arbitrary summary grids
            if (FinalPartsSortAndFilterOverride != null)
            {
                // The override also shapes what CalculateDroppedMiscPartPerElevation sees, since
                // that method calls this one.
                reportData = FinalPartsSortAndFilterOverride(reportData).ToList();
            }

            return reportData;
        }

        /// <summary>
        /// One row per miscellaneous charge in the job's markup summary; a job without a summary
        /// gives an empty list.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<MiscChargeReportDataItem> GetMiscCharges()
        {
            if (_appService.Job == null)
            {
                throw new InvalidOperationException("Job is null");
            }

            if (_appService.Job.MarkupSummary == null)
            {
                return new List<MiscChargeReportDataItem>();
            }

            var miscChargeReportDataItems = new List<MiscChargeReportDataItem>();
            // Name and price go across unchanged and in the summary's order.
            foreach (var miscCharge in _appService.Job.MarkupSummary.MiscellaneousCharges)
            {
                var item = new MiscChargeReportDataItem(miscCharge.Name, miscCharge.Price);
                miscChargeReportDataItems.Add(item);
            }

            return miscChargeReportDataItems;
        }

        /// <summary>
        /// One row per markup adjustment line, with its category as text. No summary or no lines
        /// give an empty list.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<MarkupAdjustmentReportDataItem> GetMarkupAdjustments()
        {
            if (_appService.Job == null)
            {
                throw new InvalidOperationException("Job is null");
            }

            var adjustmentLines = _appService.Job.MarkupSummary?.AdjustmentLines;
            if (adjustmentLines == null)
            {
                return new List<MarkupAdjustmentReportDataItem>();
            }

            var rows = new List<MarkupAdjustmentReportDataItem>();
            foreach (var line in adjustmentLines)
            {
                // Skips null lines and lines with both a blank name and a zero amount; a blank
                // name with amount 5, or a name with amount 0, is still listed.
                if (line == null || (string.IsNullOrWhiteSpace(line.Name) && line.Amount == 0m)) continue;
                rows.Add(new MarkupAdjustmentReportDataItem(line.Name, line.Amount, line.Category.ToString()));
            }
            return rows;
        }

        // The two markup sheet GetData methods share BuildMarkupSheet for the job/settings load,
        // toggle overrides and calculation; the builders only assemble the document.

        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        // The markup toggles (DoNotTaxMarkupAmount / DoNotMarkupSurchargeAmount) are query parameters.
        // When supplied they override the job's saved MarkupSummary for this print without touching job data.
        public List<MarkupSheetDocument> GetContractorMarkupSheet(
            bool? doNotTaxMarkupAmount = null, bool? doNotMarkupSurchargeAmount = null) =>
            BuildMarkupSheet(doNotTaxMarkupAmount, doNotMarkupSurchargeAmount,
                             MarkupSheetBuilder.BuildContractor);

        /// <summary>
        /// Customer version of the markup sheet; it shares the job check, toggle handling and
        /// calculation with the contractor version and differs only in the document builder.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        // Passed Through query
        public List<MarkupSheetDocument> GetCustomerMarkupSheet(
            bool? doNotTaxMarkupAmount = null, bool? doNotMarkupSurchargeAmount = null) =>
            BuildMarkupSheet(doNotTaxMarkupAmount, doNotMarkupSurchargeAmount,
                             MarkupSheetBuilder.BuildCustomer);

        // Shared plumbing for the two markup sheet GetData methods: validate the job, apply the
        // per-print markup toggles, build the inputs, run the calculation, then hand the finished
        // figures to the supplied document builder. Returns an empty list when there's nothing
        // to show yet so the report renders blank rather than fabricating numbers.
        private List<MarkupSheetDocument> BuildMarkupSheet(
            bool? doNotTaxMarkupAmount, bool? doNotMarkupSurchargeAmount,
            Func<string, MarkupSummary, MarkupCalculationResult, FendeVio.Reports.Data.Markup.IMarkupCalculator, MarkupSheetDocument> build)
        {
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            var jobCache = _appService.JobDataCache ?? throw new InvalidOperationException("JobCache is null");

            var summary = job.MarkupSummary;
            if (summary == null || job.LaborConfiguration == null)
                return new List<MarkupSheetDocument>(); // nothing to show yet

            // Toggle overrides run on a COPY of the summary so the job's saved markup settings
            // are never mutated by a preview. Only substitutes when at least one toggle was
            // actually supplied; otherwise the unmodified summary is used.
            if (doNotTaxMarkupAmount.HasValue || doNotMarkupSurchargeAmount.HasValue)
            {
                summary = summary.DeepCopy();
                MarkupReportToggles.Apply(summary, doNotTaxMarkupAmount, doNotMarkupSurchargeAmount);
            }

            // Inputs are built from the possibly copied summary, so a toggle override reaches both
            // the inputs and the calculation.
            var inputs = _markupInputBuilder.BuildInputs(job, jobCache, summary);
            var result = _markupCalculator.Calculate(summary, inputs);
            // The builder gets the job name, the summary used and the result, so the sheet matches
            // the figures just calculated.
            return new List<MarkupSheetDocument> { build(job.Name, summary, result, _markupCalculator) };
        }

        /// <summary>
        /// A single job summary row: job and quote text from the job and summary, plus cost,
        /// surcharge, markup and tax figures from the markup calculation. Without a markup summary
        /// or labor configuration it returns an empty list. Toggles override the summary on a copy,
        /// as for the markup sheets.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<JobReportDataItem> GetJobSummaryData(
            bool? doNotTaxMarkupAmount = null, bool? doNotMarkupSurchargeAmount = null,
            bool? showMarkupValues = null)
        {
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            var jobCache = _appService.JobDataCache ?? throw new InvalidOperationException("JobCache is null");

            var summary = job.MarkupSummary;
            if (summary == null)
            {
                return new List<JobReportDataItem>();
            }

            if (job.LaborConfiguration == null)
            {
                return new List<JobReportDataItem>(); // no labor configuration created
            }

            if (doNotTaxMarkupAmount.HasValue || doNotMarkupSurchargeAmount.HasValue)
            {
                summary = summary.DeepCopy();
                MarkupReportToggles.Apply(summary, doNotTaxMarkupAmount, doNotMarkupSurchargeAmount);
            }

            var inputs = _markupInputBuilder.BuildInputs(job, jobCache, summary);
            var result = _markupCalculator.Calculate(summary, inputs);
            // Sell lines are used only when showMarkupValues is true; null or false keep the raw
            // cost figures.
            var sell = showMarkupValues == true ? FinalSummarySellLines.From(result) : null;

            // AllLabor is the raw labor cost; LaborMarkup/LaborTax are the add-ons.
            var reportDataItem = new JobReportDataItem
            {
                JobName = job.Name,
                JobStatus = job.Status,
                JobFinishName = job.FinishName,
                VendorName = job.VendorName,
                JobNotes = job.Notes,
                Notes = summary.Notes,
                Address = summary.Address,
                Phone = summary.Phone,
                BidDate = summary.BidDate,
                Exclusions = summary.Exclusions,
                SectionsBid = summary.SectionsBid,
                PaymentDueBy = summary.PaymentDueBy,
                ValidUntil = summary.ValidUntil,
                WorkEndDate = summary.EndDate,
                WorkStartDate = summary.StartDate,

                // Sell values win when markup values are shown.
                StockMaterialCost = sell?.Stock ?? result.StockMaterial,
                StockSurcharge = result.StockSurcharge,
                StockMarkup = result.StockMarkup,

                EntranceMaterialCost = sell?.Entrance ?? result.EntrancesMaterial,
                EntranceSurcharge = result.EntrancesSurcharge,
                EntrancesMarkup = result.EntrancesMarkup,

                MiscMaterialCost = sell?.Misc ?? result.MiscMaterial,
                MiscMaterialSurcharge = result.MiscSurcharge,
                MiscMaterialMarkup = result.MiscMarkup,

                GlassMaterialCost = sell?.Glass ?? result.GlassMaterial,

                AllFramingMaterial = result.TotalMetal,
                FramingSurcharge = result.MetalSurcharge,
                FramingMarkup = result.MetalAndMiscMarkup,

                GlassSurcharge = result.GlassSurcharge,
                GlassMarkup = result.GlassMarkup,

                MaterialTax = result.MaterialTax,

                AllLabor = sell?.Labor ?? result.JobLabor,
                LaborMarkup = result.LaborMarkup,
                LaborTax = result.LaborTax,

                MiscChargesMarkup = result.OutsideMarkup,
                MiscChargesTax = result.OutsideTax,

                FramingMarkupRate = summary.MetalAndMiscMarkupRate,
                FramingSurchargeRate = summary.MetalSurchargeRate,

                GlassMarkupRate = summary.GlassMarkupRate,
                GlassSurchargeRate = summary.GlassSurchargeRate,

                LaborMarkupRate = summary.LaborMarkupRate,
                LaborTaxRate = summary.LaborTaxRate,

                MaterialTaxRate = summary.MaterialTaxRate,

                MiscChargesCost = result.OutsideCosts,
                MiscChargesTaxRate = summary.OutsideCostsTaxRate,
                MiscChargesMarkupRate = summary.OutsideCostsMarkupRate,

                Fabrication = sell?.Fabrication ?? result.Fabrication,
                Installation = sell?.Installation ?? result.Installation,
                Glazing = sell?.Glazing ?? result.Glazing,
                MiscLabor = sell?.MiscLabor ?? result.MiscLabor,

                FabricationMarkup = result.FabricationMarkup,
                InstallationMarkup = result.InstallationMarkup,
                GlazingMarkup = result.GlazingMarkup,
                MiscLaborMarkup = result.MiscLaborMarkup,

                CustomerPhone = summary.ContractorPhone,
                CustomerEmail = summary.ContractorEmail,
                CustomerName = summary.ContractorName,
                CustomerCompanyName = summary.ContractorCompanyName,
                CustomerAddress = summary.ContractorAddress,
                EstimatorName = job.Estimator,
                CompanyName = job.CompanyName,
                EstimatorEmail = job.Email,
                QuoteString = summary.QuoteString,
                MarkupIsTaxed = summary.MarkupIsTaxed ?? true,
                SurchargesAreMarkedUp = summary.SurchargesAreMarkedUp ?? true,

                Perimeter = summary.Perimeter,
                Area = summary.Area,
                CostPerSquareFoot = summary.CostPerSquareFoot,
                PricePerSquareFoot = summary.PricePerSquareFoot,
                IncludeAreaMetrics = summary.IncludeAreaMetrics,
                IncludeMarkupAndSurchargeTotals = summary.IncludeMarkupAndSurchargeTotals
            };

            // Always exactly one row once a summary and labor configuration exist.
            return new List<JobReportDataItem> { reportDataItem };
        }

        /// <summary>
        /// One row per generated operable window of each filtered elevation, in elevation order,
        /// with its glass description and label when it has a glass product.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<OperableWindowReportDataItem> GetOperableWindows()
        {
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            var jobCache = _appService.JobDataCache ?? throw new InvalidOperationException("JobCache is null");

            var allOperableWindows = new List<OperableWindowReportDataItem>();

            var orderedElevations = GetElevationSet();

            foreach (var elevationOrder in orderedElevations)
            {
                var elevation = elevationOrder.Elevation;
                // A filtered elevation without a cache entry throws, as in GetLabor.
                if (!jobCache.Elevations.TryGetValue(elevation.Id, out var elevationCache))
                {
                    throw new NullReferenceException(
                        $"Elevation data cache missing for elevation '{elevation.Code}'. " +
                        $"The elevation may contain errors or another issue prevented it from generating.");
                }

                var windows = elevationCache.GeneratedOperableWindows
                    .Select(ow => new OperableWindowReportDataItem(
                        ow.Description,
                        ow.Label,
                        ow.Width,
                        ow.Height,
                        ow.Quantity,
                        elevationCache.ElevationId,
                        elevationCache.Model.Code,       // ElevationMark
                        elevationCache.Model.Name,        // ElevationDescription
                        ow.GlassProduct?.Description,     // Glass description if available
                        ow.GlassProduct?.ShowLabel,       // Glass label
                        ow.GlassType));                   // Resolved glass type name

                // Windows keep the order the cache generated them in within each elevation.
                allOperableWindows.AddRange(windows);
            }

            return allOperableWindows;
        }

        /// <summary>
        /// Returns the list of elevations to consider for reports based on the current filter.
        /// </summary>
        private List<ElevationOrder> GetElevationSet()
        {
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");

            // Build the ordered list once so all reports that use it stay consistent.
            var allElevations = job.Elevations;
            var orderedElevations = new List<ElevationOrder>();
            // Positions are 1-based and assigned before filtering, so filtering to only the third
            // elevation still gives it SortOrder 3.
            for (int i = 0; i < allElevations.Count; i++)
            {
                var elev = allElevations[i];
                orderedElevations.Add(new ElevationOrder { Elevation = elev, SortOrder = i + 1 });
            }
            // A null or empty filter means every elevation.
            if (ElevationFilter == null || ElevationFilter.Count == 0)
            {
                return orderedElevations;
            }

            // Keeps job order; filter ids not found in the job are ignored.
            return orderedElevations.Where(e => ElevationFilter.Contains(e.Elevation.Id)).ToList();
        }

        /// <summary>
        /// One label per optimized cut, with rake drop and miter text and up to 5 small or 11 large
        /// configurable fields. The optional override runs next, and a legend label may be put in
        /// front. Throws when the job, vendor, cache or stock list is missing.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<LabelReportDataItem> GetLabelData()
        {
            var job = _appService.Job;
            var jobCache = _appService.JobDataCache;

            if (job == null)
            {
                throw new InvalidOperationException("Job is null");
            }
            if (job.Vendor == null)
            {
                throw new InvalidOperationException("Job.Vendor is null");
            }
            if (jobCache == null)
            {
                throw new InvalidOperationException("JobCache is null");
            }
            if (jobCache.StockList == null)
            {
                throw new InvalidOperationException("StockList has not been populated.");
            }

            // Label layout comes from the roaming user settings; the size chooses which field set
            // is filled.
            var LabelConfig = _userSettingsService.RoamingUserSettings.ReportSettings.LabelReportSettings;

            bool isSmall = LabelConfig.SelectedSize == LabelSize.Small;
            // Units follow the user's drawing settings here, not the vendor's metric flag used by
            // the glass rows.
            bool isMetric = _userSettingsService.RoamingUserSettings.GetDrawingSettings().IsMetric;
            string fractionalFormat = "Fractional";

            var vendor = job.Vendor;
            var jobName = job.Name;
            

            var reportDataItems = new List<LabelReportDataItem>();
            foreach (var stockAndCutContext in IterateStockCuts())
            {
                string? rakeDropText = null;
                // A null or zero rake drop leaves the text null; otherwise it is the formatted
                // amount with a leading "+".
                if ((stockAndCutContext.Cut.RakeDropAdded ?? 0) != 0)
                {
                    rakeDropText = "+" + MeasurementFormatters.FormatMeasurement(stockAndCutContext.Cut.RakeDropAdded!.Value, isMetric, fractionalFormat);
                }

                string? miterAngleText = null;
                // Shows both miter ends, with "--" for a blank end; for example "45" and a blank
                // end give "45 / --". Both blank leave the text null.
                if (!string.IsNullOrWhiteSpace(stockAndCutContext.Cut.End1MiterAngleText) || !string.IsNullOrWhiteSpace(stockAndCutContext.Cut.End2MiterAngleText))
                {
                    var end1 = string.IsNullOrWhiteSpace(stockAndCutContext.Cut.End1MiterAngleText) ? "--" : stockAndCutContext.Cut.End1MiterAngleText;
                    var end2 = string.IsNullOrWhiteSpace(stockAndCutContext.Cut.End2MiterAngleText) ? "--" : stockAndCutContext.Cut.End2MiterAngleText;
                    miterAngleText = $"{end1} / {end2}";
                }

                // The code argument joins stock and cut numbers; for example, stock 3 and cut 2
                // give "V3#2".
                var item = new LabelReportDataItem(
                    stockAndCutContext.Part.PartNumber,
                    stockAndCutContext.Part.DisplayPartNumber!,
                    Part.ComputeFullPartNumber(vendor.PartSuffixStyle, stockAndCutContext.Part, stockAndCutContext.Finish.PartSuffix),
                    stockAndCutContext.Part.Description!,
                    stockAndCutContext.Cut.Length,
                    stockAndCutContext.Cut.ShowLabel ?? stockAndCutContext.Cut.Label,
                    stockAndCutContext.Cut.AssemblyType.ToString(),
                    stockAndCutContext.Elevation?.Code,
                    stockAndCutContext.Elevation?.Name,
                    stockAndCutContext.Finish.Name,
                    stockAndCutContext.Stock.StockNumber,
                    stockAndCutContext.Stock.StockNumberOf,
                    jobName,
                    $"V{stockAndCutContext.Stock.StockNumber}#{stockAndCutContext.Cut.CutNumber}",
                    stockAndCutContext.Cut.CutNumber,
                    rakeDropText,
                    miterAngleText
                );

                // Small labels fill fields 1–5 and large labels fields 1–11 from the matching
                // settings.
                if (isSmall)
                {
                    LabelFieldHelper.PopulateLabelField(item, 1, LabelConfig.SmallField1, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 2, LabelConfig.SmallField2, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 3, LabelConfig.SmallField3, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 4, LabelConfig.SmallField4, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 5, LabelConfig.SmallField5, isMetric, fractionalFormat);
                }
                else
                {
                    LabelFieldHelper.PopulateLabelField(item, 1, LabelConfig.LargeField1, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 2, LabelConfig.LargeField2, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 3, LabelConfig.LargeField3, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 4, LabelConfig.LargeField4, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 5, LabelConfig.LargeField5, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 6, LabelConfig.LargeField6, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 7, LabelConfig.LargeField7, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 8, LabelConfig.LargeField8, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 9, LabelConfig.LargeField9, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 10, LabelConfig.LargeField10, isMetric, fractionalFormat);
                    LabelFieldHelper.PopulateLabelField(item, 11, LabelConfig.LargeField11, isMetric, fractionalFormat);
                }

                reportDataItems.Add(item);
            }

            // Extra specialized sorting hook for arbitrary summary grids
            if (LabelSortAndFilterOverride != null)
            {
                // The override runs before the legend is added, so the legend label is never
                // sorted or removed by it.
                reportDataItems = LabelSortAndFilterOverride(reportDataItems).ToList();
            }

            var itemsToReturn = new List<LabelReportDataItem>();
            
            // The legend, when enabled, is always the first label.
            if (LabelConfig.PrintLabelLegend)
            {
                itemsToReturn.Add(LabelFieldHelper.CreateLegendLabel(LabelConfig, isSmall, job.Name));
            }
            
            itemsToReturn.AddRange(reportDataItems);

            return itemsToReturn;
        }

        /// <summary>
        /// Lazily yields one context per cut on every stock row, with the resolved part, finish,
        /// priced part finish, stock row and elevation. Stock rows are grouped by part, length and
        /// finish so each combination is resolved once. It does no job or cache checks of its own,
        /// so callers check first. Unknown parts, finishes, unsupported finishes and unknown
        /// elevations throw as rows are reached.
        /// </summary>
        private IEnumerable<CutIterationContext> IterateStockCuts()
        {
            var job = _appService.Job;
            var jobCache = _appService.JobDataCache;

            // Duplicate ids or part numbers throw here; an unknown part number throws at the
            // indexer below.
            var partsByPartNumber = job.Parts.ToDictionary(p => p.PartNumber);
            var elevationsById = job.Elevations.ToDictionary(e => e.Id);
            var finishesById = job.Finishes.ToDictionary(f => f.Id);
            var groupedStockList =
                jobCache.StockList
                    .GroupBy(s => new
                    {
                        s.PartNumber,
                        s.Length,
                        s.FinishId,
                    });

            foreach (var stockGroup in groupedStockList)
            {
                var firstStockRow = stockGroup.First();
                var assignedPart = partsByPartNumber[stockGroup.Key.PartNumber];
                Finish assignedFinish;
                PartFinish assignedPartFinish;
                // A stock without a finish gets a placeholder finish with an empty name and a
                // zero-priced part finish, so it is still listed.
                if (stockGroup.Key.FinishId == null)
                {
                    var overridePartFinish =
                        new PartFinish(null)
                        {
                            Price = 0,
                        };

                    assignedPartFinish = overridePartFinish;
                    assignedFinish = new Finish(null, null, "");
                }
                else
                {

                    // A finish id not defined in the job throws, naming the stock's finish.
                    if (!finishesById.TryGetValue(stockGroup.Key.FinishId, out var stockFinish))
                    {
                        throw new Exception($"The stock was assigned the finish '{firstStockRow.FinishName}' but the finish does not appear to be defined in the job.");
                    }

                    assignedFinish = stockFinish;
                    // A part finish without a price means the part does not support that finish,
                    // which throws.
                    assignedPartFinish = PartSelectionHelpers.ResolvePricedFinish(assignedPart, assignedFinish);
                    if (assignedPartFinish.Price is null)
                    {
                        throw new Exception($"The stock was assigned the finish '{firstStockRow.FinishName}' for Part '{assignedPart.PartNumber}' but the part does not appear to support that finish.");
                    }
                }

                foreach (var stockRow in stockGroup)
                {
                    // The sort is applied to the stock row itself in the cache, each time the rows
                    // are iterated with LongestToShortest set.
                    if (this.CutOrder is CutsInOrder.LongestToShortest)
                    {
                        stockRow.PutCutsInOrderLongestToShortest();
                    }
                    foreach (var cut in stockRow.Pieces)
                    {
                        Elevation? assignedElevation = null;
                        // Cuts without an elevation id get a null elevation; an id not in the job
                        // throws.
                        if (cut.ElevationId is not null)
                        {
                            elevationsById.TryGetValue(cut.ElevationId, out assignedElevation);
                            if (assignedElevation is null)
                                throw new Exception($"The cut was assigned to Elevation '{cut.ElevationId}' but the elevation does not appear to be defined in the job.");
                        }

                        // One context per cut; yield return means nothing is resolved until a
                        // caller enumerates.
                        yield return new CutIterationContext(
                            assignedPart,
                            assignedFinish,
                            assignedPartFinish,
                            stockRow,
                            cut,
                            assignedElevation
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Everything a report needs about one cut, carried together so that part, finish and stock
        /// are resolved once per group.
        /// </summary>
        private record CutIterationContext(Part Part, Finish Finish, PartFinish PartFinish, StockListItem Stock, CutListItem Cut, Elevation? Elevation);

        /// <summary>
        /// One label per unit of each glass cut's quantity across filtered elevations; ad hoc glass
        /// is not included. Each label gets sizes, area, perimeter, cut text and up to 6 small or
        /// 12 large fields, and the legend is put in front when enabled.
        /// </summary>
        [System.ComponentModel.DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public List<GlassLabelReportDataItem> GetGlassLabelData()
        {
            var job = _appService.Job;
            var jobCache = _appService.JobDataCache;

            if (job == null)
            {
                throw new InvalidOperationException("Job is null");
            }
            if (job.Vendor == null)
            {
                throw new InvalidOperationException("Job.Vendor is null");
            }
            if (jobCache == null)
            {
                throw new InvalidOperationException("JobCache is null");
            }

            // Glass label layout and size come from the roaming user settings.
            var printSettings = _userSettingsService.RoamingUserSettings.ReportSettings.GlassLabelReportSettings;

            bool isSmall = printSettings.SelectedSize == LabelSize.Small;
            bool isMetric = _userSettingsService.RoamingUserSettings.GetDrawingSettings().IsMetric;
            string fractionalFormat = "Fractional";

            // Product and glass type lookups are built once per call; an unknown product id throws
            // at the indexer below.
            var glassTypes = job.GetGlassTypes();

            var glassProductsById = job.GlassProducts.ToDictionary(gp => gp.Id);
            var glassTypeNamesById = glassTypes.ToDictionary(gt => gt.Id, gt => gt.GlassTypeName);
            var elevations = _appService.JobDataCache.Elevations;

            var reportDataItems = new List<GlassLabelReportDataItem>();

            var orderedElevations = GetElevationSet();

            foreach (var elevationOrder in orderedElevations)
            {
                var elevationCache = elevations[elevationOrder.Elevation.Id];
                foreach (var glassCut in elevationCache.GlassCuts)
                {
                    var glassProduct = glassProductsById[glassCut.ProductId];
                    glassTypeNamesById.TryGetValue(glassProduct.GlassTypeId, out var glassTypeName);
                    if (glassTypeName == null)
                    {
                        glassTypeName = string.Empty;
                    }
                    // Same area rule as the glass report, converted with the user's unit setting
                    // rather than the vendor's.
                    var area = glassCut.GlassShapeArea / (isMetric ? 1000d * 1000d : 12 * 12);
                    // Quantity 3 gives three identical labels; a quantity of zero or less gives
                    // none.
                    for (int i = 0; i < glassCut.Quantity; i++)
                    {
                        // UnitedInches is the rounded width plus height for rectangles, for
                        // example 24 + 36 = 60, and null for special shapes.
                        GlassLabelReportDataItem item = new()
                        {
                            Description = glassProduct.Description,
                            LocationLabel = glassCut.Location,

                            UnitedInches = glassCut.IsSpecialShape
                                ? null
                                : MathEx.RoundToPrecision(glassCut.GlassCutDimension.Width, 4)
                                    + MathEx.RoundToPrecision(glassCut.GlassCutDimension.Height, 4),

                            Width = MathEx.RoundToPrecision(glassCut.GlassCutDimension.Width, 4),
                            Height = MathEx.RoundToPrecision(glassCut.GlassCutDimension.Height, 4),
                            ProductGlassTypeName = glassTypeName,
                            ProductLabel = glassProduct.ShowLabel,
                            Area = area,
                            IsSpecialShape = glassCut.IsSpecialShape,
                            ElevationMark = elevationCache.Mark,
                            JobName = job.Name,
                            LiteThickness = glassProduct.Thickness,
                        };

                        // Cut dimensions: rakes use their left and right heights, special shapes their side lengths.
                        double cutWidth = MathEx.RoundToPrecision(glassCut.GlassCutDimension.Width, 4);
                        double cutL, cutR;
                        // A rake dimension gives its left and right heights, a special shape its
                        // left and right lengths, and a rectangle the same height twice.
                        if (glassCut.GlassCutDimension is RakeDimension rake)
                        {
                            cutL = MathEx.RoundToPrecision(rake.Height, 4);
                            cutR = MathEx.RoundToPrecision(rake.RightHeight, 4);
                        }
                        else if (glassCut.IsSpecialShape)
                        {
                            cutL = MathEx.RoundToPrecision(glassCut.LeftLength, 4);
                            cutR = MathEx.RoundToPrecision(glassCut.RightLength, 4);
                        }
                        else
                        {
                            cutL = MathEx.RoundToPrecision(glassCut.GlassCutDimension.Height, 4);
                            cutR = cutL;
                        }
                        item.Width = cutWidth;
                        // Height is replaced by the left value, so a rake with heights 30 and 40
                        // shows 30.
                        item.Height = cutL;
                        // The formatter receives both sides and the width, using the user's units
                        // and the fractional format.
                        item.Cut = GlassLabelFieldHelper.FormatCut(cutL, cutR, cutWidth, isMetric, fractionalFormat);

                        // Without a contour, perimeter is 2W + 2H using the replaced height; for
                        // example, width 24 and left height 30 give 108.
                        item.Perimeter = glassCut.IsSpecialShape && glassCut.Contour != null
                            ? glassCut.Contour.Length()
                            : (item.Width * 2) + (item.Height * 2);

                        // Small labels fill fields 1–6 and large labels fields 1–12 from the
                        // matching settings.
                        if (isSmall)
                        {
                            GlassLabelFieldHelper.PopulateLabelField(item, 1, printSettings.SmallGlassField1, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 2, printSettings.SmallGlassField2, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 3, printSettings.SmallGlassField3, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 4, printSettings.SmallGlassField4, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 5, printSettings.SmallGlassField5, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 6, printSettings.SmallGlassField6, isMetric, fractionalFormat);
                        }
                        else
                        {
                            GlassLabelFieldHelper.PopulateLabelField(item, 1, printSettings.LargeGlassField1, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 2, printSettings.LargeGlassField2, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 3, printSettings.LargeGlassField3, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 4, printSettings.LargeGlassField4, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 5, printSettings.LargeGlassField5, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 6, printSettings.LargeGlassField6, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 7, printSettings.LargeGlassField7, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 8, printSettings.LargeGlassField8, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 9, printSettings.LargeGlassField9, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 10, printSettings.LargeGlassField10, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 11, printSettings.LargeGlassField11, isMetric, fractionalFormat);
                            GlassLabelFieldHelper.PopulateLabelField(item, 12, printSettings.LargeGlassField12, isMetric, fractionalFormat);
                        }

                        reportDataItems.Add(item);
                    }
                }
            }

            var itemsToReturn = new List<GlassLabelReportDataItem>();

            // The legend, when enabled, always comes first.
            if (printSettings.PrintLabelLegend)
            {
                itemsToReturn.Add(GlassLabelFieldHelper.CreateLegendLabel(printSettings, isSmall));
            }

            itemsToReturn.AddRange(reportDataItems);
            return itemsToReturn;
        }
    }
}
