/*
 * Builds, shows, prints and renders to PDF the job reports kept as packaged report files next to
 * the application, and stores each report's user options in roaming settings. A fixed table of
 * report definitions maps each report id to its portrait and landscape files. GetReportByFilePath
 * loads a file and then edits it in memory: it adds markup parameters, moves layout, and points
 * design-time data sources and sub-reports at the one injected report data source.
 * WithPreparedReportSource then sets per-report state on that shared data source, adds the
 * reserved parameters and hands the source to a viewer, PDF renderer or printer. It clears that
 * state in a finally block afterwards.
 */
using ValvoTec.Controls;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;
using System.IO;
using System.Text.Json;
using System.Windows;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.LocalCache;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Reports.Data;
using FendeVio.UI.Common.Helpers;
using FendeVio.UI.Main.Services;
using UserControl = System.Windows.Controls.UserControl;

namespace FendeVio.UI.Main.Reports
{
    public class ReportService : IReportService
    {

        private readonly IAppService _appService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly ILocalUserSettingsService _localUserSettingsService;
        private readonly IFendeVioReportDataSource _dataSource;
        private readonly INavigationTelemetryTracker _navigationTelemetryTracker;
        private readonly IElevationImageCacheService _elevationImageCacheService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IStoredResourceFileCache _storedResourceFileCache;

        /// <summary>
        /// Set once by LoadReportDefinitions in the constructor and never replaced;
        /// GetAllReportDefintions hands out this same list.
        /// </summary>
        private IReadOnlyList<ReportDefinition> ReportDefinitions;
        /// <summary>
        /// Keyed by the integer value of each definition's report id. Every public lookup goes
        /// through this dictionary, so an id missing from the table throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, ReportDefinition> ReportDefinitionsById;
        /// <summary>
        /// True only while WithPreparedReportSource awaits proposal image regeneration; the finally
        /// block there resets it even when regeneration throws.
        /// </summary>
        public bool IsRegeneratingProposalImages { get; private set; }
        /// <summary>
        /// Holds the status text published with ProposalImageStatusEvent while images regenerate;
        /// it returns to null together with the event published with a null payload.
        /// </summary>
        public string? ProposalImageStatusMessage { get; private set; }

        /// <summary>
        /// Optional reporting configuration. When set, it is passed to <see cref="Telerik.Reporting.Processing.ReportProcessor"/> when rendering to PDF.
        /// </summary>
        public IConfiguration? ReportingConfiguration { get; set; }

        /// <summary>
        /// Caches the results of GetSupportedReportOptionCount per report id for the life of the
        /// service. The fallback count of 1 is cached as well, so a report whose file failed to
        /// load once is not read again.
        /// </summary>
        private readonly ConcurrentDictionary<int, int> _supportedOptionCountsByReportId = new();

        public ReportService(
            IAppService appService,
            IUserSettingsService userSettingsService,
            ILocalUserSettingsService localUserSettingsService,
            IFendeVioReportDataSource dataSource,
            INavigationTelemetryTracker navigationTelemetryTracker,
            IElevationImageCacheService elevationImageCacheService,
            IEventAggregator eventAggregator,
            IStoredResourceFileCache storedResourceFileCache)
        {
            
            _appService = appService;
            _userSettingsService = userSettingsService;
            _localUserSettingsService = localUserSettingsService;
            _dataSource = dataSource;
            _navigationTelemetryTracker = navigationTelemetryTracker;
            _elevationImageCacheService = elevationImageCacheService;
            _storedResourceFileCache = storedResourceFileCache;
            // Must run before the next line, which builds the id lookup from the list this call
            // fills in.
            LoadReportDefinitions();

            // ToDictionary throws on a duplicate key, so two definitions must never share a report
            // id. Repeated display names, such as the two "Cut Labels" entries, are allowed
            // because their ids differ.
            ReportDefinitionsById = ReportDefinitions.ToDictionary(r => (int)r.ReportId);
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Tells the nullable analysis that the list field is assigned once this method returns, so
        /// the constructor may read it straight away.
        /// </summary>
        [MemberNotNull(nameof(ReportDefinitions))]
        private void LoadReportDefinitions()
        {
            // Each entry gives the report id, display name, elevation/export/print flags, portrait
            // file, optional landscape file and a final flag. Only Final Parts and Cut List have a
            // landscape file, so GetReport throws for landscape on any other report. Relative file
            // names are later resolved against the application base directory.
            ReportDefinitions = new List<ReportDefinition>
            {
                new (CalvobexReport.FinalParts, "Final Parts", IsElevationReport: false, CanExport: true, CanPrint: true, "FinalPartsReport.trdp", "FinalPartsReport-Landscape.trdp", true),
                new (CalvobexReport.FinalGlassReport, "Final Glass", IsElevationReport: false, CanExport: true, CanPrint: true, "FinalGlassReport.trdp", null, true),
                new (CalvobexReport.OptimizedCutListReport, "Cut List", IsElevationReport: false, CanExport: true, CanPrint: true, "OptimizedCutList.trdp", "OptimizedCutList-Landscape.trdp", true),
                new (CalvobexReport.LinealPartsReport, "Final Lineal Parts", IsElevationReport: false, CanExport: true, CanPrint: true, "LinealPartsReport2.trdp", null, true),
                new (CalvobexReport.LabelReportLarge, "Cut Labels", IsElevationReport: false, CanExport: true, CanPrint: true, "LabelReportLarge.trdp", null, false),
                new (CalvobexReport.LabelReportSmall, "Cut Labels", IsElevationReport: false, CanExport: true, CanPrint: true, "LabelReportSmall.trdp", null, false),
                new (CalvobexReport.LabelGlassReportLarge, "Glass Labels", IsElevationReport: false, CanExport: true, CanPrint: true, "LabelGlassReportLarge.trdp", null, false),
                new (CalvobexReport.LabelGlassReportSmall, "Glass Labels", IsElevationReport: false, CanExport: true, CanPrint: true, "LabelGlassReportSmall.trdp", null, false),
                new (CalvobexReport.GlassToOrderReport, "Glass Order", IsElevationReport: false, CanExport: true, CanPrint: true, "GlassToOrder.trdp", null, true),
                new (CalvobexReport.GlassQuoteReport, "Glass Quote Request", IsElevationReport: false, CanExport: false, CanPrint: true, "GlassQuote.trdp", null, true),
                new (CalvobexReport.CutsLinealReport, "Cuts Lineal", IsElevationReport: false, CanExport: true, CanPrint: true, "CutsLinealReport.trdp", null, false),
                new (CalvobexReport.FinalMetalRecapReport, "Final Metal Recap", IsElevationReport: false, CanExport: true, CanPrint: true, "FinalMetalRecapReport.trdp", null, true),
                new (CalvobexReport.FinalSummary, "Final Summary", IsElevationReport: false, CanExport: true, CanPrint: true, "FinalSummaryReport.trdp", null, true),
                new (CalvobexReport.OperableWindowReport, "Operable Window", IsElevationReport: false, CanExport: true, CanPrint: true, "OperableWindowReport.trdp", null, false),
                new (CalvobexReport.MarkupSummaryReport, "Markup Summary", IsElevationReport: false, CanExport: true, CanPrint: true, "ContractorMarkupReport.trdp", null, true),
                new (CalvobexReport.CustomerMarkupSummaryReport, "Customer Markup Summary", IsElevationReport: false, CanExport: false, CanPrint: true, "CustomerMarkupReport.trdp", null, true),
                new (CalvobexReport.LegacyMarkupSummaryReport, "Markup Summary (Legacy)", IsElevationReport: false, CanExport: false, CanPrint: true, "MarkupSummaryReport.trdp", null, true),
                new (CalvobexReport.LegacyCustomerMarkupSummaryReport, "Customer Markup Summary (Legacy)", IsElevationReport: false, CanExport: false, CanPrint: true, "CustomerMarkupSummaryReport.trdp", null, true),
                new (CalvobexReport.ProposalReport, "Proposal", IsElevationReport: false, CanExport: false, CanPrint: true, "ProposalReport.trdp", null, false),
                new (CalvobexReport.PartsPerElevation, "Elevation Parts", IsElevationReport: true, CanExport: true, CanPrint: true, "PartsPerElevationReport.trdp", null, true),
                new (CalvobexReport.GlassPerElevation, "Elevation Glass", IsElevationReport: true, CanExport: false, CanPrint: true, "GlassPerElevationReport.trdp", null, true),
                new (CalvobexReport.PerElevationSummariesReport, "Elevation Cost Summaries Report", IsElevationReport: true, CanExport: true, CanPrint: true, "CostPerElevationReport.trdp", null, true),
                new (CalvobexReport.LaborReport, "Elevation Labor Report", IsElevationReport: true, CanExport: true, CanPrint: true, "ElevationLaborReport.trdp", null, true)
            };

        }


        /// <summary>
        /// Chooses the portrait or landscape file from the definition and loads a freshly edited
        /// copy through GetReportByFilePath. It turns a missing orientation or a missing file into
        /// an exception that names the file.
        /// </summary>
        public Telerik.Reporting.ReportSource GetReport(CalvobexReport calvobexReport, bool isLandscape)
        {
            var reportDefinition = ReportDefinitionsById[(int)calvobexReport];

            string? reportFilePath;
            if(isLandscape)
            {
                // A null landscape path means the report has no landscape layout; the throw stops
                // a caller from quietly getting the portrait file instead.
                reportFilePath = reportDefinition.LandscapeFilePath ?? throw new Exception("Landscape report not found.");
            }
            else
            {
                reportFilePath = reportDefinition.PortraitFilePath ?? throw new Exception("Portrait report not found.");
            }

            // The path is resolved here only so that the error message below can show the full
            // location. GetReportByFilePath resolves it again, which changes nothing because
            // rooted paths are returned as they are.
            var resolvedReportFilePath = ResolveReportFilePath(reportFilePath);
            var reportSource = GetReportByFilePath(resolvedReportFilePath);
            // GetReportByFilePath returns null only when the file does not exist. A file that
            // exists but cannot be unpackaged throws inside it instead.
            if (reportSource == null)
            {
                throw new Exception($"CALVOBEX Report {reportFilePath} not found at '{resolvedReportFilePath}'. Reinstalling should resolve this issue.");
            }

            return reportSource;
        }

        /// <summary>
        /// Returns null for a missing file; otherwise loads a new report instance each time and
        /// edits it. Because the edits are never shared between calls, parameters added to one
        /// report do not leak into another.
        /// </summary>
        public Telerik.Reporting.ReportSource GetReportByFilePath(string filePath)
        {
            filePath = ResolveReportFilePath(filePath);
            if (!File.Exists(filePath))
            {
                return null;
            }

            // Sub-report URIs are relative to the folder of the parent report, so that folder is
            // kept and passed to each sub-report below.
            var directory = Path.GetDirectoryName(filePath);

            // One packager is reused for the main report and all of its sub-reports.
            var reportPackager = new Telerik.Reporting.ReportPackager();

            var report = LoadReport(reportPackager, filePath);

            if (report == null)
            {
                throw new Exception("Failed to load report '" + filePath + "'." );
            }

            // Each step below only adds what is missing. The markup steps must run before
            // EnsureJobSummaryDataParameters: AddMarkupDataParameter skips a name that already
            // exists, so the "= Null" defaults fill in only where no bound parameter was added
            // first.
            HideTheIsMetricReportParameter(report);
            EnsureMarkupCalculationParameters(report, filePath);
            EnsureFinalSummaryMarkupParameter(report, filePath);
            EnsureJobSummaryDataParameters(report);
            OverrideDesignTimeDataSourcesWithRuntimeDataSources(report);
            // Reads the current job's adjustment lines, so the table height matches the job at the
            // moment the report is built, not at a later render.
            PositionMarkupAdjustmentTable(report, filePath);

            // Scans only the items placed directly in each section for sub-reports.
            var subReports = report.Items.SelectMany(
                section => section.Items).OfType<Telerik.Reporting.SubReport>().ToList();


            foreach (var subReport in subReports)
            {
                // A null result means the sub-report's file was not found; the sub-report then
                // keeps the source it was loaded with.
                var instanceReportSource = GetSubReportInstanceWithDataSourceOverrides(directory, subReport, reportPackager);
                if (instanceReportSource != null)
                    subReport.ReportSource = instanceReportSource;
            }
            

            return new Telerik.Reporting.InstanceReportSource
            {
                ReportDocument = report
            };
        }

        /// <summary>
        /// Lists the user-editable parameters of a report. It loads the portrait file, or the
        /// landscape file when there is no portrait one, and adds the markup toggles first so they
        /// show up as options.
        /// </summary>
        public List<SupportedReportOption> GetSupportedReportOptions(int calvobexReport)
        {
            var reportDefinition = ReportDefinitionsById[calvobexReport];

            string filePath;
            if (reportDefinition.PortraitFilePath != null)
            {
                filePath = reportDefinition.PortraitFilePath;
            }
            else if (reportDefinition.LandscapeFilePath != null)
            {
                filePath = reportDefinition.LandscapeFilePath;
            }
            else
            {
                // Unreachable for the built-in table, where every definition has a portrait file.
                throw new Exception("Invalid report definition. ProtraitFilePath or LandscapeFilePath must not be null");
            }

            filePath = ResolveReportFilePath(filePath);

            var reportPackager = new Telerik.Reporting.ReportPackager();
            // There is no existence check here; a missing file makes File.OpenRead throw, and
            // GetSupportedReportOptionCount turns that into its fallback count.
            var report = LoadReport(reportPackager, filePath);

            EnsureMarkupCalculationParameters(report, filePath);
            EnsureFinalSummaryMarkupParameter(report, filePath);

            var supportedOptions = new List<SupportedReportOption>();
            foreach (var reportParameter in report.ReportParameters)
            {
                // These two values are always supplied from the job by WithPreparedReportSource,
                // so they are never offered to the user.
                if (reportParameter.Name == "IsMetric" || reportParameter.Name == "ByPackage")
                {
                    continue;
                }

                supportedOptions.Add(new SupportedReportOption(reportParameter, null));
            }

            return supportedOptions;
        }

        /// <summary>
        /// Counts the options a report shows: its listed parameters, plus one when both
        /// orientations exist. For example, Final Parts with 3 listed parameters gives 4. Any
        /// failure gives 1, and that value is cached too.
        /// </summary>
        public int GetSupportedReportOptionCount(int calvobexReport)
        {
            if (_supportedOptionCountsByReportId.TryGetValue(calvobexReport, out var cachedCount))
            {
                return cachedCount;
            }

            int count;
            try
            {
                var reportDefinition = ReportDefinitionsById[calvobexReport];
                var hasOrientationChoice = reportDefinition.PortraitFilePath != null && reportDefinition.LandscapeFilePath != null;
                count = GetSupportedReportOptions(calvobexReport).Count + (hasOrientationChoice ? 1 : 0);
            }
            catch
            {
                count = 1;
            }

            _supportedOptionCountsByReportId[calvobexReport] = count;
            return count;
        }

        /// <summary>
        /// Makes room in the detail section for the markup adjustments table to grow by one row for
        /// each adjustment line. The legacy customer summary hides those rows instead.
        /// </summary>
        private void PositionMarkupAdjustmentTable(Telerik.Reporting.Report report, string filePath)
        {
            if (IsCustomerMarkupSummary(filePath))
            {
                HideCustomerAdjustmentRows(report);
                return;
            }

            var detailSection = report.Items.OfType<Telerik.Reporting.DetailSection>().FirstOrDefault();
            if (detailSection == null)
            {
                return;
            }

            var adjustmentTable = detailSection.Items
                .OfType<Telerik.Reporting.Table>()
                .FirstOrDefault(t => t.Name == "markupAdjustmentsTable");
            if (adjustmentTable == null)
            {
                return;
            }

            // Counts only lines that have a name or a non-zero amount, so a job with only empty
            // lines hides the table just like a job with none.
            var rowCount = CountMarkupAdjustmentLines();
            if (rowCount == 0)
            {
                adjustmentTable.Visible = false;
                return;
            }

            // Defaults to one template row of 0.22 inch when the table body has no rows to
            // measure.
            var templateRowCount = 1;
            var rowHeightInches = 0.22;
            if (adjustmentTable.Body.Rows.Count > 0)
            {
                templateRowCount = adjustmentTable.Body.Rows.Count;
                rowHeightInches = adjustmentTable.Body.Rows[0].Height.ChangeType(Telerik.Reporting.Drawing.UnitType.Inch).Value;
            }

            var tableHeightInches = adjustmentTable.Size.Height.ChangeType(Telerik.Reporting.Drawing.UnitType.Inch).Value;
            // Worked example: a 0.5 inch table with 1 template row of 0.22 inch and 4 lines gives
            // 0.5 + 3 × 0.22 + 0.06 = 1.22 inch. The shift covers the table's own design height,
            // plus each extra row, plus a small gap.
            var delta = tableHeightInches + (Math.Max(0, rowCount - templateRowCount) * rowHeightInches) + 0.06;
            var tableTop = adjustmentTable.Location.Y.ChangeType(Telerik.Reporting.Drawing.UnitType.Inch).Value;

            // The table itself stays where it is; only the other items are moved down by the
            // delta.
            foreach (var item in detailSection.Items.OfType<Telerik.Reporting.ReportItem>())
            {
                if (ReferenceEquals(item, adjustmentTable))
                {
                    continue;
                }

                // Items whose top lies more than 0.001 inch above the table's top are left in
                // place. The tolerance makes an item level with the table move with the items
                // below it, even when rounding differs after unit conversion.
                if (item.Location.Y.ChangeType(Telerik.Reporting.Drawing.UnitType.Inch).Value + 0.001 < tableTop)
                {
                    continue;
                }

                var top = item.Location.Y.ChangeType(Telerik.Reporting.Drawing.UnitType.Inch).Value + delta;
                item.Location = new Telerik.Reporting.Drawing.PointU(
                    item.Location.X,
                    Telerik.Reporting.Drawing.Unit.Inch(top));
            }

            // The section grows by the same delta so that the moved items are not clipped at its
            // bottom edge.
            detailSection.Height = Telerik.Reporting.Drawing.Unit.Inch(
                detailSection.Height.ChangeType(Telerik.Reporting.Drawing.UnitType.Inch).Value + delta);
        }

        /// <summary>
        /// Matches only the legacy customer file name. CustomerMarkupReport.trdp does not match, so
        /// it goes through the table positioning instead.
        /// </summary>
        private static bool IsCustomerMarkupSummary(string filePath)
        {
            return string.Equals(Path.GetFileName(filePath), "CustomerMarkupSummaryReport.trdp", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hides the item named markupAdjustmentsTable, together with any data item in the sections
        /// whose object data source calls GetMarkupAdjustments. Every other item is left visible.
        /// </summary>
        private static void HideCustomerAdjustmentRows(Telerik.Reporting.Report report)
        {
            foreach (var item in report.Items.SelectMany(section => section.Items).OfType<Telerik.Reporting.ReportItem>())
            {
                if (item.Name != "markupAdjustmentsTable")
                {
                    if (item is not Telerik.Reporting.DataItem dataItem)
                    {
                        continue;
                    }

                    if (dataItem.DataSource is not Telerik.Reporting.ObjectDataSource dataSource || dataSource.DataMember != "GetMarkupAdjustments")
                    {
                        continue;
                    }
                }

                item.Visible = false;
            }
        }

        /// <summary>
        /// Returns 0 when there is no job, no markup summary or no adjustment list. Null entries
        /// are skipped rather than counted.
        /// </summary>
        private int CountMarkupAdjustmentLines()
        {
            var adjustmentLines = _appService.Job?.MarkupSummary?.AdjustmentLines;
            if (adjustmentLines == null)
            {
                return 0;
            }

            var rowCount = 0;
            foreach (var line in adjustmentLines)
            {
                if (line is null)
                {
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(line.Name)
                    || line.Amount != 0m)
                {
                    rowCount++;
                }
            }

            return rowCount;
        }

        /// <summary>
        /// For the four markup report files, adds two checkbox parameters and binds them to the
        /// markup calculation data sources. Other files are left unchanged.
        /// </summary>
        private void EnsureMarkupCalculationParameters(Telerik.Reporting.Report report, string filePath)
        {
            var fileName = Path.GetFileName(filePath);
            if (!IsMarkupReportFile(fileName))
            {
                return;
            }

            // Each toggle starts checked only when the job's summary explicitly says false. A
            // missing job or summary makes the comparison false, so both toggles then start
            // unchecked.
            var markupSummary = _appService.Job?.MarkupSummary;

            AddMarkupToggleParameter(
                report,
                "DoNotTaxMarkupAmount",
                "Do Not Tax Markup Amount",
                markupSummary?.MarkupIsTaxed == false);

            AddMarkupToggleParameter(
                report,
                "DoNotMarkupSurchargeAmount",
                "Do Not Markup Surcharge Amount",
                markupSummary?.SurchargesAreMarkedUp == false);

            // The data source arguments refer to the report parameters by expression, so changing
            // a toggle in the viewer changes what the data member receives.
            foreach (var dataSource in report.GetDataSources().OfType<Telerik.Reporting.ObjectDataSource>())
            {
                if (!IsMarkupCalculationMember(dataSource.DataMember))
                {
                    continue;
                }

                AddMarkupDataParameter(dataSource, "doNotTaxMarkupAmount", "= Parameters.DoNotTaxMarkupAmount.Value");
                AddMarkupDataParameter(dataSource, "doNotMarkupSurchargeAmount", "= Parameters.DoNotMarkupSurchargeAmount.Value");
            }
        }

        private static bool IsMarkupReportFile(string fileName)
        {
            return fileName.Equals("ContractorMarkupReport.trdp", StringComparison.OrdinalIgnoreCase)
                || fileName.Equals("CustomerMarkupReport.trdp", StringComparison.OrdinalIgnoreCase)
                || fileName.Equals("MarkupSummaryReport.trdp", StringComparison.OrdinalIgnoreCase)
                || fileName.Equals("CustomerMarkupSummaryReport.trdp", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsMarkupCalculationMember(string? dataMember)
        {
            return dataMember == "GetJobSummaryData"
                || dataMember == "GetContractorMarkupSheet"
                || dataMember == "GetCustomerMarkupSheet";
        }

        /// <summary>
        /// Adds an unchecked Show Markup Values toggle to the final summary report and passes its
        /// value to the GetJobSummaryData data source.
        /// </summary>
        private static void EnsureFinalSummaryMarkupParameter(Telerik.Reporting.Report report, string filePath)
        {
            if (!string.Equals(Path.GetFileName(filePath), "FinalSummaryReport.trdp", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            AddMarkupToggleParameter(
                report,
                "ShowMarkupValues",
                "Show Markup Values (report and CSV)",
                isChecked: false);

            foreach (var dataSource in report.GetDataSources().OfType<Telerik.Reporting.ObjectDataSource>())
            {
                if (dataSource.DataMember != "GetJobSummaryData")
                {
                    continue;
                }

                AddMarkupDataParameter(dataSource, "showMarkupValues", "= Parameters.ShowMarkupValues.Value");
            }
        }

        /// <summary>
        /// Gives every GetJobSummaryData data source all three nullable flags, defaulting to null.
        /// Names already bound by the markup steps are kept, because AddMarkupDataParameter does
        /// not overwrite them.
        /// </summary>
        private static void EnsureJobSummaryDataParameters(Telerik.Reporting.Report report)
        {
            foreach (var dataSource in report.GetDataSources().OfType<Telerik.Reporting.ObjectDataSource>())
            {
                if (dataSource.DataMember != "GetJobSummaryData")
                {
                    continue;
                }

                AddMarkupDataParameter(dataSource, "doNotTaxMarkupAmount", "= Null");
                AddMarkupDataParameter(dataSource, "doNotMarkupSurchargeAmount", "= Null");
                AddMarkupDataParameter(dataSource, "showMarkupValues", "= Null");
            }
        }

        /// <summary>
        /// Does nothing when the report file already defines a parameter with this name, so a value
        /// set in the report file always wins over the default here.
        /// </summary>
        private static void AddMarkupToggleParameter(Telerik.Reporting.Report report, string name, string text, bool isChecked)
        {
            if (report.ReportParameters.Contains(name))
            {
                return;
            }

            // The parameter is a visible, non-nullable boolean with auto refresh. Its default is
            // given as the report expression "=True" or "=False".
            report.ReportParameters.Add(new Telerik.Reporting.ReportParameter
            {
                Name = name,
                Text = text,
                Type = Telerik.Reporting.ReportParameterType.Boolean,
                Visible = true,
                AllowNull = false,
                AutoRefresh = true,
                Value = isChecked ? "=True" : "=False"
            });
        }

        /// <summary>
        /// Adds a bool? argument to the data source unless one with the same name exists; the first
        /// binding added always stays.
        /// </summary>
        private static void AddMarkupDataParameter(Telerik.Reporting.ObjectDataSource dataSource, string name, string expression)
        {
            if (dataSource.Parameters.Any(p => p.Name == name))
            {
                return;
            }

            dataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter(name, typeof(bool?), expression));
        }


        /// <summary>
        /// Lets the customer markup reports start from the contractor report's saved tax and
        /// surcharge toggles. It uses the matching contractor report's persisted options and copies
        /// only toggles the customer options do not already hold.
        /// </summary>
        private async Task CopyContractorMarkupToggles(CalvobexReport calvobexReport, ReportOptions options)
        {
            var contractorEquivalent = ContractorReportFor(calvobexReport);
            if (contractorEquivalent is not { } contractorReport)
            {
                return;
            }

            var contractorOptions = await GetReportPersistedOptionsOrEmpty((int)contractorReport);

            CopyMarkupToggleIfMissing(options, contractorOptions, "DoNotTaxMarkupAmount");
            CopyMarkupToggleIfMissing(options, contractorOptions, "DoNotMarkupSurchargeAmount");
        }

        /// <summary>
        /// Only the two customer markup reports have a contractor equivalent; every other report
        /// gets null, and no toggles are copied.
        /// </summary>
        private static CalvobexReport? ContractorReportFor(CalvobexReport calvobexReport)
        {
            if (calvobexReport == CalvobexReport.CustomerMarkupSummaryReport)
            {
                return CalvobexReport.MarkupSummaryReport;
            }

            if (calvobexReport == CalvobexReport.LegacyCustomerMarkupSummaryReport)
            {
                return CalvobexReport.LegacyMarkupSummaryReport;
            }

            return null;
        }

        /// <summary>
        /// A parameter already present in the target, even one holding a null value, is kept.
        /// Nothing is copied when the source has no parameter with this name.
        /// </summary>
        private static void CopyMarkupToggleIfMissing(ReportOptions target, ReportOptions source, string name)
        {
            if (target.CustomParameters[name] != null)
            {
                return;
            }

            var sourceParameter = source.CustomParameters[name];
            if (sourceParameter == null)
            {
                return;
            }

            target.CustomParameters.Add(new Telerik.Reporting.Parameter(name, sourceParameter.Value));
        }

        /// <summary>
        /// IsMetric is always supplied from the job's vendor, so it is hidden here to keep it out
        /// of the viewer's parameter area.
        /// </summary>
        private static void HideTheIsMetricReportParameter(Telerik.Reporting.Report report)
        {
            
            if (report.ReportParameters.Contains("IsMetric"))
            {
                report.ReportParameters["IsMetric"].Visible = false;
            }
            
        }


        
        /// <summary>
        /// Rooted paths pass through unchanged, while relative ones are joined to
        /// AppContext.BaseDirectory. For example, "ProposalReport.trdp" becomes that file inside
        /// the application folder.
        /// </summary>
        private static string ResolveReportFilePath(string filePath)
        {
            if (Path.IsPathRooted(filePath))
            {
                return filePath;
            }

            return Path.Combine(AppContext.BaseDirectory, filePath);
        }

        /// <summary>
        /// The file stream is disposed when this method returns. The unpackaged report is returned,
        /// so it must not depend on the stream staying open.
        /// </summary>
        private Telerik.Reporting.Report LoadReport(Telerik.Reporting.ReportPackager reportPackager, string filePath)
        {
            
            // Open a Telerik report (trdp) from a file
            using var fileStream = File.OpenRead(filePath);
            // Unpackage the report into an instance of the Telerik.Reporting.Report class
            return (Telerik.Reporting.Report)reportPackager.UnpackageDocument(fileStream);
        }

        /// <summary>
        /// Matches the design-time DataSource stored in JSON: <c>Namespace.Type, AssemblyName</c>, or full name only.
        /// Runtime files may use a shorter <see cref="Type.AssemblyQualifiedName"/>.
        /// </summary>
        private static bool IsDesignTimeFendeVioDataSourceName(string? qualifiedName, Type designTimeDataSource)
        {
            // Accepts the type's exact assembly-qualified name, or its full name alone, or its
            // full name followed by a comma and any assembly part. The comma stops a longer type
            // name that merely starts with the same text from matching.
            if (string.IsNullOrEmpty(qualifiedName))
            {
                return false;
            }

            if (qualifiedName.Equals(designTimeDataSource.AssemblyQualifiedName, StringComparison.Ordinal))
            {
                return true;
            }

            return qualifiedName.StartsWith(designTimeDataSource.FullName + ",", StringComparison.Ordinal)
                   || qualifiedName.Equals(designTimeDataSource.FullName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Swaps design-time data sources for the injected runtime instance. Every loaded report
        /// then reads the same object that WithPreparedReportSource configures before each render.
        /// </summary>
        private void OverrideDesignTimeDataSourcesWithRuntimeDataSources(Telerik.Reporting.Report report)
        {
            var designTimeDataSource = typeof(FendeVioDataSource);
            foreach (var dataSource in report.GetDataSources())
            {
                if (dataSource is not Telerik.Reporting.ObjectDataSource objectDataSource)
                {
                    continue;
                }

                // The design-time source may be stored as a Type or as a type name string. Both
                // forms are checked against FendeVioDataSource, and all other object data sources
                // are left alone.
                if (objectDataSource.DataSource is not Type dataSourceType)
                {
                    if (objectDataSource.DataSource is not string qualifiedName
                        || !IsDesignTimeFendeVioDataSourceName(qualifiedName, designTimeDataSource))
                    {
                        continue;
                    }
                }
                else if (dataSourceType != designTimeDataSource)
                {
                    continue;
                }

                objectDataSource.DataSource = _dataSource;
            }
        }

        /// <summary>
        /// Loads a file-based sub-report relative to the parent report's folder and gives it the
        /// same null defaults and data source swap as the main report. It returns null when the
        /// file is missing.
        /// </summary>
        public Telerik.Reporting.InstanceReportSource GetSubReportInstanceWithDataSourceOverrides(
            string directory,
            Telerik.Reporting.SubReport subReport,
            Telerik.Reporting.ReportPackager reportPackager
        )
        {

            if (subReport.ReportSource is Telerik.Reporting.UriReportSource uriReportSource)
            {
                // With no directory the URI is used as it stands and is resolved against the
                // current working directory.
                var fullFilePath = directory != null ? Path.Combine(directory, uriReportSource.Uri) : uriReportSource.Uri;
                if (!File.Exists(fullFilePath))
                {
                    return null;
                }

                var report = LoadReport(reportPackager, fullFilePath);
                
                // Sub-reports get only the null defaults; the markup toggles and the IsMetric
                // hiding are applied to the main report alone.
                EnsureJobSummaryDataParameters(report);
                OverrideDesignTimeDataSourcesWithRuntimeDataSources(report);

                var instanceSource = new Telerik.Reporting.InstanceReportSource
                {
                    ReportDocument = report
                };
                // Copies the URI source's parameter bindings so that values the parent passed to
                // the sub-report still arrive.
                instanceSource.Parameters.AddRange(uriReportSource.Parameters);
                return instanceSource;
            }

            // An instance source already holds a report object and is returned without the data
            // source swap.
            if (subReport.ReportSource is Telerik.Reporting.InstanceReportSource instanceReportSource)
            {
                return instanceReportSource;
            }

            // Any other report source type stops loading of the whole report.
            throw new Exception("Unhandled ReportSource type");
        }

        /// <summary>
        /// Opens the report with the user's saved options, including a saved _landscape choice.
        /// </summary>
        public async Task ShowReport(CalvobexReport calvobexReport)
        {
            var options = await GetReportPersistedOptionsOrEmpty((int)calvobexReport);
            await ShowReport(calvobexReport, options);
        }

        /// <summary>
        /// Uses the saved options but lets the caller set the orientation.
        /// </summary>
        public async Task ShowReport(CalvobexReport calvobexReport, bool landscape)
        {
            var options = await GetReportPersistedOptionsOrEmpty((int)calvobexReport);
            await ShowReport(calvobexReport, landscape, options);
        }

        public async Task ShowReport(CalvobexReport calvobexReport, ReportOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            // Only a boolean true picks landscape; a missing parameter, null, or a "true" string
            // gives portrait.
            var landscape = options.CustomParameters["_landscape"]?.Value is true;
            await ShowReport(calvobexReport, landscape, options);
        }

        /// <summary>
        /// Shows the prepared report in a modal viewer owned by the main window. Since ShowDialog
        /// blocks, the data source state is cleared only after the window closes.
        /// </summary>
        public async Task ShowReport(CalvobexReport calvobexReport, bool landscape, ReportOptions options)
        {
            await WithPreparedReportSource(calvobexReport, landscape, options, (reportSource, windowTitle) =>
            {
                new ReportViewerWindow(reportSource, windowTitle)
                {
                    Owner = Application.Current.MainWindow
                }.ShowDialog();
            });
        }

        /// <summary>
        /// Takes the orientation from the _landscape option in the same way as ShowReport.
        /// </summary>
        public Task<byte[]> RenderReportToPdf(CalvobexReport calvobexReport, ReportOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            var landscape = options.CustomParameters["_landscape"]?.Value is true;
            return RenderReportToPdf(calvobexReport, landscape, options);
        }

        /// <summary>
        /// The bytes are captured from inside the callback. They stay an empty array when rendering
        /// produces only no-page-content errors, so an empty report gives zero bytes rather than an
        /// exception.
        /// </summary>
        public async Task<byte[]> RenderReportToPdf(CalvobexReport calvobexReport, bool landscape, ReportOptions options)
        {
            var bytes = Array.Empty<byte>();
            await WithPreparedReportSource(calvobexReport, landscape, options, (reportSource, title) =>
            {
                var deviceInfo = new System.Collections.Hashtable();
                deviceInfo["Title"] = title;

                // Uses ReportingConfiguration when it has been set; otherwise the processor is
                // built with its default configuration.
                var result = (ReportingConfiguration != null
                        ? new Telerik.Reporting.Processing.ReportProcessor(ReportingConfiguration)
                        : new Telerik.Reporting.Processing.ReportProcessor()
                    ).RenderReport("PDF", reportSource, deviceInfo);

                if (IsNoPageContentOnly(result))
                {
                    return;
                }

                if (result.HasErrors)
                {
                    throw new Exception(
                        "PDF render failed: " + string.Join("; ",
                            result.Errors.Select(e => e.ToString())));
                }

                bytes = result.DocumentBytes ?? Array.Empty<byte>();
            });
            return bytes;
        }

        /// <summary>
        /// True only when there is at least one error and every error message contains one of the
        /// two no-page phrases. A single other error makes the caller throw.
        /// </summary>
        private static bool IsNoPageContentOnly(Telerik.Reporting.Processing.RenderingResult result)
        {
            return result.HasErrors && result.Errors.Cast<object>().All(e =>
            {
                var error = e?.ToString() ?? string.Empty;
                return error.IndexOf("No Page Content To Display", StringComparison.OrdinalIgnoreCase) >= 0
                    || error.IndexOf("no pages were generated", StringComparison.OrdinalIgnoreCase) >= 0;
            });
        }

        /// <summary>
        /// Takes the orientation from the _landscape option before printing.
        /// </summary>
        public Task PrintReport(CalvobexReport calvobexReport, ReportOptions options, string printerName)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            var landscape = options.CustomParameters["_landscape"]?.Value is true;
            return PrintReport(calvobexReport, landscape, options, printerName);
        }

        /// <summary>
        /// Needs a non-empty printer name and sends the report straight to that printer. It always
        /// uses the processor's default configuration, not ReportingConfiguration.
        /// </summary>
        public async Task PrintReport(CalvobexReport calvobexReport, bool landscape, ReportOptions options, string printerName)
        {
            if (string.IsNullOrEmpty(printerName)) throw new System.ArgumentException("Printer name is required.", nameof(printerName));
            await WithPreparedReportSource(calvobexReport, landscape, options, (reportSource, _) =>
            {
                var printerSettings = new System.Drawing.Printing.PrinterSettings { PrinterName = printerName };
                var reportProcessor = new Telerik.Reporting.Processing.ReportProcessor();
                reportProcessor.PrintReport(reportSource, printerSettings);
            });
        }

        /// <summary>
        /// Builds the report source with options, then invokes <paramref name="use"/> while it is still valid.
        /// Clears the data source's per-report state in a finally block.
        /// </summary>
        private async Task WithPreparedReportSource(CalvobexReport calvobexReport, bool landscape, ReportOptions options, Action<Telerik.Reporting.ReportSource, string> use)
        {
            try
            {
                // The null check sits inside the try, so the finally block still resets the data
                // source when it throws.
                if (options == null) throw new ArgumentNullException(nameof(options));
            
                
                // A job must be loaded; the parameters added further down read its vendor and
                // settings.
                var partListJob = _appService.Job ?? throw new InvalidOperationException("Job is null");

                // Runs before the parameters are built from the options, so that copied contractor
                // toggles reach the report.
                await CopyContractorMarkupToggles(calvobexReport, options);
                var reportSource = GetReport(calvobexReport, landscape);
                // Every loaded report points at this one data source. These fields describe the
                // report now being prepared and are cleared in finally, once the callback has used
                // the source.
                _dataSource.ElevationFilter = options.ElevationFilter;
                _dataSource.IsAGlassReportContext = IsGlassReport(calvobexReport);
                _dataSource.GenerateGlassMakeupImages = ReportNeedsGlassMakeupImages(calvobexReport);
                _dataSource.GenerateElevationImages = ReportNeedsElevationImages(calvobexReport);
                // Only the proposal report regenerates elevation images. Listeners get the status
                // message before regeneration and a null message afterwards, even when
                // regeneration fails.
                if (ReportNeedsElevationImages(calvobexReport)
                    && _appService.Job is { } jobForProposalImages
                    && _appService.JobDataCache is { } jobCacheForProposalImages)
                {
                    ProposalImageStatusMessage = "Regenerating proposal elevation images..";
                    IsRegeneratingProposalImages = true;
                    _eventAggregator
                        .GetEvent<JobFramingSystemsChangedEventArgs.ProposalImageStatusEvent>()
                        .Publish(ProposalImageStatusMessage);
                    try
                    {
                        // Resumes on the captured context, so the rest of the method, including
                        // the callback that may open a window, continues where it started.
                        await _elevationImageCacheService
                            .EnsureProposalImagesAsync(jobForProposalImages, jobCacheForProposalImages)
                            .ConfigureAwait(true);
                    }
                    catch (Exception)
                    {
                        // Proposal still works when images cannot be generated.
                    }
                    finally
                    {
                        IsRegeneratingProposalImages = false;
                        ProposalImageStatusMessage = null;
                        _eventAggregator
                            .GetEvent<JobFramingSystemsChangedEventArgs.ProposalImageStatusEvent>()
                            .Publish(null);
                    }
                }
                // Only Final Parts and Cut List load thumbnails. A failure leaves the data
                // source's thumbnail map unset, and the report renders without images.
                if (ReportNeedsPartThumbnails(calvobexReport)
                    && _appService.Job is { } jobForParts
                    && _appService.JobDataCache is { } jobDataCacheForParts)
                {
                    try
                    {
                        _dataSource.PartThumbnailImagesByKey = await LoadPartThumbnailsAsync(jobForParts, jobDataCacheForParts)
                            .ConfigureAwait(true);
                    }
                    catch (Exception)
                    {
                        // Reports still work when part thumbnails cannot be loaded.
                    }
                }
                // When a sort and filter override is given, the data source applies it. The
                // report's own sortings and filters are cleared only when its first report reads
                // GetFinalParts, so they do not sort or filter the rows a second time.
                if (options.FinalPartsSortAndFilterOverride != null)
                {
                    _dataSource.FinalPartsSortAndFilterOverride = options.FinalPartsSortAndFilterOverride;
                    if (reportSource is Telerik.Reporting.InstanceReportSource irs)
                    {
                        var rpt = irs.ReportDocument.Reports.First();
                        if (rpt.DataSource is Telerik.Reporting.ObjectDataSource ods && ods.DataMember == "GetFinalParts")
                        {
                            rpt.Sortings.Clear();
                            rpt.Filters.Clear();
                        }
                    }
                }

                // Same handling as above for the cut list, matched on the GetOptimizedCuts member.
                if (options.OptimizedCutSortAndFilterOverride != null)
                {
                    _dataSource.OptimizedCutSortAndFilterOverride = options.OptimizedCutSortAndFilterOverride;
                    if (reportSource is Telerik.Reporting.InstanceReportSource irs)
                    {
                        var rpt = irs.ReportDocument.Reports.First();
                        if (rpt.DataSource is Telerik.Reporting.ObjectDataSource ods && ods.DataMember == "GetOptimizedCuts")
                        {
                            rpt.Sortings.Clear();
                            rpt.Filters.Clear();
                        }
                    }
                }

                // Same handling for labels, matched on the GetLabelData member.
                if (options.LabelSortAndFilterOverride != null)
                {
                    _dataSource.LabelSortAndFilterOverride = options.LabelSortAndFilterOverride;
                    if (reportSource is Telerik.Reporting.InstanceReportSource irs)
                    {
                        var rpt = irs.ReportDocument.Reports.First();
                        if (rpt.DataSource is Telerik.Reporting.ObjectDataSource ods && ods.DataMember == "GetLabelData")
                        {
                            rpt.Sortings.Clear();
                            rpt.Filters.Clear();
                        }
                    }
                }

                // Reserved names are removed from the user options and then added back from the
                // job and the chosen orientation, so saved values can never override them.
                var reportParameters = options.ToParameters()
                    .Where(p => p.Name != "IsMetric" && p.Name != "ByPackage" && p.Name != "Landscape" && p.Name != "_landscape")
                    .ToList();

                reportParameters.Add(new Telerik.Reporting.Parameter("IsMetric", _appService.Job.Vendor.IsMetric));
                // ByPackage is the inverse of the job's unit pricing setting.
                reportParameters.Add(new Telerik.Reporting.Parameter("ByPackage", !_appService.Job.Settings.UseUnitPricing));
                reportParameters.Add(new Telerik.Reporting.Parameter("Landscape", landscape));

                // Fills in UnitFormat from the local fraction setting when the options have no
                // usable value for it.
                EnsureUnitFormatParameterIsSet(reportParameters);

                reportSource.Parameters.AddRange(reportParameters);

                // The title comes from the definition name, with " (Landscape)" appended. It
                // serves as the viewer title, the PDF title and the telemetry name.
                var title = ReportDefinitionsById[(int)calvobexReport].Name;
                if (landscape)
                    title += " (Landscape)";

                _navigationTelemetryTracker.TrackNavigation(title, "Report");
                use(reportSource, title);
            }
            finally
            {
                // Runs on success, failure and exceptions from the callback alike, so the next
                // report starts with no filter, no overrides and no thumbnails.
                _dataSource.ElevationFilter = null;
                _dataSource.IsAGlassReportContext = false;
                _dataSource.GenerateGlassMakeupImages = false;
                _dataSource.GenerateElevationImages = false;
                _dataSource.FinalPartsSortAndFilterOverride = null;
                _dataSource.OptimizedCutSortAndFilterOverride = null;
                _dataSource.LabelSortAndFilterOverride = null;
                _dataSource.PartThumbnailImagesByKey = null;
            }
        }

        /// <summary>
        /// Marks the data source as serving a glass report. Glass Per Elevation is included, but
        /// Glass Order and Glass Quote are not.
        /// </summary>
        private static bool IsGlassReport(CalvobexReport calvobexReport)
        {
            return calvobexReport is CalvobexReport.FinalGlassReport
                or CalvobexReport.LabelGlassReportLarge
                or CalvobexReport.LabelGlassReportSmall
                or CalvobexReport.GlassPerElevation;
        }

        /// <summary>
        /// Glass makeup images are generated only for the two glass label reports and Glass Per
        /// Elevation.
        /// </summary>
        private static bool ReportNeedsGlassMakeupImages(CalvobexReport calvobexReport)
        {
            return calvobexReport is CalvobexReport.LabelGlassReportLarge
                or CalvobexReport.LabelGlassReportSmall
                or CalvobexReport.GlassPerElevation;
        }

        private static bool ReportNeedsElevationImages(CalvobexReport calvobexReport)
        {
            return calvobexReport == CalvobexReport.ProposalReport;
        }

        private static bool ReportNeedsPartThumbnails(CalvobexReport calvobexReport)
        {
            return calvobexReport is CalvobexReport.FinalParts or CalvobexReport.OptimizedCutListReport;
        }

        /// <summary>
        /// Returns thumbnail bytes keyed by the thumbnail's string form, only for parts whose part
        /// number appears in the job's stock list. It returns an empty map when there is no stock
        /// list or no matching thumbnail.
        /// </summary>
        private async Task<Dictionary<string, byte[]>> LoadPartThumbnailsAsync(
            Job job,
            JobDataCache jobCache)
        {
            var result = new Dictionary<string, byte[]>(StringComparer.Ordinal);
            if (jobCache.StockList == null)
            {
                return result;
            }

            var partNumbersInUse = jobCache.StockList
                .Select(s => s.PartNumber)
                .ToHashSet(StringComparer.Ordinal);

            // Distinct uses the thumbnail type's own equality, so a thumbnail shared by several
            // parts is fetched once.
            var wrns = job.Parts
                .Where(p => partNumbersInUse.Contains(p.PartNumber) && p.Thumbnail is not null)
                .Select(p => p.Thumbnail!)
                .Distinct()
                .ToList();

            if (wrns.Count == 0)
            {
                return result;
            }

            // All thumbnails are fetched into the cache in one batch before each is read back one
            // at a time below.
            await _storedResourceFileCache
                .FetchBatchAndCacheAsync(wrns.Select(w => w.ToString()).ToList(), CancellationToken.None)
                .ConfigureAwait(false);

            foreach (var wrn in wrns)
            {
                var cached = await _storedResourceFileCache.TryGetAsync(wrn, CancellationToken.None).ConfigureAwait(false);
                var bytes = cached?.Data;
                // Entries the cache cannot return, or returns as zero-length data, are left out of
                // the map.
                if (bytes is { Length: > 0 })
                {
                    result[wrn.ToString()] = bytes;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs when UnitFormat is missing or null. A stored "Fraction", which is also the default
        /// when no setting exists, gives "Fractional", and any other stored value gives "Decimal".
        /// </summary>
        private void EnsureUnitFormatParameterIsSet(List<Telerik.Reporting.Parameter> reportParameters)
        {
            var unitParameter = reportParameters.FirstOrDefault(p => p.Name == "UnitFormat");
            if (unitParameter is null || unitParameter.Value is null)
            {
                var fractionSetting = (string)_localUserSettingsService.LoadLocalSetting("fractionSetting","Fraction");
                var unitFormatValue = fractionSetting == "Fraction" ? "Fractional" : "Decimal";
                reportParameters.Add(new Telerik.Reporting.Parameter("UnitFormat", unitFormatValue));
            }
        }

        public ReportDefinition GetReportDefinition(int calvobexReport)
        {
            return ReportDefinitionsById[calvobexReport];
        }

        public IEnumerable<ReportDefinition> GetAllReportDefintions()
        {
            return ReportDefinitions ;
        }

        /// <summary>
        /// Reads options only from the first report profile, keyed by the report id as a string. An
        /// id with no saved entry gives empty options, and IsMetric and ByPackage are always left
        /// out.
        /// </summary>
        public async Task<ReportOptions> GetReportPersistedOptionsOrEmpty(int reportId)
        {
            var settings = await GetRoamingSettingsWithReportProfiles();
            var map = settings.ReportProfiles![0].ParametersByReportId;

            var options = new ReportOptions();
            if (!map.TryGetValue(reportId.ToString(), out var parameters))
            {
                return options;
            }

            foreach (var p in parameters)
            {
                if (IsPeristableParameter(p.Name))
                {
                    options.CustomParameters.Add(p.Name, p.Value);
                }
            }

            return options;
        }

        /// <summary>
        /// Replaces the whole saved list for this report in the first profile, dropping null values
        /// and the two job-supplied names. Landscape and _landscape are kept, so the saved
        /// orientation is reused by ShowReport.
        /// </summary>
        public async Task SaveReportPersistedOptions(int reportId, ReportOptions options)
        {
            var parameters = options.CustomParameters
                .Where(x => IsPeristableParameter(x.Name) && x.Value != null)
                .Select(p => new FendeVio.Models.ReportParameter(p.Name, p.Value))
                .ToList();

            var settings = await GetRoamingSettingsWithReportProfiles();
            settings.ReportProfiles![0].ParametersByReportId[reportId.ToString()] = parameters;
            await _userSettingsService.SaveRoamingUserSettings(settings);
        }

        /// <summary>
        /// Makes sure at least one profile exists by adding a default one with an empty map. The
        /// other methods can then index profile 0 without a check; the added profile is stored only
        /// when SaveReportPersistedOptions saves the settings.
        /// </summary>
        private async Task<FendeVio.Models.RoamingUserSettings> GetRoamingSettingsWithReportProfiles()
        {
            var settings = await _userSettingsService.GetRoamingUserSettings();
            settings.ReportProfiles ??= new List<FendeVio.Models.ReportProfile>();
            if (settings.ReportProfiles.Count == 0)
            {
                settings.ReportProfiles.Add(new FendeVio.Models.ReportProfile("Default")
                {
                    IsDefault = true,
                    ParametersByReportId = new Dictionary<string, List<FendeVio.Models.ReportParameter>>()
                });
            }

            return settings;
        }

        /// <summary>
        /// Defines the persistable parameters that the uer can change
        /// while in the Report Viewer window.
        /// </summary>
        public static bool IsPeristableParameter(string name) => name != "IsMetric" && name != "ByPackage";

        /// <summary>
        /// Defines the parameters that are reserved for the report service and supported reports
        /// and cannot be changed by the user.
        /// </summary>
        public static bool IsReservedParameter(string name) =>
            name == "IsMetric" || name == "ByPackage" || name == "Landscape" || name == "_landscape";
    }
}
