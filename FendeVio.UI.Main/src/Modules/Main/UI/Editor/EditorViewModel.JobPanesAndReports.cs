/*
 * Cleans and completes a freshly loaded job, keeps the document panes in step with the active job,
 * and backs the editor commands that open job views, dialogs and reports. On load,
 * SanitizeNullPartNumbers and PopulateMissingJobData change the Job in place and may call the API.
 * A one-shot flag lets job-aware panes be told once that the job is ready after elevation metadata
 * is generated. Elevation tabs open through region navigation with an ElevationWrapper that
 * carries the matching framing system, and after a remote sync the open tabs are re-pointed at the
 * new Elevation objects. The cut list, labor and per-elevation print commands run only while a job
 * is open and its data cache exists, let the readiness service stop them on job errors, then pass
 * a report identifier to the report service.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using FendeVio;
using FendeVio.Api.Models;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Reports;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.CutList;
using FendeVio.Modules.Main.UI.Markup;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Labor.Hub;
using FendeVio.Modules.Main.UI.Vendors;
using FendeVio.Processing;
using FendeVio.Reports.Data;
using FendeVio.Reports;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Reports;
using FendeVio.Core.Constants;
using MessageBox = System.Windows.MessageBox;
using ElevationWrapper = FendeVio.Modules.Main.UI.Common.ElevationWrapper;

namespace FendeVio.Modules.Main.UI.Editor
{
    public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
    {
        /// <summary>
        /// Removes every lineal and accessory part whose PartNumber is null or empty, across all
        /// framing systems of the job. The job is sent back with UpdateJob and a summary is logged
        /// only when at least one part was removed, so a clean job costs no server call. Example:
        /// systems "A" and "B" losing 3 and 0 parts give a total of 3 and the details text "A (3)".
        /// </summary>
        private async Task SanitizeNullPartNumbers(Job job)
        {
            bool anyChanges = false;
            int totalPartsRemoved = 0;
            // Holds only systems that lost at least one part, each paired with its count; it feeds
            // both the Details text and the FramingSystemsAffected count.
            var framingSystemsWithIssues = new List<(string FsName, int Count)>();

            // Sanitize all CalvobexParts in all framing systems - remove parts with null/empty part numbers
            foreach (var fs in job.FramingSystems)
            {
                int partsRemovedFromFs = 0;

                // Sanitize LinealParts
                foreach (var linealComponent in fs.LinealComponents)
                {
                    // Lineal parts are filtered on a copy, which then replaces Parts. Accessory
                    // parts below are instead removed from their own collection.
                    var originalParts = linealComponent.Parts.ToList();
                    // Materialized before any Remove, so the parts to drop are fixed before the
                    // list changes.
                    var nullPartNumberParts = originalParts.Where(p => string.IsNullOrEmpty(p.PartNumber)).ToList();

                    if (nullPartNumberParts.Count > 0)
                    {
                        foreach (var badPart in nullPartNumberParts)
                        {
                            originalParts.Remove(badPart);
                        }
                        // Parts is reassigned only for components that actually had bad parts; the
                        // others keep their original collection.
                        linealComponent.Parts = originalParts;
                        partsRemovedFromFs += nullPartNumberParts.Count;
                    }
                }

                // Sanitize AccessoryParts
                foreach (var accessoryList in fs.AccessoryLists)
                {
                    // Materialized first, because the removals below act directly on
                    // AccessoryParts, the same collection this query reads.
                    var nullPartNumberParts = accessoryList.AccessoryParts.Where(p => string.IsNullOrEmpty(p.PartNumber)).ToList();

                    if (nullPartNumberParts.Count > 0)
                    {
                        foreach (var badPart in nullPartNumberParts)
                        {
                            accessoryList.AccessoryParts.Remove(badPart);
                        }
                        partsRemovedFromFs += nullPartNumberParts.Count;
                    }
                }

                if (partsRemovedFromFs > 0)
                {
                    anyChanges = true;
                    totalPartsRemoved += partsRemovedFromFs;
                    // A system with no description is reported as "Unnamed".
                    framingSystemsWithIssues.Add((fs.Description ?? "Unnamed", partsRemovedFromFs));
                }
            }

            // Persist changes to server and log
            if (anyChanges)
            {
                // The update is awaited before logging, so if the server call throws, nothing is
                // logged and the exception leaves this method.
                await _apiClient.JobPatchClient.UpdateJob(job);
                var details = string.Join(", ", framingSystemsWithIssues.Select(fs => $"{fs.FsName} ({fs.Count})"));
                // An Exception object is built only to carry the message to the logger; nothing is
                // thrown. The company falls back to an empty string when it is null.
                _errorLogger.Log(new Exception($"Parts with null/empty PartNumbers removed from framing systems during job load. Total removed: {totalPartsRemoved}"), new Dictionary<string, object>
                {
                    { "Job", job.Name },
                    { "Company", job.CompanyName ?? "" },
                    { "TotalPartsRemoved", totalPartsRemoved },
                    { "FramingSystemsAffected", framingSystemsWithIssues.Count },
                    { "Details", details }
                });
            }
        }

        /// <summary>
        /// Populates missing job data (vendor, finishes, glass types) that may not have been synced.
        /// </summary>
        private async Task PopulateMissingJobData(Job selectedJob)
        {
            // The vendor is fetched by VendorId only when the loaded job lacks one.
            if (selectedJob.Vendor == null)
            {
                selectedJob.Vendor = await _apiClient.Vendors.GetByIdAsync(selectedJob.VendorId);
            }

            // Finishes is replaced with the vendor's full list only when it is empty; Count is
            // read directly, so Finishes must not be null here.
            if (selectedJob.Finishes.Count == 0)
            {
                selectedJob.Finishes = await _apiClient.Finishes.GetAllByVendorIdAsync(selectedJob.VendorId);
            }

            var allGlassTypes = await _apiClient.GlassTypes.GetAllAsync();
            // Ensures CustomGlassTypes exists, because the Add further down relies on it.
            if (selectedJob.CustomGlassTypes == null)
            {
                selectedJob.CustomGlassTypes = new List<GlassType>();
            }

            // Check if any jobGlass.GlassTypes contains items not found in job.GlassTypes (job possibly created on
            // Web-Admin before GlassTypes was added to system; or after and not synced)
            var jobGlassTypesById = selectedJob.GetGlassTypes().ToDictionary(gt => gt.Id);
            // Products whose GlassTypeId is not among the job's glass types. The dictionary above
            // requires GetGlassTypes to yield unique Ids, or ToDictionary throws.
            var productsReferencingMissingGlassTypes = selectedJob.GlassProducts.Where(g => !jobGlassTypesById.ContainsKey(g.GlassTypeId));
            if (productsReferencingMissingGlassTypes.Any())
            {
                // Predefined types come first in the Union, so when the comparer treats a server
                // type as equal to a predefined one, the predefined instance is kept.
                var glassTypes = FendeVio.Models.GlassTypes.GetPredefinedTypes().Union(await _apiClient.GlassTypes.GetAllAsync(), new GlassTypeEqualityComparer());
                // DistinctBy adds each missing type once, even when several products share it; Ids
                // found in neither source are silently skipped.
                foreach (var glassProduct in productsReferencingMissingGlassTypes.DistinctBy(p => p.GlassTypeId))
                {
                    var missingGlassType = glassTypes.FirstOrDefault(gt => gt.Id == glassProduct.GlassTypeId);
                    if (missingGlassType != null)
                    {
                        selectedJob.CustomGlassTypes.Add(missingGlassType);
                    }
                }
            }
        }

        private string GetUnitFormatSettingValue()
        {
            // Reads the local "fractionSetting", with "Fraction" as the default; load errors are
            // shown through the toaster. The cast expects the stored value to be a string.
            return (string)_localUserSettingsService.LoadLocalSetting("fractionSetting", "Fraction", CreateShowErrorAction(Toaster));
        }

        /// <summary>
        /// One-shot: acts only on the first metadata event after _pendingJobDataCacheInitialization
        /// is set. The flag is cleared before the job check, so an event that arrives with no Job
        /// still uses it up.
        /// </summary>
        private void OnMetadataGeneratedRefreshJobAwarePanes(ElevationsMetadataGeneratedEventArgs args)
        {
            if (!_pendingJobDataCacheInitialization)
            {
                return;
            }

            _pendingJobDataCacheInitialization = false;

            var job = Job;
            if (job == null)
            {
                return;
            }

            // Tells every job-aware pane in the documents region that the active job has changed
            // and finished loading.
            RefreshJobAwareDocumentPanes(p => p.OnActiveJobChangedAndLoaded(job));
        }

        /// <summary>
        /// Returns without action if the documents region isn't registered. Otherwise it applies
        /// the action to every view that is a FrameworkElement whose DataContext implements
        /// IJobAwareDocumentPaneModel; other views are skipped.
        /// </summary>
        private void RefreshJobAwareDocumentPanes(Action<IJobAwareDocumentPaneModel> action)
        {
            if (!RegionManager.Regions.ContainsRegionWithName(RegionNames.DocumentsRegion))
            {
                return;
            }

            var panes = RegionManager.Regions[RegionNames.DocumentsRegion]
                .Views
                .OfType<FrameworkElement>()
                .Select(v => v.DataContext)
                .OfType<IJobAwareDocumentPaneModel>()
                .ToList();

            // The panes were copied with ToList, so an action that adds or removes views does not
            // change the sequence being iterated.
            foreach (var pane in panes)
            {
                action(pane);
            }
        }

        /// <summary>
        /// Closes any open tabs (elevations and cut lists) from the previous job.
        /// </summary>
        private void CloseTabsFromPreviousJob()
        {
            // Requires the documents region to be registered, since the indexer is used here
            // without a ContainsRegionWithName check.
            var region = RegionManager.Regions[RegionNames.DocumentsRegion];
            // Both lists are snapshots taken before any removal. Views of other types, such as
            // reports or stock lists, stay open.
            var elevationViews = region.Views.OfType<ElevationDrawingView>().ToList();
            var cutListViews = region.Views.OfType<JobCutListView>().ToList();

            foreach (var view in elevationViews)
            {
                region.Remove(view);
            }

            foreach (var view in cutListViews)
            {
                region.Remove(view);
            }
        }

        /// <summary>
        /// Opens an elevation in a new document tab with proper wrapper and framing system.
        /// </summary>
        private void OpenElevation(Elevation elevation)
        {
            // Throws when no job is loaded. FramingSystem stays null when no system's Id matches
            // the elevation's FrameId.
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            var wrapper = new ElevationWrapper(elevation)
            {
                FramingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId)
            };
            var parameters = new NavigationParameters
            {
                { "elevation", wrapper }
            };
            // The drawing view receives the wrapper under the "elevation" key.
            RegionManager.RequestNavigate(RegionNames.DocumentsRegion, "ElevationDrawingView", parameters);
            // ElevationOpenedEvent is published right after the navigation request, carrying the
            // wrapper.
            EventAggregator.GetEvent<ElevationOpenedEvent>().Publish(wrapper);

            // Tests _appService.ActiveElevation, not the elevation argument. The doors container
            // is navigated into the documents region first, then the add view into the entrance
            // tool tab region.
            if (_appService.ActiveElevation is { IsPunchOpening: true } &&
                _appService.ActiveElevation.ElevationCommands.OfType<EntranceCommand>().FirstOrDefault() == null)
            {
                // Punched elevations without an entrance: show the doors tool tab container.
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(ToolTabs.DoorsToolTabContainer));
                RegionManager.RequestNavigate(RegionNames.EntranceToolTabRegion, nameof(ToolTabs.DoorsToolTabAddView));
            }
        }

        /// <summary>
        /// A remote sync replaces the job's Elevation objects. Each open drawing view is navigated
        /// again, with "target" set to its own DataContext, using a wrapper around the new
        /// elevation with the same Id. Views with no Id or whose elevation is gone are closed.
        /// </summary>
        private void RebindElevationsAfterRemoteSync(string previousActiveElevationId)
        {
            var job = _appService.Job;
            if (job is null)
            {
                return;
            }

            if (RegionManager.Regions.ContainsRegionWithName(RegionNames.DocumentsRegion))
            {
                var region = RegionManager.Regions[RegionNames.DocumentsRegion];
                // A snapshot is needed because views may be removed inside the loop.
                var elevationViews = region.Views.OfType<ElevationDrawingView>().ToList();

                foreach (var elevationView in elevationViews)
                {
                    var previousId = elevationView.ElevationWrapper?.Id;
                    var replacement = string.IsNullOrEmpty(previousId)
                        ? null
                        : job.Elevations.FirstOrDefault(e => e.Id == previousId);
                    if (replacement is null)
                    {
                        region.Remove(elevationView);
                        continue;
                    }

                    var wrapper = new ElevationWrapper(replacement)
                    {
                        FramingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == replacement.FrameId)
                    };
                    var parameters = new NavigationParameters
                    {
                        { "elevation", wrapper },
                        { "target", elevationView.DataContext }
                    };
                    RegionManager.RequestNavigate(RegionNames.DocumentsRegion, "ElevationDrawingView", parameters);
                }
            }

            // The previous active elevation is reused by Id, falling back to the first one.
            // Example: previous "E2" is gone and the elevations are [E1, E3], so E1 is opened in a
            // tab and made active.
            var selected = job.Elevations.FirstOrDefault(e => e.Id == previousActiveElevationId)
                           ?? job.Elevations.FirstOrDefault();
            if (selected is null)
            {
                // A job with no elevations clears the active elevation.
                _appService.SetActiveElevation(null);
                return;
            }

            var activeWrapper = new ElevationWrapper(selected)
            {
                FramingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == selected.FrameId)
            };
            // Only the fallback case opens a new tab; if the previous elevation still exists, its
            // open tab was already rebound in the loop above.
            if (string.IsNullOrEmpty(previousActiveElevationId) ||
                !job.Elevations.Any(e => e.Id == previousActiveElevationId))
            {
                // Previously active elevation is gone: open the fallback elevation
                OpenElevation(selected);
            }

            // This runs after OpenElevation, so the entrance check inside OpenElevation sees the
            // elevation that was active before this call.
            _appService.SetActiveElevation(activeWrapper);
        }

        public void CancelTabSelection()
        {
        }

        /// <summary>
        /// An async void event handler. The catch keeps a failure from escaping to the dispatcher;
        /// it is logged through Catch2.
        /// </summary>
        private async void OnOpenJobRequested(OpenJobRequestMessageArgs message)
        {
            try
            {
                await TryOpenJobAndReportFailureToTheUser(message.JobId);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// The command is created once on first access. It has no canExecute, so the handler itself
        /// checks for a job.
        /// </summary>
        public DelegateCommand OpenJobCutsCommand => _openJobCutsCommand ??= new DelegateCommand(OpenJobCuts);
        
        private void OpenJobCuts()
        {
            if (Job != null)
            {
                _telemetry.TrackPageView(TrackedPages.CutList.DescriptionAttr());
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(JobCutListView));
            }
        }

        /// <summary>
        /// ObservesProperty requeries only when HasOpenJob changes; a change in JobDataCache alone
        /// does not re-enable the command, so the handler checks the cache again.
        /// </summary>
        public DelegateCommand OpenReportsViewCommand => _openReportsViewCommand ??=
            new DelegateCommand(OpenReportsView, () => HasOpenJob && _appService.JobDataCache != null).ObservesProperty(() => HasOpenJob);

        private void OpenReportsView()
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    return;
                }

                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(Reporting.ReportsView));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand OpenLabelReportCommand => _openLabelReportCommand ??=
            new DelegateCommand(OpenLabelsView);

        private void OpenLabelsView()
        {
            try
            {
                // Check if job has errors and prompt user
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                WindowManager.ShowDialog(nameof(Explorer.LabelMenu));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand OpenJobFinalPartsCommand => _openJobFinalPartsCommand ??=
            new DelegateCommand(OpenJobFinalParts);

        private void OpenJobFinalParts()
        {
            if (Job != null)
            {
                _telemetry.TrackPageView(TrackedPages.FinalParts.DescriptionAttr());
                var parameters = new NavigationParameters
                {
                    { "Vendor", Job.Vendor }
                };
                // The final parts view receives the job's vendor under the "Vendor" key.
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(Modules.Main.UI.FinalParts.FinalPartsView), parameters);
            }
        }

        public DelegateCommand ExportReportsToThirdPartyAppCommand => _exportReportsToThirdPartyAppCommand ??=
            new DelegateCommand(ExportReportsToThirdPartyApp);

        private void ExportReportsToThirdPartyApp()
        {
            try
            {
                // Both the data cache and the job must exist; the job name is offered as the
                // default file name.
                if (_appService.JobDataCache == null)
                {
                    return;
                }

                if (_appService.Job == null)
                {
                    return;
                }

                string? filename = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(_appService.Job.Name, "ReportsExport", "json files (*.json)|*.json|All files (*.*)|*.*", "json");

                // A null filename means the save dialog was cancelled, so nothing is written.
                if (filename == null)
                {
                    return;
                }

                // A new export service is built for each export from the final parts and final
                // glass services. It writes the job data cache to the chosen file, and a toast
                // then offers to open the file's location.
                var exportService = new SmartBuilderExportService(_finalPartsService, _finalGlassService);

                exportService.Export(filename, _appService.JobDataCache);

                Toaster.ShowSuccessfulExportWithOpenFileLocationAction(filename, _fileService);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand MarkupCommand => _markupCommand ??=
            new DelegateCommand(Markup);

        private void Markup()
        {
            try
            {
                // Page view telemetry is tracked even when no job is open, while the dialog opens
                // only with a job.
                _telemetry.TrackPageView(TrackedPages.Markup.DescriptionAttr());

                if (Job != null)
                {
                    // The markup dialog receives a request carrying only the job Id.
                    var parameters = new NavigationParameters { { "request", new MarkupViewModel.MarkupNavigationRequest(Job.Id) } };
                    WindowManager.ShowDialog(nameof(MarkupView), parameters);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand OpenStockItemsCommand => _openStockItemsCommand ??=
            new DelegateCommand(OpenStockItems);

        private void OpenStockItems()
        {
            // Opens whether or not a job is loaded.
            _telemetry.TrackPageView(TrackedPages.StockParts.DescriptionAttr());
            RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(StockListView));
        }

        public DelegateCommand OpenOperableWindowListCommand => _openOperableWindowListCommand ??=
            new DelegateCommand(OpenJobOperableWindowList, () => HasOpenJob && _appService.JobDataCache != null).ObservesProperty(() => HasOpenJob);

        private void OpenJobOperableWindowList()
        {
            try
            {
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(FendeVio.UI.Main.UI.OperableWindows.JobOperableWindowListView));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand OpenJobEntrancesCommand => _openJobEntrancesCommand ??=
            new DelegateCommand(OpenJobEntrances);

        private void OpenJobEntrances()
        {
            if (Job != null)
            {
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(Modules.Main.UI.Entrances.JobEntrancesView));
            }
        }

        public DelegateCommand ElevationsOverviewCommand => _elevationsOverviewCommand ??=
            new DelegateCommand(OpenElevationsOverview, () => HasOpenJob && _appService.JobDataCache != null).ObservesProperty(() => HasOpenJob);

        private void OpenElevationsOverview()
        {
            try
            {
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(Modules.Main.UI.Elevations.ElevationsView));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand OpenJobLaborBreakdownCommand => _openJobLaborBreakdownCommand ??=
            new DelegateCommand(OpenJobLaborBreakdown, () => HasOpenJob && _appService.JobDataCache != null).ObservesProperty(() => HasOpenJob);

        private void OpenJobLaborBreakdown()
        {
            try
            {
                // LaborHubNavigation.Create builds parameters that select the Labor Breakdown tab
                // of the labor hub.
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

        public DelegateCommand PrintCutListCommand => _printCutListCommand ??=
            new DelegateCommand(PrintCutListCommandAction, () => HasOpenJob && _appService.JobDataCache != null).ObservesProperty(() => HasOpenJob);

        private async void PrintCutListCommandAction()
        {
            try
            {
                // Check if job has errors and prompt user
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }
                // The team setting is read on every print. The cut order question appears only
                // until CutOrderHasBeenSet is true. Dismissing it (null) saves nothing, so the
                // question returns on the next print, but the report is still shown. Example:
                // choosing longest-first stores LongestToShortest.
                var teamSetting = await _userSettingsService.GetTeamWbpSettingsAsync();
                if (!teamSetting.CutOrderHasBeenSet)
                {
                    var cutsFromLongestFirstUserChoice = MessageDialog.CutsFromLongestOrShortestPrompt();
                    if (cutsFromLongestFirstUserChoice.HasValue)
                    {
                        teamSetting.CutOrder = cutsFromLongestFirstUserChoice.Value ? CutsInOrder.LongestToShortest : CutsInOrder.ShortestToLongest;
                        teamSetting.CutOrderHasBeenSet = true;
                        await _userSettingsService.UpdateTeamWbpSettingsAsync(teamSetting);
                        // The report data source is updated directly, so this print already uses
                        // the chosen order.
                        _fendeVioReportDataSource.CutOrder = teamSetting.CutOrder;
                    }
                }

                _telemetry.TrackPageView(TrackedPages.PrintCutList.DescriptionAttr());
                // The null-conditional call skips the report when no report service is present.
                _reportService?.ShowReport(CalvobexReport.OptimizedCutListReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand PrintLaborReportCommand => _printLaborReportCommand ??=
            new DelegateCommand(PrintLaborReport, () => HasOpenJob && _appService.JobDataCache != null).ObservesProperty(() => HasOpenJob);
        
        private void PrintLaborReport()
        {
            // Check if job has errors and prompt user
            if (_reportReadinessService.JobHasErrorsPrompt())
            {
                // This handler has no try/catch, so an exception from the prompt or the report
                // reaches the command.
                return;
            }
            
            _telemetry.TrackPageView(TrackedPages.Labor.DescriptionAttr());
            _reportService.ShowReport(CalvobexReport.LaborReport);
        }

        public DelegateCommand CostPerElevationReportCommand => _costPerElevationReportCommand ??= 
            new DelegateCommand(PrintCostPerElevationReport, () => HasOpenJob && _appService.JobDataCache != null).ObservesProperty(() => HasOpenJob);

        private void PrintCostPerElevationReport()
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    // Thrown inside the try, so a missing cache is logged through Catch rather
                    // than shown.
                    throw new InvalidOperationException("JobDataCache is null");
                }

                // Check if job has errors and prompt user
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                List<ElevationDataCache> list = new List<ElevationDataCache>();

                foreach (var keyValuePair in _appService.JobDataCache.Elevations)
                {
                    list.Add(keyValuePair.Value);
                }
                // The report is shown by identifier only, with no options passed.
                _reportService.ShowReport(CalvobexReport.PerElevationSummariesReport);
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e);
            }
        }



        public DelegateCommand PartsPerElevationReportCommand => _partsPerElevationReportCommand ??= 
            new DelegateCommand(PrintPartsPerElevationReport, () => HasOpenJob && _appService.JobDataCache != null).ObservesProperty(() => HasOpenJob);

        private async void PrintPartsPerElevationReport()
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("JobDataCache is null");
                }

                // Check if job has errors and prompt user
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                List<ElevationDataCache> list = new List<ElevationDataCache>();

                foreach (var keyValuePair in _appService.JobDataCache.Elevations)
                {
                    list.Add(keyValuePair.Value);
                }
                // Options saved under key 11 are loaded, or an empty set if none exist, and are
                // passed to the report.
                _reportService.ShowReport(CalvobexReport.PartsPerElevation, await _reportService.GetReportPersistedOptionsOrEmpty(11));
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e);
            }
        }

        /// <summary>
        /// Enabled under the same open-job and data cache condition as the other report commands.
        /// </summary>
        public DelegateCommand FinalGlassReportCommand => _finalGlassReportCommand ??= 
            new DelegateCommand(PrintFinalGlassReport, () => HasOpenJob && _appService.JobDataCache != null).ObservesProperty(() => HasOpenJob);
    }
}
