/*
 * Wires the job editor's report and export commands, its settings, labor and theme navigation, and
 * the job save, remote-sync and hub connection status shown in the editor. The report commands are
 * Prism DelegateCommands created on first use. They are enabled only while a job is open and its
 * job data cache is loaded, and Prism re-queries that whenever HasOpenJob changes. Most report
 * handlers first let the readiness service prompt about job errors, then pass a report identifier
 * to the report service, and send any exception to the error logger instead of rethrowing it.
 * Save-pipeline events drive the status text and an error modal, and dismissing that modal closes
 * the job and asks for it to be reopened from the server. Remote change notifications for the open
 * job are queued to the remote sync service, whose events toggle the busy overlay, prompt on
 * conflicts and rebind elevations.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Api.Models.Notifications;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Theming;
using FendeVio.Core.Processing;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Labor.Hub;
using FendeVio.Modules.Main.UI.PatchNotes;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Utils;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.Reports.Exports;
using FendeVio.Core.Constants;

namespace FendeVio.Modules.Main.UI.Editor
{
    public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
    {
        #region Glass Final Report

        /// <summary>
        /// Shows the final glass report. Any exception is handed to the error logger with true as
        /// its second argument, the same as most handlers below.
        /// </summary>
        private void PrintFinalGlassReport()
        {
            try
            {
                // A true result from the readiness prompt ends the handler before any report is
                // requested. The other report handlers that call it use it the same way.
                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;
                _reportService.ShowReport(CalvobexReport.FinalGlassReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        #endregion

        #region Glass Per Elevation Report

        /// <summary>
        /// The command is created on first access and cached in its backing field, so every binding
        /// shares one instance. ObservesProperty only re-queries CanExecute when HasOpenJob
        /// changes, so the JobDataCache part of the predicate is read again only at those moments
        /// or on an explicit re-query.
        /// </summary>
        public DelegateCommand GlassPerElevationReportCommand
        {
            get
            {
                return _glassPerElevationReportCommand
                    ?? (_glassPerElevationReportCommand = new DelegateCommand(PrintGlassPerElevationReport, () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));
            }
        }

        /// <summary>
        /// Checks the data cache before prompting, so a missing cache is logged as an
        /// InvalidOperationException instead of failing later while enumerating elevations.
        /// </summary>
        private void PrintGlassPerElevationReport()
        {
            try
            {
                if (_appService.JobDataCache == null)
                    throw new InvalidOperationException("JobDataCache is null");

                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;

                var parameter = new List<ElevationDataCache>();
                // Elevations is enumerated as key/value pairs, and only the values are gathered,
                // in enumeration order.
                foreach (var pair in _appService.JobDataCache.Elevations)
                {
                    parameter.Add(pair.Value);
                }

                _reportService.ShowReport(CalvobexReport.GlassPerElevation);
            }
            catch (Exception exc)
            {
                _errorLogger.Catch(exc, true);
            }

        }

        #endregion

        #region Glass To Order Report

        /// <summary>
        /// Same lazy creation and enable rule as the other report commands: an open job plus a
        /// non-null job data cache.
        /// </summary>
        public DelegateCommand GlassToOrderReportCommand
        {
            get
            {
                return _glassToOrderReportCommand
                    ?? (_glassToOrderReportCommand = new DelegateCommand(PrintGlassToOrderReport, () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));

            }
        }

        private void PrintGlassToOrderReport()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;
                _reportService.ShowReport(CalvobexReport.GlassToOrderReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        #endregion

        #region Glass Quote Report

        /// <summary>
        /// Enabled under the same rule as the other glass report commands.
        /// </summary>
        public DelegateCommand GlassQuoteReportCommand
        {
            get
            {
                return _glassQuoteReportCommand
                    ?? (_glassQuoteReportCommand = new DelegateCommand(PrintGlassQuoteReport, () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));

            }
        }

        private void PrintGlassQuoteReport()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;
                _reportService.ShowReport(CalvobexReport.GlassQuoteReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        #endregion

        #region Final Parts Report

        /// <summary>
        /// Enabled under the same rule as the other report commands, although the handler also
        /// requires a Vendor.
        /// </summary>
        public DelegateCommand FinalPartsReportCommand
        {
            get
            {
                return _finalPartsReportCommand
                    ?? (_finalPartsReportCommand = new DelegateCommand(PrintFinalPartsReport, () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));
            }
        }

        /// <summary>
        /// The three null checks run before the readiness prompt. A missing job, cache or Vendor
        /// therefore reaches the error logger as an exception without the user ever seeing the
        /// prompt.
        /// </summary>
        private void PrintFinalPartsReport()
        {
            try
            {
                if (_appService.Job == null)
                    throw new InvalidOperationException("Job is null");
                if (_appService.JobDataCache == null)
                    throw new InvalidOperationException("JobDataCache is null");
                if (Vendor == null)
                    throw new InvalidOperationException("Vendor is null");

                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;

                // ToList materializes the parts once, so PrepareReportData receives a concrete
                // list built from the current cache. The report is requested only after that
                // preparation returns.
                var parts = _finalPartsService.CreateFinalPartsList(_appService.JobDataCache).ToList();
                _finalPartsService.PrepareReportData(_appService.JobDataCache, parts);
                // Unlike the other report calls in this file, this one passes true as a second
                // argument to ShowReport.
                _reportService.ShowReport(CalvobexReport.FinalParts, true);
            }
            catch (Exception exc)
            {
                _errorLogger.Catch(exc, true);
            }
        }

        #endregion

        #region Linear Parts Report

        /// <summary>
        /// Same enable rule as the other report commands.
        /// </summary>
        public DelegateCommand LinealPartsReportCommand
        {
            get
            {
                return _linealPartsReportCommand
                    ?? (_linealPartsReportCommand = new DelegateCommand(PrintLinealPartsReport, () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));
            }
        }

        private void PrintLinealPartsReport()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;
                _reportService.ShowReport(CalvobexReport.LinealPartsReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        #endregion

        #region Final Summary Report (Legacy CSV)

        /// <summary>
        /// Legacy CSV export of the final summary without markup values. It shares the job and
        /// cache enable rule.
        /// </summary>
        public DelegateCommand FinalSummaryReportExportCommand
        {
            get
            {
                return _finalSummaryReportExportCommand
                    ?? (_finalSummaryReportExportCommand = new DelegateCommand(() => ExportFinalSummaryReport(false), () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));
            }
        }

        /// <summary>
        /// Same export as the command above, but with the markup flag set to true.
        /// </summary>
        public DelegateCommand FinalSummaryAtMarkupExportCommand
        {
            get
            {
                return _finalSummaryAtMarkupExportCommand
                    ?? (_finalSummaryAtMarkupExportCommand = new DelegateCommand(() => ExportFinalSummaryReport(true), () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));
            }
        }

        /// <summary>
        /// Unlike most handlers here, a missing job data cache makes this return silently instead
        /// of throwing. A missing Job still throws and is logged.
        /// </summary>
        private void ExportFinalSummaryReport(bool showMarkupValues)
        {
            try
            {
                if (_appService.JobDataCache == null)
                    return;

                var job = _appService.Job ?? throw new InvalidOperationException("Job is null");

                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;

                // Picks the suggested base file name from the flag, for example
                // "FinalSummary-Markup" when showMarkupValues is true.
                var baseFilename = showMarkupValues ? "FinalSummary-Markup" : "FinalSummary";
                // The save dialog is seeded with the job name, the base name, a CSV filter and a
                // directory cached by the local settings service.
                var exportFilePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(job.Name, baseFilename, "csv files (*.csv)|*.csv", ".csv");
                // A null path ends the export before any file is written.
                if (exportFilePath == null)
                    return;

                // A new exporter is made for each export. It reads from the shared report data
                // source, writes to the chosen path, and is given the Toaster and the markup flag.
                var export = new FinalSummaryExport();
                export.ExportCsv(_fendeVioReportDataSource, exportFilePath, Toaster, showMarkupValues);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        #endregion

        #region Final Summary Report

        /// <summary>
        /// Opens the final summary report viewer without markup values. Its sibling command below
        /// uses the same path with markup.
        /// </summary>
        public DelegateCommand FinalSummaryReportCommand
        {
            get
            {
                return _finalSummaryReportCommand
                    ?? (_finalSummaryReportCommand = new DelegateCommand(PrintFinalSummaryReport, () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));
            }
        }

        /// <summary>
        /// async void fits the DelegateCommand callback. Because the await sits inside the try,
        /// exceptions from ShowFinalSummaryAsync are caught and logged here instead of escaping to
        /// the dispatcher.
        /// </summary>
        private async void PrintFinalSummaryReport()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;

                await ShowFinalSummaryAsync(false);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        public DelegateCommand FinalSummaryAtMarkupReportCommand
        {
            get
            {
                return _finalSummaryAtMarkupReportCommand
                    ?? (_finalSummaryAtMarkupReportCommand = new DelegateCommand(PrintFinalSummaryAtMarkup, () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));
            }
        }

        /// <summary>
        /// Same flow as PrintFinalSummaryReport, passing true so the report shows markup values.
        /// </summary>
        private async void PrintFinalSummaryAtMarkup()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;

                await ShowFinalSummaryAsync(true);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Loads the persisted report options, or an empty set, passing 10 to the report service.
        /// It replaces any stored ShowMarkupValues parameter with the requested value, then shows
        /// the final summary with those options. For example, stored options holding
        /// ShowMarkupValues=false and a call with true end up carrying only the new true parameter.
        /// </summary>
        private async Task ShowFinalSummaryAsync(bool showMarkupValues)
        {
            var options = await _reportService.GetReportPersistedOptionsOrEmpty(10);
            // A null lookup is treated as "no stored parameter", so removal happens only when one
            // was found.
            var existing = options.CustomParameters["ShowMarkupValues"];
            if (existing != null)
                options.CustomParameters.Remove(existing);
            // Telerik.Reporting.Parameter carries the flag to the report by name, so the name must
            // match the report's parameter.
            options.CustomParameters.Add(new Telerik.Reporting.Parameter("ShowMarkupValues", showMarkupValues));

            await _reportService.ShowReport(CalvobexReport.FinalSummary, options);
        }

        #endregion

        #region Proposal Report

        public DelegateCommand ProposalReportCommand
        {
            get
            {
                return _proposalReportCommand
                    ?? (_proposalReportCommand = new DelegateCommand(PrintProposalReport, () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));
            }
        }

        /// <summary>
        /// Unlike the other report handlers, this one skips the readiness prompt and logs through
        /// Catch2.
        /// </summary>
        private async void PrintProposalReport()
        {
            try
            {
                await _reportService.ShowReport(CalvobexReport.ProposalReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        #endregion

        #region Proposal Modal

        public DelegateCommand ProposalCommand
        {
            // No CanExecute predicate is given, so the command stays enabled. The handler checks
            // Job itself.
            get { return _proposalCommand ?? (_proposalCommand = new DelegateCommand(Proposal)); }
        }

        private void Proposal()
        {
            try
            {
                // The page view is tracked before the job check, so it is recorded even when no
                // dialog opens.
                _telemetry.TrackPageView(TrackedPages.Proposal.DescriptionAttr());
                if (Job != null)
                    WindowManager.ShowDialog("ProposalView");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        #endregion

        #region Final Metal Recap

        public DelegateCommand FinalMetalRecapReportCommand
        {
            get
            {
                // Same enable rule as the other report commands.
                return _finalMetalRecapReportCommand
                    ?? (_finalMetalRecapReportCommand = new DelegateCommand(PrintFinalMetalRecapReport, () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));
            }
        }

        private void PrintFinalMetalRecapReport()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;
                _reportService.ShowReport(CalvobexReport.FinalMetalRecapReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        #endregion

        #region Operable Window Report

        public DelegateCommand OperableWindowReportCommand
        {
            get
            {
                return _operableWindowReportCommand
                    ?? (_operableWindowReportCommand = new DelegateCommand(PrintOperableWindowReport, () => HasOpenJob && _appService.JobDataCache != null)
                            .ObservesProperty(() => HasOpenJob));
            }
        }

        /// <summary>
        /// Does not consult the readiness prompt. It requires both the data cache and the Job, and
        /// the exception messages tell the user to reopen the job.
        /// </summary>
        private void PrintOperableWindowReport()
        {
            try
            {
                var jdc = _appService.JobDataCache;
                var j = _appService.Job;
                if (jdc == null)
                    throw new InvalidOperationException("JobDataCache cannot be null. Reopen the job and try again.");
                if (j == null)
                    throw new InvalidOperationException("Job cannot be null. Reopen the job and try again.");
                _reportService.ShowReport(CalvobexReport.OperableWindowReport);
            }
            catch (Exception ex)
            {
                // The error text is shown directly to the user, and the null-conditional skips the
                // toast when no Toaster is attached. Logging then passes false, unlike most
                // handlers here.
                Toaster?.ShowError(ex.Message);
                _errorLogger.Catch(ex, false);
            }
        }

        #endregion

        #region Labor Configurations Command

        public DelegateCommand OpenLaborConfigurationsCommand
        {
            get { return _openLaborConfigurationsCommand ?? (_openLaborConfigurationsCommand = new DelegateCommand(OpenLaborConfigruations)); }
        }

        /// <summary>
        /// Tracks the page view, then navigates the documents region to the labor hub, using
        /// parameters built to select the LaborRulesets tab.
        /// </summary>
        private void OpenLaborConfigruations()
        {
            try
            {
                _telemetry.TrackPageView(TrackedPages.LaborConfigurations.DescriptionAttr());
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, "LaborHubView", LaborHubNavigation.Create(LaborHubTab.LaborRulesets));
                return;
            }
            catch (Exception exc)
            {
                _errorLogger.Catch(exc, true);
            }
        }

        #endregion

        #region Edior Settings Command

        public DelegateCommand OpenEditorSettingsCommand
        {
            get { return _openEditorSettingsCommand ?? (_openEditorSettingsCommand = new DelegateCommand(OpenEditorSettings)); }
        }

        void OpenEditorSettings()
        {
            try
            {
                // The settings hub is opened on its General tab through the "Tab" navigation
                // parameter.
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, ViewNames.SettingsHubView, new NavigationParameters
                {
                    { "Tab", SettingsHubTab.General }
                });
            }
            catch (Exception ex)
            {
                Toaster?.ShowError(ex.Message);
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Compares the beta flag stored in the roaming settings service with this view model's
        /// EnableBetaFeatures. newSettings is only checked for null. Stored true with the view
        /// model false turns beta on without a restart. Stored false with the view model true turns
        /// it off and restarts. Equal values change nothing.
        /// </summary>
        private void OnEditorSettingsUpdated(RoamingUserSettings newSettings)
        {
            try
            {
                if (newSettings == null)
                    return;

                // The value comes from the settings service, not from newSettings, so this relies
                // on the service already holding the updated settings.
                bool currentValue = _userSettingsService.RoamingUserSettings.EditorSettings.EnableBetaFeatures;
                
                if (currentValue && !EnableBetaFeatures)
                {
                    EnableBetaFeatures = currentValue;
                    // The application-wide "BetaEnabled" resource is updated in both branches, so
                    // it stays equal to EnableBetaFeatures.
                    Application.Current.Resources["BetaEnabled"] = EnableBetaFeatures;
                    var parms = new NavigationParameters
                    {
                        { "Activate", false },
                        { "user", User }
                    };
                    // Both beta tool views are requested with Activate=false and the current user,
                    // so they are added to the documents region.
                    RegionManager.RequestNavigate(RegionNames.DocumentsRegion, "ArchesToolTabContainer", parms);
                    RegionManager.RequestNavigate(RegionNames.DocumentsRegion, "StopAdapterToolTabView", parms);
                }
                else if (EnableBetaFeatures && !currentValue)
                {
                    // User is trying to disable beta while it's currently enabled - require restart
                    EnableBetaFeatures = currentValue;
                    Application.Current.Resources["BetaEnabled"] = EnableBetaFeatures;
                    // The message is shown before Restart is called, so the user sees it before
                    // the application restarts.
                    MessageDialog.ShowMessage("Beta features have been disabled. The application must restart to apply changes.", "Beta Features Disabled");
                    ApplicationRestart.Restart();
                }
            }
            catch (Exception ex)
            {
                Toaster?.ShowError(ex.Message);
                _errorLogger.Catch(ex, true);
            }
        }

        #endregion

        #region Settings Dock Command

        public DelegateCommand OpenSettingsDockCommand
        {
            get { return _openSettingsDockCommand ?? (_openSettingsDockCommand = new DelegateCommand(OpenSettingsDock)); }
        }

        /// <summary>
        /// Uses the same Activate=false and user parameters as the beta tool views, targeting the
        /// settings dock view.
        /// </summary>
        void OpenSettingsDock()
        {
            // move to its own region instead of floating dock
            RegionManager.RequestNavigate(RegionNames.DocumentsRegion, ViewNames.SettingsDockView, new NavigationParameters
            {
                { "Activate", false },
                { "user", User }
            });
        }

        #endregion

        #region Team Settings Command

        public DelegateCommand OpenTeamSettingsCommand
        {
            get { return _openTeamSettingsCommand ?? (_openTeamSettingsCommand = new DelegateCommand(OpenTeamSettings)); }
        }

        /// <summary>
        /// Opens the hub on its Team tab and passes this view model's Toaster as "ParentToaster" to
        /// the target view.
        /// </summary>
        void OpenTeamSettings()
        {
            // move to its own region instead of floating dock
            RegionManager.RequestNavigate(RegionNames.DocumentsRegion, ViewNames.SettingsHubView, new NavigationParameters
            {
                { "Tab", SettingsHubTab.Team },
                { "ParentToaster", Toaster }
            });
        }

        #endregion

        #region Team Links Command

        public DelegateCommand OpenTeamLinksCommand
        {
            get { return _openTeamLinksCommand ?? (_openTeamLinksCommand = new DelegateCommand(OpenTeamLinks)); }
        }

        void OpenTeamLinks()
        {
            // Uses the RequestNavigate overload that takes a completion callback before the
            // parameters. The callback receives the navigation result.
            RegionManager.RequestNavigate(RegionNames.DocumentsRegion, ViewNames.SettingsHubView, (result) =>
            {
                if (result.Error != null)
                {
                }
            }, new NavigationParameters
            {
                { "Tab", SettingsHubTab.TeamLinks }
            });
        }

        #endregion

        #region Theme Toggle Command

        public DelegateCommand ToggleThemeCommand
        {
            get { return _toggleThemeCommand ?? (_toggleThemeCommand = new DelegateCommand(ToggleTheme)); }
        }

        void ToggleTheme()
        {
            // Decides from the effective theme rather than the configured mode. A dark effective
            // theme switches to Light, and any other switches to Dark. The result is always an
            // explicit Light or Dark mode.
            var newMode = _themeManager.EffectiveTheme == EffectiveTheme.Dark
                ? Core.Infrastructure.Theming.ThemeMode.Light
                : Core.Infrastructure.Theming.ThemeMode.Dark;
            _themeManager.SetMode(newMode);
        }

        #endregion

        #region Timers and Polling

        public string JobUpdateStatusText
        {
            get => _jobUpdateStatusText;
            set => SetProperty(ref _jobUpdateStatusText, value);
        }

        public string ProposalImageStatusText
        {
            get => _proposalImageStatusText;
            set => SetProperty(ref _proposalImageStatusText, value);
        }

        /// <summary>
        /// Computed from ProposalImageStatusText with no backing field, so it raises no change
        /// notification itself. OnProposalImageStatus raises it after changing the text.
        /// </summary>
        public bool IsProposalImageBannerVisible => !string.IsNullOrWhiteSpace(ProposalImageStatusText);

        public JobUpdateStatusKind JobUpdateStatus
        {
            get => _jobUpdateStatus;
            set => SetProperty(ref _jobUpdateStatus, value);
        }

        public int StatusBarJobAlerts
        {
            get => _statusBarJobAlerts;
            set => SetProperty(ref _statusBarJobAlerts, value);
        }

        public Color StatusBarJobAlertsColor
        {
            get => _statusBarJobAlertsColor;
            set => SetProperty(ref _statusBarJobAlertsColor, value);
        }

        public bool JobAlertContainsErrors
        {
            get => _jobAlertContainsErrors;
            set
            {
                SetProperty(ref _jobAlertContainsErrors, value);
                this.RaisePropertyChanged("JobAlertContainsErrors");
            }
        }

        /// <summary>
        /// Set by UpdateJobAlertNumber: true only when the open job has at least one unsilenced
        /// alert.
        /// </summary>
        public bool JobAlerts
        {
            get => _noJobAlerts;
            set
            {
                SetProperty(ref _noJobAlerts, value);
                this.RaisePropertyChanged("JobAlerts");
            }
        }

        public bool IsErrorModalVisible
        {
            get => _isErrorModalVisible;
            set => SetProperty(ref _isErrorModalVisible, value);
        }

        public string ErrorModalMessage
        {
            get => _errorModalMessage;
            set => SetProperty(ref _errorModalMessage, value);
        }

        /// <summary>
        /// Sets <see cref="StatusBarJobAlerts"/> to the total number of job errors, but sets <see cref="JobAlerts"/> to false
        /// if there are no alerts to show.
        /// </summary>
        private void UpdateJobAlertNumber()
        {
            if (Job == null)
            {
                JobAlerts = false;
                return;
            }
            // Only entries whose Code is not in the job's SilencedCodes are counted. For example,
            // three errors with one silenced code give a count of 2.
            StatusBarJobAlerts = _errorListService.JobErrors.Where(a => !Job.SilencedCodes.Contains(a.Code)).Count();
            // With nothing to show, the badge is hidden and the previous color and error flag are
            // left as they were.
            if (StatusBarJobAlerts == 0)
            {
                JobAlerts = false;
                return;
            }

            JobAlerts = true;

            // Any unsilenced Error-severity entry makes the badge red. Warnings alone make it dark orange.
            if (_errorListService.JobErrors.Where(e => e.Severity == ErrorSeverity.Error && !Job.SilencedCodes.Contains(e.Code)).Count() > 0)
            {
                // JobErrors is enumerated again here with the same silencing filter, this time
                // restricted to Error severity.
                StatusBarJobAlertsColor = Colors.Red;
                JobAlertContainsErrors = true;
            }
            else
            {
                StatusBarJobAlertsColor = Colors.DarkOrange;
                JobAlertContainsErrors = false;
            }
        }

        private void OnProposalImageStatus(string message)
        {
            // A null message becomes an empty string, which makes the banner hidden.
            ProposalImageStatusText = message ?? "";
            RaisePropertyChanged(nameof(IsProposalImageBannerVisible));
        }

        /// <summary>
        /// Handles a failed job patch, checking three cases in order. A forbidden response shows
        /// its detail message or a default permission message. An API error whose problem type ends
        /// in an API-version marker asks for an update and is not logged. Anything else shows a
        /// generic message with args.ErrorMessage. Each case opens the error modal.
        /// </summary>
        private void OnJobPatchUpdateFailed(object sender, JobUpdateFailedEventArgs args)
        {
            if (args.OriginalException.TryGetForbiddenDetails(out var ex, out var details))
            {
                // Falls back to the built-in permission text when the forbidden details are null
                // or carry a blank message.
                var message = !string.IsNullOrWhiteSpace(details?.Message)
                    ? details.Message
                    : "You do not have permission to edit jobs you did not create.";

                ErrorModalMessage = $"{message}\n\nClick CONTINUE to discard your unsaved changes and reload the job from the server.";
                IsErrorModalVisible = true;
                _errorLogger.Catch2(args.OriginalException, false);
                return;
            }

            if (args.OriginalException is ApiException apiEx)
            {
                ProblemDetails problemDetails = null;
                // Parse failures are swallowed, so a non-JSON response body falls through to the
                // generic failure message.
                try { problemDetails = JsonConvert.DeserializeObject<ProblemDetails>(apiEx.Response); } catch { /* ignore parse issues */ }

                if (problemDetails != null && problemDetails.Type != null)
                {
                    // Matching on the suffix accepts any URI prefix before "/missing_api_version"
                    // or "/api_version_too_old".
                    if (problemDetails.Type.EndsWith("/missing_api_version") ||
                        problemDetails.Type.EndsWith("/api_version_too_old"))
                    {
                        ErrorModalMessage =
                            "Failed to update Job.\n\n" +
                            "The application appears to be using an older API Version and requires an update. " +
                            "Try restarting the application. Contact tech support if the issue persists after restarting it.";
                        IsErrorModalVisible = true;
                        return;
                    }
                }
            }

            // Every modal text ends by pointing at CONTINUE because dismissing the modal calls
            // RestoreJobFromServer, discarding unsaved changes.
            ErrorModalMessage = $"Failed to update job.\n\nError log sent to CALVOBEX.\n\nIf you are seeing this in a consistent manner contact support with the job name and the nature of the occurrence.\n\n{args.ErrorMessage}\n\nClick CONTINUE to restore to last saved state.";
            IsErrorModalVisible = true;
            _errorLogger.Catch2(args.OriginalException, false);
        }

        private void OnJobPatchUpdateSending(object sender, EventArgs args)
        {
            // Sending, pending and completed events each set the status kind and its text
            // together, so the two always describe the same state.
            JobUpdateStatus = JobUpdateStatusKind.Saving;
            JobUpdateStatusText = $"Job saving...";
        }

        private void OnJobPatchUpdatePending(object sender, EventArgs args)
        {
            JobUpdateStatus = JobUpdateStatusKind.Pending;
            JobUpdateStatusText = $"Job modified...";
        }

        private void OnJobPatchUpdateCompleted(object sender, EventArgs args)
        {
            JobUpdateStatus = JobUpdateStatusKind.Saved;
            // The time is the local clock in 12-hour form with an AM/PM designator, such as "2:07
            // PM".
            JobUpdateStatusText = $"Job saved at {DateTime.Now.ToString("h:mm tt")}";
        }

        public DelegateCommand DismissErrorModalCommand
        {
            get { return _dismissErrorModalCommand ?? (_dismissErrorModalCommand = new DelegateCommand(DismissErrorModalAction)); }
        }

        /// <summary>
        /// Clears the modal first, then restores with the announcement enabled. This runs for every
        /// error type that opened the modal, not only forbidden ones.
        /// </summary>
        private void DismissErrorModalAction()
        {
            IsErrorModalVisible = false;
            ErrorModalMessage = "";
            // If we're showing this modal due to a failed patch which is failed due to forbidden, clicking continue should refresh the job
            // from the API and close the job. It has the side effect though of also refreshing the job on other error types
            // when some of them may not desire to be refreshed but it's safer to include them.
            RestoreJobFromServer();
        }

        /// <summary>
        /// Closes the open job without saving and publishes a request to reopen it by Id. Callers
        /// from the remote-sync path pass false to suppress the final message. The no-job and
        /// failure messages are still shown in that case.
        /// </summary>
        private void RestoreJobFromServer(bool announceRestore = true)
        {
            try
            {
                // Ignore if no job is open
                if (_appService.Job == null)
                {
                    MessageDialog.ShowMessage("No job is currently open to restore.", "Restore Job");
                    return;
                }

                // Store the job ID for reopening
                var jobId = _appService.Job.Id;
                // The Id and Name are read before the job is closed, so both are available for the
                // reopen request and the message whatever closing does to Job.
                var jobName = _appService.Job.Name;

                // Close the current job without saving (Note that since CloseJobWithoutSaving is blocked we'll expect noop if jobs update queue processing fails)
                _appService.CloseJobWithoutSaving();

                // Trigger reopening of the job from server with last saved state
                var requestEvent = new RequestOpenJobEventArgs("OpenJob", jobId);
                // Reopening is left to whichever subscriber handles RequestOpenJobEvent. This
                // method only publishes the request.
                EventAggregator.GetEvent<RequestOpenJobEvent>().Publish(requestEvent);

                if (announceRestore)
                    MessageDialog.ShowMessage($"The job '{jobName}' has been reopened from the server with the last saved state.", "Job Restored");
            }
            catch (Exception ex)
            {
                // The exception is tagged with the operation name before the user is told the
                // restore failed.
                _errorLogger.Catch2(ex, true, new Dictionary<string, object>
                {
                    { "Operation", "RestoreJobFromServer" }
                });
                MessageDialog.ShowMessage("An error occurred while restoring the job from the server.", "Restore Job");
            }
        }

        #region Job Tracking

        /// <summary>
        /// Ignores null notifications, notifications arriving while no job is open, and
        /// notifications for a different job Id under a case-sensitive ordinal compare. Matching
        /// ones are queued to the remote sync service, not applied here.
        /// </summary>
        private void OnJobChanged(JobChangedNotification change)
        {
            if (_appService.Job == null || change == null)
                return;

            if (!string.Equals(_appService.Job.Id, change.JobId, StringComparison.Ordinal))
                return;

            _remoteJobSyncService.Enqueue(change);
        }

        /// <summary>
        /// Swaps in the job delivered by the sync service and raises the busy overlay. The overlay
        /// is cleared in the finally of OnRemoteJobApplyCompleted.
        /// </summary>
        private void OnRemoteJobDocumentReplaced(object sender, RemoteJobDocumentReplacedEventArgs e)
        {
            Job = e.Job;
            IsBusy = true;
            BusyMessage = "Updating elevations...";

            // Blank actor or command values fall back to generic wording in the toast.
            var actor = string.IsNullOrWhiteSpace(e.Notification.Actor) ? "another session" : e.Notification.Actor;
            var cmd = string.IsNullOrWhiteSpace(e.Notification.Command) ? "an update" : e.Notification.Command;

            Toaster?.ShowInformation($"Job updated by {actor} ({cmd}), elevations redrawing");
        }

        /// <summary>
        /// Handles the end of a remote apply, checking three cases in order. A conflict prompts the
        /// user. A failed fetch restores the job from the server silently. Otherwise elevations are
        /// rebound, keeping the previously active elevation Id. Every path, including an exception,
        /// clears the busy overlay in the finally block.
        /// </summary>
        private void OnRemoteJobApplyCompleted(object sender, RemoteJobApplyCompletedEventArgs e)
        {
            try
            {
                if (e.Conflict)
                {
                    var actor = string.IsNullOrWhiteSpace(e.Notification.Actor) ? "another session" : e.Notification.Actor;
                    var cmd = string.IsNullOrWhiteSpace(e.Notification.Command) ? "an update" : e.Notification.Command;

                    var take = MessageDialog.WarningPrompt(
                        $"This job was changed by {actor} ({cmd}) while you have unsaved edits on the same elevation(s).\n\n" +
                        "Yes = take their changes and discard your unsaved edits.\n" +
                        "No = keep your edits (saving may fail until you reopen).",
                        "Job changed");

                    // Yes starts ApplyTakingTheirsAsync without awaiting it, so this method
                    // returns and clears the busy state while that apply is still running.
                    if (take)
                        _ = _remoteJobSyncService.ApplyTakingTheirsAsync(e.Notification);

                    return;
                }

                if (e.FetchFailed)
                {
                    // false suppresses the "Job Restored" message for this automatic restore.
                    RestoreJobFromServer(false);
                    return;
                }

                RebindElevationsAfterRemoteSync(e.PreviousActiveElevationId);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, new Dictionary<string, object>
                {
                    { "Operation", "RemoteJobSync" }
                });
                // Any exception during conflict handling or rebinding is logged, then the job is
                // restored from the server as a fallback.
                RestoreJobFromServer(false);
            }
            finally
            {
                IsBusy = false;
                BusyMessage = null;
            }
        }

        #endregion

        private void OnHubReconnected(string message)
        {
            // Reconnecting sets HubConnectionLost and the busy overlay, and reconnecting
            // successfully clears both.
            HubConnectionLost = false;
            BusyMessage = null;
            IsBusy = false;
        }

        private void OnHubReconnecting(string message)
        {
            HubConnectionLost = true;
            BusyMessage = "Connection interrupted. Attempting to reconnect...";
            IsBusy = true;
        }

        private void OnHubConnectionClosed(string obj)
        {
            // Only the message changes here, so the overlay and HubConnectionLost stay set from
            // the reconnecting state.
            BusyMessage = "Connection interrupted. Failed to reconnect.";
        }

        #endregion

        #region Send Job To Tech Support

        public DelegateCommand SendJobToTechSupportCommand
        {
            // Enabled whenever a job is open, without the job-data-cache condition the report
            // commands add. It is re-queried when HasOpenJob changes.
            get { return _sendJobToTechSupportCommand ?? (_sendJobToTechSupportCommand = new DelegateCommand(SendJobToTechSupport, () => HasOpenJob).ObservesProperty(() => HasOpenJob)); }
        }


        #endregion
    }
}
