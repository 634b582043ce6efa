/*
 * Turns editor menu actions into Prism commands that open dialogs, navigate views into the
 * documents region, show reports and export files for the open job. Each command property creates
 * its DelegateCommand on first read and keeps it in a backing field, so later reads return the
 * same instance. Commands with a CanExecute predicate need an open job and a job data cache, and
 * Prism re-checks that predicate when HasOpenJob raises a change. Most report handlers follow one
 * path: check the job state, let _reportReadinessService stop the action, then pass a report
 * identifier to _reportService. Handlers with a try block send exceptions to _errorLogger, and
 * some also show the message on the toaster.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Telerik.Reporting;
using FendeVio.Core;
using FendeVio.Core.FileRepository;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Services;
using FendeVio.Core.Processing;
using FendeVio.Core.Processing.GlassPartsTally;
using FendeVio.Core.Processing.Labor;
using FendeVio.Core.Processing.Tally;
using FendeVio.Core.Processing.WindowParts;
using FendeVio.Data.Services;
using FendeVio.Data.Services.LocalCache;
using FendeVio.Drawing;
using FendeVio.Drawing.Eyeshot.Rendering;
using FendeVio.Events;
using FendeVio.LocalCache;
using FendeVio.LocalCache.Services;
using FendeVio.Models;
using FendeVio.Models.SimpleTypes;
using FendeVio.Modules.Main.ARCHES_IXBEFEN_SPECIFIC;
using FendeVio.Modules.Main.Barcode;
using FendeVio.Modules.Main.IO;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Archives;
using FendeVio.Modules.Main.UI.Documents;
using FendeVio.Modules.Main.UI.Editor.BoltedSectionDialog;
using FendeVio.Modules.Main.UI.Editor.LaborPerElevation;
using FendeVio.Modules.Main.UI.Editor.LaborPerQuote;
using FendeVio.Modules.Main.UI.Editor.LinearPanelDialog;
using FendeVio.Modules.Main.UI.Editor.LinearPanelDialog.Models;
using FendeVio.Modules.Main.UI.Markup;
using FendeVio.Modules.Main.UI.Editor.ScreensDialog;
using FendeVio.Modules.Main.UI.Editor.StackedGlassRelationshipFeature;
using FendeVio.Modules.Main.UI.Editor.WindowWall;
using FendeVio.Modules.Main.UI.Geometry;
using FendeVio.Modules.Main.UI.Geometry.OperableWindows;
using FendeVio.Modules.Main.UI.Geometry.Tools;
using FendeVio.Modules.Main.UI.Labor.HardwareConstraintsDialog;
using FendeVio.Modules.Main.UI.Labor.Hub;
using FendeVio.Modules.Main.UI.MiscParts;
using FendeVio.Modules.Main.UI.PackagedUnit;
using FendeVio.Modules.Main.UI.Proposal;
using FendeVio.Modules.Main.UI.Takeoffs.GlassPartsTally;
using FendeVio.Modules.Main.UI.Takeoffs.WindowPartsTally;
using FendeVio.Modules.Main.UI.TakeoffUserBarcodes;
using FendeVio.Modules.Main.UI.TakeoffUserBarcodes.BarcodesCache;
using FendeVio.Modules.Main.UI.TakeoffUserUnitEdits;
using FendeVio.Modules.Main.UI.TakeoffUserUnitEdits.UserUnitEditCache;
using FendeVio.Modules.Main.UI.Tools.GlassPartsTally;
using FendeVio.Modules.Main.UI.Tools.StockList;
using FendeVio.Modules.Main.UI.Tools.WindowPartsTally;
using FendeVio.Modules.Main.Utilities;
using FendeVio.Processing;
using FendeVio.Processing.ProfileCatalog;
using FendeVio.Processing.TransomCouplingOpening;
using FendeVio.Processing.Util;
using FendeVio.Reports.Data;
using FendeVio.UI.Common;
using FendeVio.UI.Common.DxfViewer;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Prism.ADialog;
using FendeVio.UI.Common.Prism.Messages.Main;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.UserControls.DateSelector;
using FendeVio.UI.Common.Utils;
using FendeVio.UI.Main;
using FendeVio.UI.Main.AppModes;
using FendeVio.UI.Main.Drawing.ViewOptions.VisibilitySettings.JobSpecificFilters;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.Reports.Exports;
using FendeVio.UI.Main.Vendor;
using FendeVio.UI.Main.View;

namespace FendeVio.Modules.Main.UI.Editor
{
    public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
    {
        /// <summary>
        /// Exports the cached job data to a JSON file the user picks. It returns without a message
        /// when no data cache or job is loaded, or when the save dialog returns a null path. Only a
        /// completed export shows the success toast.
        /// </summary>
        private void ExportReportsToThirdPartyApp()
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    return;
                }

                if (_appService.Job == null)
                {
                    return;
                }

                // The save dialog gets the job name, the "ReportsExport" value and a JSON filter,
                // and starts in the cached save directory.
                string? selectedPath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                    _appService.Job.Name, 
                    "ReportsExport", 
                    "json files (*.json)|*.json|All files (*.*)|*.*", 
                    "json");

                if (selectedPath == null)
                {
                    return;
                }

                // A new export service is built on each call from the final parts and glass
                // services, so no export state is kept between runs.
                var exportService = new SmartBuilderExportService(
                    _finalPartsService, 
                    _finalGlassService);

                exportService.Export(selectedPath, _appService.JobDataCache);

                // The success toast gets the path and _fileService, which its open-file-location
                // action uses.
                Toaster.ShowSuccessfulExportWithOpenFileLocationAction(selectedPath, _fileService);
            }
            catch (Exception ex)
            {
                // Any failure, export errors included, is logged through Catch2 and not rethrown.
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Created on first read and cached in _markupCommand. It has no CanExecute predicate, so
        /// the command is always enabled and Markup checks Job itself.
        /// </summary>
        public DelegateCommand MarkupCommand => _markupCommand ?? (_markupCommand = new DelegateCommand(Markup));
        private void Markup()
        {
            try
            {
                // The page view is tracked before the job check, so it is recorded even when no
                // job is open.
                _telemetry.TrackPageView(Infrastructure.TrackedPages.MarkupTool.DescriptionAttr());
                if (Job != null)
                {
                    // The markup dialog gets one navigation parameter, under the "request" key,
                    // and it carries only the job's Id.
                    var parameters = new NavigationParameters { { "request", new MarkupViewModel.MarkupNavigationRequest(Job.Id) } };
                    WindowManager.ShowDialog(nameof(MarkupView), parameters);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }



        public DelegateCommand OpenStockItemsCommand => _openStockItemsCommand ?? (_openStockItemsCommand = new DelegateCommand(OpenStockItems));
        /// <summary>
        /// Tracks the page view, then navigates the documents region to the stock list. There is no
        /// try/catch here, so a navigation exception reaches the command's caller.
        /// </summary>
        private void OpenStockItems()
        {
            _telemetry.TrackPageView(Infrastructure.TrackedPages.StockList.DescriptionAttr());
            this.RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(StockListView));            
        }

                               
        /// <summary>
        /// Prism re-queries CanExecute when HasOpenJob raises a change. The JobDataCache part of
        /// the predicate is read at those moments and is not observed on its own.
        /// </summary>
        public DelegateCommand OpenOperableWindowListCommand => _openOperableWindowListCommand ?? (_openOperableWindowListCommand = new DelegateCommand(OpenJobOperableWindowList, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        private void OpenJobOperableWindowList()
        {
            try
            {
                // Navigation is by view name, so the view must be registered under
                // nameof(JobOperableWindowListView) for the request to resolve.
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(JobOperableWindowListView));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand OpenJobEntrancesCommand => _openJobEntrancesCommand ?? (_openJobEntrancesCommand = new DelegateCommand(OpenJobEntrances));
        /// <summary>
        /// This command has no CanExecute predicate. The null check on Job is its only guard, and
        /// with no job the call does nothing.
        /// </summary>
        private void OpenJobEntrances()
        {
            if (Job != null)
            {
                this.RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(JobEntrancesView));
            }
        }
        public DelegateCommand ElevationsOverviewCommand => _elevationsOverviewCommand ?? (_elevationsOverviewCommand = new DelegateCommand(OpenElevationsOverview, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        private void OpenElevationsOverview()
        {
            try
            {
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(ElevationsView));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }
        public DelegateCommand OpenJobLaborBreakdownCommand => _openJobLaborBreakdownCommand ?? (_openJobLaborBreakdownCommand = new DelegateCommand(OpenJobLaborBreakdown, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));

        private void OpenJobLaborBreakdown()
        {
            try
            {
                // LaborHubNavigation.Create builds parameters that open the labor hub on the
                // LaborBreakdown tab. OpenLaborConfigruations uses the same view with the
                // LaborRulesets tab.
                RegionManager.RequestNavigate(
                    RegionNames.DocumentsRegion,
                    nameof(LaborHubView),
                    LaborHubNavigation.Create(LaborHubTab.LaborBreakdown));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// The cut list, labor and other report commands below all share this CanExecute predicate
        /// and observe HasOpenJob.
        /// </summary>
        public DelegateCommand PrintCutListCommand => _printCutListCommand ?? (_printCutListCommand = new DelegateCommand(PrintCutListCommandAction, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        /// <summary>
        /// This handler is async void so it can be the DelegateCommand action. Its whole body sits
        /// inside try, so exceptions from the awaited settings calls are logged and do not escape.
        /// </summary>
        private async void PrintCutListCommandAction()
        {
            try
            {
                // A true result from JobHasErrorsPrompt stops the command before any setting is
                // read or any report is shown. The other report handlers use the same gate.
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                TeamWbpSettings teamSetting = await _userSettingsService.GetTeamWbpSettingsAsync();

                // The cut order is asked once per team. After a choice is saved,
                // CutOrderHasBeenSet stays true and later runs skip the prompt.
                if (!teamSetting.CutOrderHasBeenSet)
                {
                    bool? result = MessageDialog.CutsFromLongestOrShortestPrompt();
                    // A null answer leaves the team setting unset but still shows the report, so
                    // the prompt appears again next time. Example: an answer of true gives
                    // LongestToShortest, and false gives ShortestToLongest.
                    if (result != null)
                    {
                        teamSetting.CutOrder = result == true ? CutsInOrder.LongestToShortest : CutsInOrder.ShortestToLongest;
                        teamSetting.CutOrderHasBeenSet = true;
                        await _userSettingsService.UpdateTeamWbpSettingsAsync(teamSetting);
                        // Copies the new order onto the shared report data source, so the report
                        // shown below uses it at once.
                        _fendeVioReportDataSource.CutOrder = teamSetting.CutOrder;
                    }
                }

                _telemetry.TrackPageView(Infrastructure.TrackedPages.CutList.DescriptionAttr());

                // The null-conditional call means nothing is shown, and nothing is thrown, when
                // _reportService is null.
                _reportService?.ShowReport(CalvobexReport.OptimizedCutListReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand PrintLaborReportCommand => _printLaborReportCommand ?? (_printLaborReportCommand = new DelegateCommand(PrintLaborReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        /// <summary>
        /// There is no try/catch here, so an exception from the readiness check or the report
        /// service reaches the caller.
        /// </summary>
        private void PrintLaborReport()
        {
            if (_reportReadinessService.JobHasErrorsPrompt())
            {
                return;
            }

            // The page view is tracked only after the readiness check passes.
            _telemetry.TrackPageView(Infrastructure.TrackedPages.LaborReport.DescriptionAttr());
            _reportService.ShowReport(CalvobexReport.LaborReport);
        }
        public DelegateCommand CostPerElevationReportCommand => _costPerElevationReportCommand ?? (_costPerElevationReportCommand = new DelegateCommand(PrintCostPerElevationReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));

        private void PrintCostPerElevationReport()
        {
            try
            {
                // Throwing inside the try sends a missing data cache to the error logger. The
                // export handlers instead return quietly in the same case.
                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("JobDataCache is null");
                }

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                List<ElevationDataCache> elevations = new List<ElevationDataCache>();
                foreach (KeyValuePair<string, ElevationDataCache> entry in _appService.JobDataCache.Elevations)
                {
                    elevations.Add(entry.Value);
                }                
                
                // The per-elevation summaries report is shown only after the data cache check and
                // the readiness gate have both passed.
                this._reportService.ShowReport(CalvobexReport.PerElevationSummariesReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }



        public DelegateCommand PartsPerElevationReportCommand => _partsPerElevationReportCommand ?? (_partsPerElevationReportCommand = new DelegateCommand(PrintPartsPerElevationReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        /// <summary>
        /// This handler is async void because it awaits the persisted report options before showing
        /// the report.
        /// </summary>
        private async void PrintPartsPerElevationReport()
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("JobDataCache is null");
                }

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                List<ElevationDataCache> elevations = new List<ElevationDataCache>();
                foreach (KeyValuePair<string, ElevationDataCache> entry in _appService.JobDataCache.Elevations)
                {
                    elevations.Add(entry.Value);
                }

                // The options fetched with 11 are awaited inside the argument list, so ShowReport
                // runs only once they are loaded.
                _reportService.ShowReport(CalvobexReport.PartsPerElevation, await this._reportService.GetReportPersistedOptionsOrEmpty(11));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        public DelegateCommand FinalGlassReportCommand => _finalGlassReportCommand ?? (_finalGlassReportCommand = new DelegateCommand(PrintFinalGlassReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        private void PrintFinalGlassReport()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                // Shows the final glass report after the readiness gate. This handler adds no job
                // or cache check of its own.
                this._reportService.ShowReport(CalvobexReport.FinalGlassReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        public DelegateCommand GlassPerElevationReportCommand => _glassPerElevationReportCommand ?? (_glassPerElevationReportCommand = new DelegateCommand(PrintGlassPerElevationReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));

        private void PrintGlassPerElevationReport()
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("JobDataCache is null");
                }

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                List<ElevationDataCache> elevations = new List<ElevationDataCache>();
                foreach (KeyValuePair<string, ElevationDataCache> entry in _appService.JobDataCache.Elevations)
                {
                    elevations.Add(entry.Value);
                }

                // Runs the same null-cache throw and readiness gate as the other per-elevation
                // reports before showing the glass report.
                this._reportService.ShowReport(CalvobexReport.GlassPerElevation);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        public DelegateCommand GlassToOrderReportCommand => _glassToOrderReportCommand ?? (_glassToOrderReportCommand = new DelegateCommand(PrintGlassToOrderReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        private void PrintGlassToOrderReport()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                // The glass-to-order report uses the same pattern: the readiness gate first, then
                // the report identifier.
                this._reportService.ShowReport(CalvobexReport.GlassToOrderReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        public DelegateCommand GlassQuoteReportCommand => _glassQuoteReportCommand ?? (_glassQuoteReportCommand = new DelegateCommand(PrintGlassQuoteReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        private void PrintGlassQuoteReport()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                this._reportService.ShowReport(CalvobexReport.GlassQuoteReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }


        public DelegateCommand FinalPartsReportCommand => _finalPartsReportCommand ?? (_finalPartsReportCommand = new DelegateCommand(PrintFinalPartsReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));

        /// <summary>
        /// Needs a job, its data cache and a vendor. Each missing one throws
        /// InvalidOperationException before the readiness prompt is reached, and the catch below
        /// logs it.
        /// </summary>
        private void PrintFinalPartsReport()
        {
            try
            {
                Job job = _appService.Job ?? throw new InvalidOperationException("Job is null");

                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("JobDataCache is null");
                }

                if (Vendor == null)
                {
                    throw new InvalidOperationException("Vendor is null");
                }

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                // ToList enumerates the final parts once, so PrepareReportData gets a fixed list
                // and does not re-run the enumeration from CreateFinalPartsList.
                List<ExpandedMiscPartListItem> parts = _finalPartsService.CreateFinalPartsList(_appService.JobDataCache).ToList();
                // PrepareReportData runs before ShowReport, so preparation on this parts list has
                // finished before the report is requested.
                _finalPartsService.PrepareReportData(_appService.JobDataCache, parts);

                _reportService.ShowReport(CalvobexReport.FinalParts, true);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        public DelegateCommand LinealPartsReportCommand => _linealPartsReportCommand ?? (_linealPartsReportCommand = new DelegateCommand(PrintLinealPartsReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));

        private void PrintLinealPartsReport()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                this._reportService.ShowReport(CalvobexReport.LinealPartsReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// Both export commands share one handler. The flag chooses between plain and markup values
        /// and sets the file suffix.
        /// </summary>
        public DelegateCommand FinalSummaryReportExportCommand => _finalSummaryReportExportCommand ?? (_finalSummaryReportExportCommand = new DelegateCommand(() => ExportFinalSummaryReport(false), () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        public DelegateCommand FinalSummaryAtMarkupExportCommand => _finalSummaryAtMarkupExportCommand ?? (_finalSummaryAtMarkupExportCommand = new DelegateCommand(() => ExportFinalSummaryReport(true), () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));

        /// <summary>
        /// Writes the final summary to CSV. A missing data cache returns quietly, a missing job
        /// throws and is logged, and cancelling the dialog returns without writing.
        /// </summary>
        private void ExportFinalSummaryReport(bool showMarkupValues)
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    return;
                }

                Job job = _appService.Job ?? throw new InvalidOperationException("Job is null");

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                // Example: showMarkupValues true gives "FinalSummary-Markup", and false gives
                // "FinalSummary". The value is passed as fileExtensionName beside the job name.
                var summaryFileName = showMarkupValues ? "FinalSummary-Markup" : "FinalSummary";
                
                string? selectedPath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                    fileName: job.Name, 
                    fileExtensionName: summaryFileName, 
                    fileTypes: "csv files (*.csv)|*.csv", 
                    firstFileExtension: ".csv");

                if (selectedPath == null)
                {
                    return;
                }

                // The exporter is given the shared report data source and the toaster, so any
                // toast comes from the exporter and not from this handler.
                new FinalSummaryExport().ExportCsv(_fendeVioReportDataSource, selectedPath, Toaster, showMarkupValues);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        public DelegateCommand FinalSummaryReportCommand => _finalSummaryReportCommand ?? (_finalSummaryReportCommand = new DelegateCommand(PrintFinalSummaryReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        /// <summary>
        /// The plain and markup report commands each run their own readiness gate, then share
        /// ShowFinalSummaryAsync with the flag set to false or true.
        /// </summary>
        private async void PrintFinalSummaryReport()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                await ShowFinalSummaryAsync(false);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        public DelegateCommand FinalSummaryAtMarkupReportCommand => _finalSummaryAtMarkupReportCommand ?? (_finalSummaryAtMarkupReportCommand = new DelegateCommand(PrintFinalSummaryAtMarkup, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        private async void PrintFinalSummaryAtMarkup()
        {

            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                await ShowFinalSummaryAsync(true);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// Loads the final summary options fetched with 10, then sets ShowMarkupValues to the
        /// requested value before showing the report.
        /// </summary>
        private async Task ShowFinalSummaryAsync(bool showMarkupValues)
        {
            var parameters = await _reportService.GetReportPersistedOptionsOrEmpty(10);

            // The lookup by name may return null when the options have no such parameter, and the
            // code checks for that before removing.
            var reportParam = parameters.CustomParameters["ShowMarkupValues"];
            if (reportParam != null)
                parameters.CustomParameters.Remove(reportParam);
            parameters.CustomParameters.Add(new Parameter(name: "ShowMarkupValues", value: showMarkupValues));

            await _reportService.ShowReport(CalvobexReport.FinalSummary, parameters);
        }

        public DelegateCommand ProposalReportCommand => _proposalReportCommand ?? (_proposalReportCommand = new DelegateCommand(PrintProposalReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        /// <summary>
        /// Shows the proposal report straight away, without the readiness prompt the other reports
        /// use. Failures go to Catch2.
        /// </summary>
        private async void PrintProposalReport()
        {
            try
            {
                await _reportService.ShowReport(CalvobexReport.ProposalReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand ProposalCommand => _proposalCommand ?? (_proposalCommand = new DelegateCommand(Proposal));
        /// <summary>
        /// Opens the proposal chooser dialog only when a job is open. The page view is tracked
        /// first in either case.
        /// </summary>
        private void Proposal()
        {
            try
            {
                _telemetry.TrackPageView(Infrastructure.TrackedPages.ChooseProposal.DescriptionAttr());
                if (Job != null)
                {
                    WindowManager.ShowDialog(nameof(ProposalView));
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand FinalMetalRecapReportCommand => _finalMetalRecapReportCommand ?? (_finalMetalRecapReportCommand = new DelegateCommand(PrintFinalMetalRecapReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        private void PrintFinalMetalRecapReport()
        {

            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                _reportService.ShowReport(CalvobexReport.FinalMetalRecapReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        public DelegateCommand OperableWindowReportCommand => _operableWindowReportCommand ?? (_operableWindowReportCommand = new DelegateCommand(PrintOperableWindowReport, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob));
        /// <summary>
        /// Checks the data cache, then the job, and throws messages worded for the user. The catch
        /// shows that message and logs with writeToLog set to false.
        /// </summary>
        private void PrintOperableWindowReport()
        {
            try
            {
                JobDataCache? jobDataCache = _appService.JobDataCache;
                Job? job = _appService.Job;

                if (jobDataCache == null)
                {
                    throw new InvalidOperationException("JobDataCache cannot be null. Reopen the job and try again.");
                }

                if (job == null)
                {
                    throw new InvalidOperationException("Job cannot be null. Reopen the job and try again.");
                }

                _reportService.ShowReport(CalvobexReport.OperableWindowReport);
            }
            catch (Exception ex)
            {
                // Toaster may be null, in which case no message appears. Because ex.Message is
                // what the user sees, the texts thrown above are user-facing.
                Toaster?.ShowError(ex.Message);
                _errorLogger.Catch(ex, writeToLog: false);
            }
        }

        public DelegateCommand OpenLaborConfigurationsCommand => _openLaborConfigurationsCommand ?? (_openLaborConfigurationsCommand = new DelegateCommand(OpenLaborConfigruations));
        private void OpenLaborConfigruations()
        {
            try
            {
                // The page view is tracked before navigation, so it is recorded even if the
                // navigation throws and is logged.
                _telemetry.TrackPageView(Infrastructure.TrackedPages.AssemblyLaborRules.DescriptionAttr());

                RegionManager.RequestNavigate(
                    RegionNames.DocumentsRegion,
                    nameof(LaborHubView),
                    LaborHubNavigation.Create(LaborHubTab.LaborRulesets));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        public DelegateCommand OpenEditorSettingsCommand => _openEditorSettingsCommand ?? (_openEditorSettingsCommand = new DelegateCommand(OpenEditorSettings));

        private void OpenEditorSettings()
        {
            try
            {
                // The "Tab" parameter tells SettingsHubView which tab to open. OpenTeamSettings
                // and OpenTeamLinks use the same key with other tabs.
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(SettingsHubView), new NavigationParameters { { "Tab", SettingsHubTab.EditorSettings } });
            }
            catch (Exception ex)
            {
                Toaster?.ShowError(ex.Message);
                _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// Reacts to a settings update by comparing the stored EnableBetaFeatures with this view
        /// model's EnableBetaFeatures. A null argument is ignored.
        /// </summary>
        private void OnEditorSettingsUpdated(RoamingUserSettings newSettings)
        {
            try
            {
                if (newSettings == null) return;

                // The value is read from _userSettingsService and not from newSettings, so the
                // handler follows what the service holds when it runs.
                var enableBetaFeaturesCurrent = _userSettingsService.RoamingUserSettings.EditorSettings.EnableBetaFeatures;

                var nav = new NavigationParameters { { "Activate", false }, { "user", User } };

                // Example: stored true while the view model holds false turns beta on. The flag
                // and the BetaEnabled resource are set, then both beta tool views are requested
                // with Activate false. Equal values match neither branch and change nothing.
                if (enableBetaFeaturesCurrent == true && EnableBetaFeatures == false)
                {
                    // The assignment inside the expression sets EnableBetaFeatures and yields that
                    // value. The resource stores whether the value is true.
                    Application.Current.Resources["BetaEnabled"] = (EnableBetaFeatures = enableBetaFeaturesCurrent) == true;

                    RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(ArchesToolTabContainer), nav);
                    RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(StopAdapterToolTabView), nav);
                }

                // Turning beta off is not applied in place. After the flag and resource are reset,
                // the user is told and the application restarts.
                if (EnableBetaFeatures == true && enableBetaFeaturesCurrent == false)
                {
                    Application.Current.Resources["BetaEnabled"] = (EnableBetaFeatures = enableBetaFeaturesCurrent) == true;

                    MessageDialog.ShowMessage("Beta features have been disabled. The application must restart to apply changes.", "Beta Features Disabled");
                    ApplicationRestart.Restart();
                }
            }
            catch (Exception ex)
            {
                Toaster?.ShowError(ex.Message);
                _errorLogger.Catch(ex);
            }
        }

        public DelegateCommand OpenSettingsDockCommand => _openSettingsDockCommand ?? (_openSettingsDockCommand = new DelegateCommand(OpenSettingsDock));

        private void OpenSettingsDock()
        {
            // Passes Activate false and the current User. There is no try/catch, so navigation
            // exceptions reach the caller.
            RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(SettingsDockView), new NavigationParameters { { "Activate", false },{ "user", User},});
        }

        public DelegateCommand OpenTeamSettingsCommand => _openTeamSettingsCommand ?? (_openTeamSettingsCommand = new DelegateCommand(OpenTeamSettings));

        private void OpenTeamSettings()
        {
            // Passes its own Toaster to the settings hub under "ParentToaster", together with the
            // TeamSettings tab.
            RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(SettingsHubView), new NavigationParameters { { "Tab", SettingsHubTab.TeamSettings }, { "ParentToaster", Toaster }  });
        }
        public DelegateCommand OpenTeamLinksCommand => _openTeamLinksCommand ?? (_openTeamLinksCommand = new DelegateCommand(OpenTeamLinks));

        private void OpenTeamLinks()
        {
            // Opens the hub on the TeamLinks tab through the overload that takes a navigation
            // callback.
            RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(SettingsHubView), result =>
            {
                _ = result.Error;
            }, new NavigationParameters { { "Tab", SettingsHubTab.TeamLinks } });
        }
        /// <summary>
        /// Created on first read and cached. It has no CanExecute predicate, so it is always
        /// enabled.
        /// </summary>
        public DelegateCommand ToggleThemeCommand => _toggleThemeCommand ?? (_toggleThemeCommand = new DelegateCommand(ToggleTheme));

    }
}
