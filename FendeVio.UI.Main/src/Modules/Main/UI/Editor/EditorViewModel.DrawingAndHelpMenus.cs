/*
 * Handles the editor's drawing, export, help and job menu commands, plus the handlers that react
 * to a job being opened, changed, deleted or closed. The rendering menu items change how the app
 * draws, either through a saved local setting or the Windows GPU preference for the app. They
 * check that the change took effect and then restart the app. The export commands read the open
 * job and its data cache from the app service, then hand elevation data to dialogs or to a DWG/DXF
 * writer. The help window is created on its own STA thread, and a shared reference on AppService
 * makes sure only one exists at a time. The job handlers reset menu state, document panes and the
 * pending cache flag as a job comes and goes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using FendeVio.Models;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.Modules.Main.UI.PatchNotes;
using FendeVio.Modules.Main.UI.ShopDrawings;
using FendeVio.Core.Services;
using FendeVio.UI.Main.Services;
using FendeVio.UI.Main.UI.Feedback;
using FendeVio.Core.Infrastructure;
using Prism;
using Prism.Commands;
using DelegateCommand = Prism.Commands.DelegateCommand;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using CalvaVex.MVVM.Dialogs;
using Telerik.Windows.Controls;
using ToastNotifications.Messages;
using ToastNotifications;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Utils;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Settings;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main;
using FendeVio.UI.Main.UI.Editor;
using FendeVio.Processing;
using FendeVio.LocalCache;
using FendeVio.Core.Processing;
using FendeVio.Core;
using FendeVio.Core.Metadata;
using CalvaVex.MVVM.Controls;

namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
{
    /// <summary>
    /// Enabled only while a job is open and a data cache exists. Prism's ObservesProperty re-checks
    /// that condition when HasOpenJob changes.
    /// </summary>
    public DelegateCommand ClearFirstElevationMetadataCommand => _clearFirstElevationMetadataCommand ??= new DelegateCommand(ClearFirstElevationMetadata, () => HasOpenJob && _appService.JobDataCache != null).ObservesProperty(() => HasOpenJob);

    /// <summary>
    /// Clears the metadata of the first entry the cache's Values collection yields, which is not
    /// necessarily the first elevation in the job. Any exception is logged instead of reaching the
    /// menu.
    /// </summary>
    private void ClearFirstElevationMetadata()
    {
        try
        {
            // The cache is checked again here because it can be cleared between the enabled-state
            // check and the click.
            if (_appService.JobDataCache == null)
            {
                QuickToaster?.ShowError("No job data cache available.");
                return;
            }

            var firstElevation = _appService.JobDataCache.Elevations.Values.FirstOrDefault();
            if (firstElevation == null)
            {
                QuickToaster?.ShowError("No elevations found in the job.");
                return;
            }

            // The elevation stays in the cache with no metadata. ExportElevations skips elevations
            // whose cached metadata is null, so this one drops out of DWG/DXF exports until its
            // metadata is rebuilt.
            firstElevation.Metadata = null;
            QuickToaster?.ShowSuccess($"Cleared metadata for elevation '{firstElevation.Mark}'");
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
    }

    /// <summary>
    /// Evaluated on every read and names the action that would flip the current mode. For example,
    /// a software-only process shows "Enable Hardware Acceleration...".
    /// </summary>
    public string HardwareAccelerationMenuHeader =>
        SoftwareRenderingMode.IsSoftwareOnly
            ? "Enable Hardware Acceleration..."
            : "Disable Hardware Acceleration...";

    /// <summary>
    /// Reads the Windows preference on every get. Any state other than HighPerformance, including
    /// Unavailable, shows the option to turn high performance on.
    /// </summary>
    public string HighPerformanceGpuMenuHeader =>
        UserGpuPreference.Read().State == UserGpuPreferenceState.HighPerformance
            ? "Use Default GPU..."
            : "Use High Performance GPU...";

    public DelegateCommand ToggleSoftwareRenderingCommand =>
        _toggleSoftwareRenderingCommand ??= new DelegateCommand(ToggleSoftwareRendering);

    public DelegateCommand ToggleHighPerformanceGpuCommand =>
        _toggleHighPerformanceGpuCommand ??= new DelegateCommand(
            ToggleHighPerformanceGpu);

    public DelegateCommand SendSystemInformationCommand =>
        _sendSystemInformationCommand ??= new DelegateCommand(SendSystemInformation);

    /// <summary>
    /// Each branch follows the same steps: confirm with the user, save the opposite setting, read
    /// it back to verify, then restart. Declining either prompt returns with nothing changed.
    /// </summary>
    private void ToggleSoftwareRendering()
    {
        try
        {
            if (SoftwareRenderingMode.IsSoftwareOnly)
            {
                var enable = MessageDialog.Prompt(
                    "FendeVio is currently drawing without hardware acceleration.\r\n\r\n" +
                    "It will now restart and turn hardware acceleration back on.\r\n\r\n" +
                    "Any unsaved changes will be lost when the app restarts. Restart now?",
                    "Enable Hardware Acceleration");
                if (!enable)
                    return;

                // The new value is read back right away. If the setting still reports disabled,
                // the save did not take, and the restart is skipped so the app does not come back
                // in the same mode.
                _localUserSettingsService.SaveLocalSetting(
                    LocalSettingConstants.DisableHardwareAcceleration,
                    false);

                if (IsDisableHardwareAccelerationSettingEnabled())
                {
                    MessageDialog.ShowMessage(
                        "Hardware acceleration could not be turned on. Please contact CALVOBEX support.",
                        "Enable Hardware Acceleration");
                    return;
                }
            }
            else
            {
                var disable = MessageDialog.Prompt(
                    "FendeVio will restart with hardware acceleration turned off and draw using software rendering. " +
                    "The app may feel slower while this is off.\r\n\r\n" +
                    "Choose Enable Hardware Acceleration to turn it back on.\r\n\r\n" +
                    "Any unsaved changes will be lost when the app restarts. Restart now?",
                    "Disable Hardware Acceleration");
                if (!disable)
                    return;

                _localUserSettingsService.SaveLocalSetting(
                    LocalSettingConstants.DisableHardwareAcceleration,
                    true);

                // In this branch, success means the setting now reads as enabled, which is the
                // opposite of the check above.
                if (!IsDisableHardwareAccelerationSettingEnabled())
                {
                    MessageDialog.ShowMessage(
                        "Hardware acceleration could not be turned off. Please contact CALVOBEX support.",
                        "Disable Hardware Acceleration");
                    return;
                }
            }

            // Reached only after the user confirmed and the saved value was verified. As the
            // prompts warn, unsaved work is lost here.
            SoftwareRenderingMode.RestartApp();
        }
        catch (Exception ex)
        {
            // Failures in the dialogs, the settings store or the restart are caught and logged, so
            // the menu action cannot bring down the app.
            _errorLogger.Catch(ex, false);
        }
    }

    /// <summary>
    /// Works like ToggleSoftwareRendering, but it changes the Windows per-app GPU preference
    /// instead of a local setting. An Unavailable state stops before any prompt.
    /// </summary>
    private void ToggleHighPerformanceGpu()
    {
        try
        {
            // A single snapshot decides the branch, so the action is based on the preference as it
            // stood when the menu was clicked.
            var snapshot = UserGpuPreference.Read();
            if (snapshot.State == UserGpuPreferenceState.Unavailable)
            {
                MessageDialog.ShowMessage(
                    "FendeVio could not read Windows' GPU preference for this app. Please contact CALVOBEX support.",
                    "GPU Preference");
                return;
            }

            if (snapshot.State == UserGpuPreferenceState.HighPerformance)
            {
                var useDefault = MessageDialog.Prompt(
                    "FendeVio is currently requesting Windows' high-performance GPU.\r\n\r\n" +
                    "It will now restart and let Windows choose the GPU again.\r\n\r\nAny unsaved changes will be lost " +
                    "when the app restarts. Restart now?",
                    "Use Default GPU");
                if (!useDefault)
                    return;

                // The Try methods report failure through their return value. On false, the restart
                // is skipped and the user is told the change did not happen.
                if (!UserGpuPreference.TryRestoreDefault())
                {
                    MessageDialog.ShowMessage(
                        "The high-performance GPU preference could not be turned off. Please contact CALVOBEX support.",
                        "Use Default GPU");
                    return;
                }
            }
            else
            {
                var useHighPerformance = MessageDialog.Prompt(
                    "FendeVio will restart and ask Windows to use the high-performance GPU for this app.\r\n\r\n" +
                    "Choose Use Default GPU to remove that preference.\r\n\r\nAny unsaved changes will be lost " +
                    "when the app restarts. Restart now?",
                    "Use High Performance GPU");
                if (!useHighPerformance)
                    return;

                if (!UserGpuPreference.TryEnableHighPerformance())
                {
                    MessageDialog.ShowMessage(
                        "The high-performance GPU preference could not be turned on. Please contact CALVOBEX support.",
                        "Use High Performance GPU");
                    return;
                }
            }

            SoftwareRenderingMode.RestartApp();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, false);
        }
    }

    /// <summary>
    /// The diagnostics service is resolved from the container on each click. Its callback reports
    /// busy state and message text, which are mapped onto this view model's busy overlay. Because
    /// this is async void, the catch here is the only place its exceptions are handled.
    /// </summary>
    private async void SendSystemInformation()
    {
        try
        {
            var diagnosticsService = _containerProvider.Resolve<TroubleshootingDiagnosticsService>();
            await diagnosticsService.SendAsync((busy, message) =>
            {
                IsBusy = busy;
                BusyMessage = message;
            });
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, false);
        }
    }

    /// <summary>
    /// Accepts the stored value either as a boolean or as text. For example, true, "True" and
    /// "TRUE" count as enabled, while false, "false", a missing value (which defaults to false) or
    /// any other type count as not enabled.
    /// </summary>
    private bool IsDisableHardwareAccelerationSettingEnabled()
    {
        var value = _localUserSettingsService.LoadLocalSetting(
            LocalSettingConstants.DisableHardwareAcceleration,
            false);

        return value is true || value is string text && string.Equals(text, bool.TrueString, StringComparison.OrdinalIgnoreCase);
    }

    public DelegateCommand RefreshCommand => _refresh ??= new DelegateCommand(Refresh);

    /// <summary>
    /// Marks the active elevation's model dirty and then reprocesses it. Nothing happens when no
    /// elevation is active.
    /// </summary>
    private async void Refresh()
    {
        if (_appService.ActiveElevation != null)
        {
            _appService.ActiveElevation.Model.IsDirty = true;
            await _appService.ProcessActiveElevation();
        }
    }

    public DelegateCommand OpenShopDrawingsCommand => _openShopDrawingsCommand ??= new DelegateCommand(OpenShopDrawings);

    /// <summary>
    /// The page view is recorded before the job check, so clicks with no job open are counted too.
    /// Each elevation is wrapped with the framing system whose Id equals the elevation's FrameId.
    /// The wrapper's FramingSystem is null when no framing system matches.
    /// </summary>
    private void OpenShopDrawings()
    {
        try
        {
            _telemetry.TrackPageView(TrackedPages.ShopDrawings.DescriptionAttr());

            if (Job == null) return;

            if (WindowManager == null)
            {
                // The thrown exception is caught below and logged, so a missing window manager
                // shows up as a logged error instead of a silent no-op.
                throw new NullReferenceException("WindowManager was not set in OpenShopDrawings");
            }

            var elevationWrappers = new List<ElevationWrapper>();
            foreach (var elevation in Job.Elevations)
            {
                // Copied to a local so the lookup lambda captures a plain value for this
                // elevation.
                var elevationId = elevation.FrameId;

                elevationWrappers.Add(new ElevationWrapper(elevation)
                {
                    FramingSystem = Job.FramingSystems
                        .FirstOrDefault(fs => fs.Id == elevationId)
                });
            }

            // The dialog reads the list under the "elevationWrappers" key, so this key must match
            // what ShopDrawingsView expects.
            WindowManager.ShowDialog("ShopDrawingsView", new NavigationParameters
            {
                { "elevationWrappers", elevationWrappers }
            });
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
    }

    public DelegateCommand OpenCoverPageViewCommand => _openCoverPageViewCommand ??= new DelegateCommand(OpenCoverPageView);

    private void OpenCoverPageView()
    {
        try
        {
            // Opens without checking for an open job. Any failure to show the dialog is logged.
            WindowManager.ShowDialog("CoverPageView");
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
    }

    public DelegateCommand OpenGlassDrawingsCommand => _openGlassDrawingsCommand ??= new DelegateCommand(OpenGlassDrawings);

    /// <summary>
    /// Builds the same elevation-to-framing-system wrappers as OpenShopDrawings but opens the glass
    /// view, and records no telemetry.
    /// </summary>
    private void OpenGlassDrawings()
    {
        try
        {
            if (Job == null) return;

            if (WindowManager == null)
            {
                throw new NullReferenceException("WindowManager was not set in OpenGlassDrawings");
            }

            var elevationWrappers = new List<ElevationWrapper>();
            foreach (var elevation in Job.Elevations)
            {
                var elevationId = elevation.FrameId;

                elevationWrappers.Add(new ElevationWrapper(elevation)
                {
                    FramingSystem = Job.FramingSystems
                        .FirstOrDefault(fs => fs.Id == elevationId)
                });
            }

            WindowManager.ShowDialog("GlassDrawingsView", new NavigationParameters
            {
                { "elevationWrappers", elevationWrappers }
            });
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
    }

    public DelegateCommand ExportElevationsCommand => _exportElevationsCommand ??= new DelegateCommand(ExportElevations);

    /// <summary>
    /// Runs these steps in order: validate the job and cache, load user and team settings, build a
    /// glass colour map, create the exporter, collect metadata, ask for a file path, fetch and
    /// compile CAD details, build the document on a worker thread, then write it. A file locked by
    /// another program gets its own toast.
    /// </summary>
    private async void ExportElevations()
    {
        try
        {
            var job = _appService.Job;
            var jobCache = _appService.JobDataCache;

            if (job == null)
                throw new InvalidOperationException("job cannot be null");
            if (jobCache == null)
                throw new InvalidOperationException("jobCache cannot be null");

            // Roaming settings are fetched before the vendor check. The vendor is still required,
            // because its IsMetric flag chooses the exporter's units.
            var settings = await _apiClient.RoamingUserSettings.GetAsync();
            if (job.Vendor is null)
            {
                throw new InvalidOperationException("Vendor was not set on the job properly.");
            }

            // Build glass type color map from job glass definitions + team/user default colors
            var glassTypeColors = new Dictionary<string, System.Drawing.Color>();
            // Job-defined colours are added first, then team predefined colours overwrite any
            // matching key. For example, if the job gives "G1" red and the team gives "G1" blue,
            // the export uses blue. A null CustomGlassTypes list counts as empty, and glass types
            // without a DisplayColor add nothing.
            foreach (var gt in job.CustomGlassTypes ?? new List<GlassType>())
            {
                if (gt.DisplayColor.HasValue)
                    glassTypeColors[gt.Id] = gt.DisplayColor.Value;
            }

            // Team settings may be null. In that case the exporter gets null layer configurations
            // and the Legacy handing convention.
            var teamWbpSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
            var predefinedColors = teamWbpSettings?.PredefinedGlassTypeColors;
            if (predefinedColors != null)
            {
                foreach (var kvp in predefinedColors)
                    glassTypeColors[kvp.Key] = kvp.Value;
            }

            // Create the export service
            var exporter = new ElevationDrawingExporter(job,
                settings.GetShopDrawingLayerSettings(teamWbpSettings?.DrawingSettingsConfigurations), job.Vendor.IsMetric,
                glassTypeColors, teamWbpSettings?.HandingConvention ?? HandingConvention.Legacy, settings.EditorSettings.ExportInvisibleLayers);

            // Get metadata from job
            var cache = jobCache.Elevations;
            // The list is filled in job.Elevations order, not cache order, so the exported
            // elevations follow the job's order. Elevations with no cache entry or null metadata
            // are skipped.
            var metadatas = new List<ElevationMetadata>(cache.Count);
            foreach (var elevation in job.Elevations)
            {
                if (cache.TryGetValue(elevation.Id, out var ec) && ec.Metadata != null)
                    metadatas.Add(ec.Metadata);
            }

            // Prompt the user to save the file
            var job1 = job;
            // The suggested file name is the job name, trimmed, with double quotes and backslashes
            // removed. For example, a job named  My "A" Job  becomes My A Job.
            var filePath = _fileService.SaveFileDialog("AutoCAD .dwg|*.dwg|AutoCAD .dxf|.dxf", job1.Name.Trim()
                .Replace(@"""", string.Empty)
                .Replace(@"\", string.Empty));

            // A null path means the user cancelled the dialog, so nothing is written.
            if (filePath == null)
                return;
            // A path ending in neither .dwg nor .dxf gets .dwg appended, which makes DWG the
            // default format.
            if (!filePath.EndsWith(".dwg") && !filePath.EndsWith(".dxf"))
                filePath += ".dwg";

            // Export elevations on a background thread to avoid blocking the UI
            var reporter = new Progress<string>(_ =>
            {
            });

            // The CAD detail files for all elevations are looked up by key, fetched through the
            // API, and compiled into per-elevation details that the exporter places in the
            // document.
            var elevations = job.Elevations;
            var _assemblyDetailCompiler = new AssemblyDetailCompiler();
            var cadDetailsRefs = _assemblyDetailCompiler.GetAssemblyDetailFileKeysForElevations(job, elevations);
            var cadDetailFiles = await _apiClient.CadDetails.GetAllCadDetailsAsCadFileInstances(job, cadDetailsRefs);
            var elevationDetails = _assemblyDetailCompiler.CompileAssemblyDetailFilesIntoElevationDetails(job, elevations, cadDetailFiles.ToList());
            
            // Create the document with all elevations on a background thread
            var doc = await Task.Run(() => exporter.CreateDocumentWithElevations(metadatas, reporter, CancellationToken.None, elevationDetails));

            // Report progress
            ((IProgress<string>)reporter).Report("Writing model to file.");

            // Write the file using devDept Eyeshot
            var work = new devDept.Eyeshot.Translators.WriteAutodesk(new devDept.Eyeshot.Translators.WriteAutodeskParams(doc), filePath);
            // DoWork runs synchronously on the calling thread after the background document build
            // returns. If the target file is locked, it throws the sharing error handled below.
            work.DoWork();

            ((IProgress<string>)reporter).Report("Export complete.");

            // Show success notification
            Toaster?.ShowSuccessfulExportWithOpenFileLocationAction(filePath, fileService: _fileService);
        }
        catch (Exception ex)
        {
            // A locked target file is recognised from the exception message text and shown as a
            // plain toast. All other errors go to the error logger.
            if (ex.Message.Contains("eFileSharingViolation"))
            {
                QuickToaster?.ShowError("Could not save because the file is open in another program.");
                return;
            }
            _errorLogger.Catch(ex);
        }
    }

    public DelegateCommand OpenAboutCommand => _openAboutCommand ??= new DelegateCommand(OpenAboutView);

    /// <summary>
    /// Passes the entry assembly's version to the About dialog. After ShowDialog returns, an update
    /// check is started without being awaited, so its result is not observed here.
    /// </summary>
    private void OpenAboutView()
    {
        var navigationParameters = new NavigationParameters
        {
            {"AppVersion", Assembly.GetEntryAssembly().GetName().Version}
        };
        WindowManager.ShowDialog("AboutView", navigationParameters);
        _appUpdateCheckService.CheckNowAsync();
    }

    public DelegateCommand OpenSupportCommand => _openSupportCommand ??= new DelegateCommand(OpenSupport);

    /// <summary>
    /// UseShellExecute is required to open a URL in the default browser, because .NET Core and
    /// later default it to false.
    /// </summary>
    public void OpenSupport()
    {
        Process.Start(new ProcessStartInfo
        {
            FileName = "https://support.example/",
            UseShellExecute = true
        });
    }

    public DelegateCommand OpenLeaveFeedbackCommand => _openLeaveFeedbackCommand ??= new DelegateCommand(OpenLeaveFeedback);

    /// <summary>
    /// Records the page view before launching the browser, so the view is counted even if the
    /// launch fails.
    /// </summary>
    private void OpenLeaveFeedback()
    {
        _telemetry.TrackPageView(TrackedPages.RequestVoteFeatures.DescriptionAttr());
        Process.Start(new ProcessStartInfo
        {
            FileName = "https://feedback.example/",
            UseShellExecute = true
        });
    }

    public DelegateCommand OpenBugReportCommand => _openBugReportCommand ??= new DelegateCommand(OpenBugReport);

    /// <summary>
    /// Uses Show instead of ShowDialog, so the bug report window opens alongside the editor rather
    /// than modally.
    /// </summary>
    private void OpenBugReport()
    {
        _telemetry.TrackPageView(TrackedPages.SupportBugReport.DescriptionAttr());
        WindowManager.Show("BugReportView");
    }

    public DelegateCommand ReportIssueCommand => _reportIssueCommand ??= new DelegateCommand(ReportIssue);

    /// <summary>
    /// The request carries only the current vendor's name. The other two request values are passed
    /// as null.
    /// </summary>
    private void ReportIssue()
    {
        var navigationParameters = new NavigationParameters
        {
            {
                "request", new SystemConfigurationIssueReportNavigationRequest(Vendor?.Name, null, null)
            }
        };

        WindowManager.ShowDialog("SystemConfigurationIssueReportView", navigationParameters);
    }

    public DelegateCommand StartTrainingVideosCommand => _startTrainingVideosCommand ??= new DelegateCommand(StartTrainingVideos);

    /// <summary>
    /// Failures to launch the browser are shown to the user as a toast with the exception message,
    /// not logged.
    /// </summary>
    private void StartTrainingVideos()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://training.example/training",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            QuickToaster.ShowError(ex.Message);
        }
    }

    public DelegateCommand OpenDocumentationCommand => _openDocumentationCommand ??= new DelegateCommand(OpenDocumentation);

    /// <summary>
    /// Handled like StartTrainingVideos: the page opens through the shell, and launch errors are
    /// shown as a toast.
    /// </summary>
    private void OpenDocumentation()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://docs.example/docs/16/getting-started/",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            QuickToaster.ShowError(ex.Message);
        }
    }

    public DelegateCommand ShowHelpWindowCommand => _showHelpWindowCommand ??= new DelegateCommand(ShowHelpWindow);

    /// <summary>
    /// The help window lives on its own STA thread with its own dispatcher loop, so it stays
    /// responsive independently of the main UI. AppService.HelpWindow holds the current instance.
    /// While it is set, a click only activates that window, through the window's own dispatcher
    /// because of WPF thread affinity.
    /// </summary>
    private void ShowHelpWindow()
    {
        if (AppService.HelpWindow != null)
        {
            AppService.HelpWindow.Dispatcher.InvokeAsync(() => AppService.HelpWindow.Activate());
            return;
        }

        // The help module is loaded on the calling thread before the help thread builds HelpView
        // from it.
        _moduleManager.LoadModule("HelpModule");
        var helpWindowThread = new Thread(() =>
        {
            // The size and location given here are overwritten below, either by a saved position
            // or by the same defaults set again.
            var helpWindow = ThemedDialogWindow.Create(
                title: "Help",
                width: 400,
                height: 800,
                resizeMode: ResizeMode.CanResize,
                startupLocation: WindowStartupLocation.CenterScreen);
            // Published on the new thread so later clicks find the window and reuse it instead of
            // creating another.
            AppService.HelpWindow = helpWindow;
            var helpView = new HelpView(EventAggregator, _formSettingsService)
            {
                DataContext = new HelpViewModel(EventAggregator)
            };
            
            ThemedDialogWindow.SetDialogContent(helpWindow, helpView);

            // Set it to be on top of other windows
            helpWindow.Topmost = true;

            // Geometry saved under the "HelpView" key by the Closing handler is restored here.
            // Without a saved entry, the window is centred at 400 by 800.
            var savedPosition = _formSettingsService.Load("HelpView");
            if (savedPosition != null)
            {
                helpWindow.Width = savedPosition.Width;
                helpWindow.Height = savedPosition.Height;
                helpWindow.Top = savedPosition.Top;
                helpWindow.Left = savedPosition.Left;
            }
            else
            {
                helpWindow.Width = 400;
                helpWindow.Height = 800;
                helpWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Captured so handlers running on the help thread can reach the main thread's
            // dispatcher and its Exit event.
            var appOnMainThread = Application.Current;

            // Runs on the main thread when the app exits. It closes the help window through the
            // window's dispatcher when called from another thread, which lets the Closed handler
            // shut down the help thread's dispatcher loop.
            void CloseWindowOnMainAppExit(object s, ExitEventArgs e)
            {
                if (helpWindow.CheckAccess())
                    helpWindow.Close();
                else
                    helpWindow.Dispatcher.Invoke(() => helpWindow.Close());
            }

            // Saves the geometry while the window still exists, under the same key that is loaded
            // above.
            helpWindow.Closing += (s, e) =>
            {
                _formSettingsService.Save(new FormPosition
                {
                    Left = helpWindow.Left,
                    Top = helpWindow.Top,
                    Height = helpWindow.Height,
                    Width = helpWindow.Width
                }, "HelpView");
            };

            // Clears the shared reference so the next click creates a fresh window. It then
            // removes the Exit handler on the main thread, where it was added, and shuts down this
            // thread's dispatcher, which ends Dispatcher.Run and lets the thread finish.
            helpWindow.Closed += (sender2, e2) =>
            {
                try
                {
                    AppService.HelpWindow = null;
                    appOnMainThread.Dispatcher.InvokeAsync(() =>
                    {
                        appOnMainThread.Exit -= CloseWindowOnMainAppExit;
                    });
                }
                catch (Exception ex)
                {
                    _errorLogger.Catch(ex);
                }
                helpWindow.Dispatcher.InvokeShutdown();
            };

            // The subscription is made synchronously on the main thread before the window is
            // shown, so an app exit from then on closes the help window.
            appOnMainThread.Dispatcher.Invoke(() => { appOnMainThread.Exit += CloseWindowOnMainAppExit; });

            helpWindow.Show();
            // Blocks this thread and processes the help window's messages until InvokeShutdown is
            // called in the Closed handler.
            Dispatcher.Run();
        });
        // WPF windows require an STA thread, and the apartment state must be set before Start.
        helpWindowThread.SetApartmentState(ApartmentState.STA);
        helpWindowThread.Start();
    }

    private void OnJobOpened(Job job) // when any job is opened by any means
    {
        // BeginInvoke queues the navigation to the elevation tab on the UI dispatcher, whichever
        // thread raised the event.
        Application.Current.Dispatcher.BeginInvoke(() => { RegionManager.RequestNavigate("DocumentsRegion", "ElevationToolTabView", _ => { }); });
        // Marks the new job's data cache as still waiting for initialization. JobClosedHandler
        // clears this flag.
        _pendingJobDataCacheInitialization = true;
        RefreshJobReadOnlyMenu();
    }

    private void OnJobUpdatedForReadOnlyMenu(Job job)
    {
        RefreshJobReadOnlyMenu();
    }

    /// <summary>
    /// Tells bindings to re-read the read-only toggle's header and icon and the locked-status
    /// indicator and tooltip, then re-queries whether the toggle command can run.
    /// </summary>
    private void RefreshJobReadOnlyMenu()
    {
        RaisePropertyChanged(nameof(ToggleJobReadOnlyHeader));
        RaisePropertyChanged(nameof(ToggleJobReadOnlyIconKind));
        RaisePropertyChanged(nameof(ShowLockedStatus));
        RaisePropertyChanged(nameof(LockedStatusTooltip));
        ToggleJobReadOnlyCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Fetches the current job list and clears all listed errors. If the open Job is no longer in
    /// the list, the job is closed without saving. List membership uses Job's equality.
    /// </summary>
    private async void OnJobDeleted()
    {
        try
        {
            var jobs = await _apiClient.Jobs.GetByDatasetIdAsync();
            _errorListService.ClearAllErrors();

            // That means the job was deleted
            if (!jobs.Contains(Job))
            {
                _appService.CloseJobWithoutSaving();
            }
        }
        catch (Exception e)
        {
            await _errorLogger.Catch(e);
        }
    }

    private void JobClosingHandler()
    {
        try
        {
            // Errors while closing the previous job's tabs are logged so the closing sequence
            // continues.
            CloseTabsFromPreviousJob();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
    }

    private void JobClosedHandler()
    {
        // Resets the open-job state and the pending cache flag. It then tells the job-aware
        // document panes that the job closed, clears automation tracking data, and refreshes the
        // read-only menu.
        HasOpenJob = false;
        Job = null;
        _pendingJobDataCacheInitialization = false;
        RefreshJobAwareDocumentPanes(p => p.OnActiveJobClosed());
        ClearAutomationTrackingData();
        RefreshJobReadOnlyMenu();
    }   

    /// <summary>
    /// A request with a JobId takes precedence over SelectedOption. An option other than "NewJob"
    /// or "OpenJob" with no JobId does nothing.
    /// </summary>
    private async void RequestOpenJob(RequestOpenJobEventArgs request)
    {
        try
        {
            // Returns at once while another request is marked as in progress.
            if (isOpeningJob) return;
            isOpeningJob = true;
            _logger.LogInformation("Handling RequestOpenJobEvent of type {JobType}. JobId='{JobId}'",
                request.SelectedOption, request.JobId);

            if (request.JobId != null)
            {
                await TryOpenJobAndReportFailureToTheUser(request.JobId);
            }
            else if (request.SelectedOption == "NewJob")
            {
                OpenNewJob();
            }
            else if (request.SelectedOption == "OpenJob")
            {
                OpenExistingJob();
            }
        }
        catch (Exception e)
        {
            // Any failure is logged and reported to the user with a generic "Job couldn't be
            // found" toast.
            await _errorLogger.Catch(e);
            Toaster.ShowError("Job couldn't be found");
        }
        finally
        {
            // Clears the in-progress flag and runs the fixed-panel entrance conflict check once
            // the request ends, whether it succeeded or threw.
            isOpeningJob = false;
            CheckForFixedPanelEntranceConflicts();
        }
    }

#region Close Job

    /// <summary>
    /// Enabled according to IsJobOpen and re-evaluated whenever Job changes.
    /// </summary>
    public DelegateCommand CloseJobCommand => _closeJobCommand ??= new DelegateCommand(CloseJobCommandExecute, IsJobOpen).ObservesProperty(() => Job);

    private void CloseJobCommandExecute()
    {
        // Closes the job directly, with no save prompt in this handler.
        _appService.CloseJobWithoutSaving();
    }

#endregion

}
