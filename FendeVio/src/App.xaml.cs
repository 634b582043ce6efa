/*
 * Bootstraps the Prism/DryIoc desktop application and owns its startup, shutdown and crash
 * reporting. The constructor builds the theme manager and hooks global exception handlers.
 * OnStartup then prepares themes and diagnostics and runs the update check. It stops, exits to a
 * manual-download prompt, or installs WebView2, and only on the normal path calls base.OnStartup.
 * That call drives Prism through RegisterTypes, CreateModuleCatalog, the region and view-model
 * configuration, CreateShell and OnInitialized, which navigates to sign-in. The shared
 * _customErrorData and ProgramState fields collect context that SendExceptionLog attaches to every
 * crash report, and main-window closing goes through a two-phase handshake with IAppService.
 */
using AutoMapper;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using log4net;
using log4net.Config;
using log4net.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Logging;
using Mindscape.Raygun4Net;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Regions.Behaviors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using FendeVio.App.Views;
using FendeVio.App.Views.Main;
using FendeVio.App.Views.SignIn;
using FendeVio.Core.Infrastructure.Theming;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Data.Services;
using FendeVio.LocalCache;
using FendeVio.Modules.Main;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.UI.Common.Events;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Utils;

namespace FendeVio.App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Static so that the static ReadLastSignedInEmail and the exception handlers can report
        /// before the container exists; the same instance is also registered in the container in
        /// RegisterTypes.
        /// </summary>
        public static RaygunClient RaygunClient = new RaygunClient("YOUR_RAYGUN_API_KEY");
        /// <summary>
        /// Extra key/value data attached to crash reports. Startup fills in render mode, GPU
        /// preference, cursor repair and video controllers, and SendExceptionLog adds the program
        /// state and error-context snapshot just before each send.
        /// </summary>
        private Dictionary<string, string> _customErrorData = new Dictionary<string, string>();
        /// <summary>
        /// Breadcrumb trail of program states. SendExceptionLog reverses it so the oldest entry
        /// comes first, e.g. pushes of "a" then "closing-program" are sent as "a -&gt;
        /// closing-program".
        /// </summary>
        public Stack<string> ProgramState = new Stack<string>();

        static App()
        {
            // Overriding metadata on FrameworkElement in the static constructor applies the 200 ms
            // tooltip delay to every element before any of them is created.
            System.Windows.Controls.ToolTipService.InitialShowDelayProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(200));
        }

        /// <summary>
        /// Get the top most window we want to set focus to
        /// </summary>
        public static Window TopMostWindow { get; set; }

        /// <summary>
        /// Activate a topmost minimized windows when main is activated
        /// </summary>
        /// <param name="e"></param>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Restores every focusable window that is minimized whenever the application becomes
            // active, so separately minimized child windows reappear with the main window.
            foreach (var w in Application.Current.Windows.OfType<Window>().Where(w => w.Focusable == true && w.WindowState == WindowState.Minimized))
            {
                w.WindowState = WindowState.Normal;
            }
        }

        protected override Window CreateShell()
        {
            // Prism calls CreateShell after RegisterTypes, so the logger and MainWindow can
            // already be resolved here.
            var _logger = Container.Resolve<Logger<App>>();

            // Log startup
            _logger.LogInformation("===== Startup: Creating Main Window =====");
            _logger.LogInformation(SoftwareRenderingMode.IsSoftwareOnly
                ? "Startup: WPF render mode = SoftwareOnly (hardware acceleration disabled by Developer Tools diagnostic)"
                : "Startup: WPF render mode = Default (hardware)");
            // Same value that OnStartup records under the "GpuPreference" crash-report key.
            _logger.LogInformation("Startup: Windows GPU preference = " + UserGpuPreference.Read().CrashReportValue);

            // MainWindow is registered as a singleton, so this is the one shell instance.
            var shell = Container.Resolve<MainWindow>();
            // Every attempt to close the shell is routed through MainWindow_Closing, which decides
            // whether the close may proceed.
            shell.Closing += MainWindow_Closing;

            return shell;
        }

        /// <summary>
        /// The program's services, the local cache, logging and the mapper; the shell and the sign-in view.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Logging is configured first so the services registered below can log from their
            // first use.
            ConfigureLoggingIfEnabled();

            containerRegistry.RegisterInstance(RaygunClient);
            // Registers the instance built in the constructor rather than letting the container
            // create a second theme manager.
            containerRegistry.RegisterInstance<IThemeManager>(_themeManager);
            containerRegistry.RegisterInstance(ConfigureMapper());
            AppServices.Register(containerRegistry);
            // Also creates the local cache database before anything can resolve a cache service.
            RegisterLocalCacheServices(containerRegistry);

            // Singleton so CreateShell and any later resolve share one window.
            containerRegistry.RegisterSingleton<MainWindow>();
            containerRegistry.RegisterForNavigation<AuthenticateView>();
        }

        /// <summary>
        /// Shows the shell, then starts sign-in in its content region.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // base.OnInitialized has shown the shell, so its content region exists for this
            // navigation; the sign-in view receives Reconnect = false.
            Container.Resolve<IRegionManager>().RequestNavigate("WindowContentRegion", "AuthenticateView", new NavigationParameters { { "Reconnect", false } });
        }

        /// <summary>
        /// Settings key under which the main window's size and position are saved on final close.
        /// </summary>
        private const string MainWindowFormSettingsKey = "mainWindow";

        /// <summary>
        /// Handles the Closing event of the Main Window
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e"></param>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Log Shutdown
            var _logger = Container.Resolve<Logger<App>>();
            // The logger is resolved without a null check above, so the conditional call only
            // guards a null result, not a failed resolve.
            _logger?.LogInformation("===== Shutdown: Closing Main Window =====");

            // Send a shutdown state tag
            ProgramState.Push("closing-program");

            var appService = Container.Resolve<IAppService>();
            var windowNavigationService = Container.Resolve<IWindowNavigationService>();
            // Two-phase close: while the app service is not ready, this close is cancelled. If the
            // user confirms, or the service is set to close without asking, GetReadyForShutdown is
            // started. If the user declines the confirmation, the window simply stays open.
            if (!appService.ReadyForShutdown)
            {
                e.Cancel = true;
                if (!appService.IsClosingWithoutAsking && !windowNavigationService.ConfirmCloseOpenWindows())
                {
                    return;
                }
                appService.GetReadyForShutdown();
            }
            else
            {
                // Save form settings
                windowNavigationService.SaveSizeAndPosition(Application.Current.MainWindow, MainWindowFormSettingsKey);
                // Only once ReadyForShutdown is true are the window bounds saved and the
                // application shut down.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Configure region adapter mappings
        /// </summary>
        /// <param name="regionAdapterMappings"></param>
        protected override void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        {
            base.ConfigureRegionAdapterMappings(regionAdapterMappings);

            // Lets Telerik RadDocking controls host Prism regions, using an adapter resolved from
            // the container so its dependencies are injected.
            regionAdapterMappings.RegisterMapping(typeof(Telerik.Windows.Controls.RadDocking), Container.Resolve<DockingRegionAdapter>());
        }

        /// <summary>
        /// Configure region behavior factory
        /// </summary>
        /// <param name="regionBehaviors"></param>
        protected override void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
            base.ConfigureDefaultRegionBehaviors(regionBehaviors);

            // AddIfMissing leaves any behavior already registered under the same key in place.
            regionBehaviors.AddIfMissing("RegionManagerAwareBehavior", typeof(RegionManagerAwareBehavior));
            regionBehaviors.AddIfMissing("WindowManagerAwareBehavior", typeof(WindowManagerAwareRegionBehavior));
            regionBehaviors.AddIfMissing("ToasterAwareRegionBehavior", typeof(ToasterAwareRegionBehavior));
            regionBehaviors.AddIfMissing(DestructibleRegionBehavior.BehaviorKey, typeof(DestructibleRegionBehavior));
        }

        /// <summary>
        /// Result of the startup update check; OnStartup uses it to choose between normal launch,
        /// stopping for a restart, or the manual-download prompt.
        /// </summary>
        enum StartupUpdateResult

        {

            NoUpdate,

            Updating,

            Failed

        }

        /// <summary>
        /// Applied separately to the check and to the download, so a slow update can take up to
        /// twice this long before giving up.
        /// </summary>
        private static readonly TimeSpan StartupUpdateTimeout = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Shows a progress window, asks the updater for an update, downloads it with progress
        /// reporting and applies it with a restart. Every exception is mapped to a
        /// StartupUpdateResult, except the file-lock case, which ends the process.
        /// </summary>
        private async Task<StartupUpdateResult> UpdateIfOneIsAvailable(IAppUpdater mgr)

        {
            SynchronizationContext syncContext;
            UpdatingView progressWindow = new UpdatingView();

            try
            {
                progressWindow.Show();
                // Captured on the UI thread that calls this from OnStartup. Download progress may
                // arrive on other threads, so each update is posted back through this context
                // before touching the window; with no context, progress updates are dropped.
                syncContext = SynchronizationContext.Current;
                var postPogressToUI = new Action<int>((progress) =>
                {
                    syncContext?.Post(delegate (object state)
                    {
                        progressWindow.UpdateProgress(progress);
                    }
                    , null);
                });
                // Without an installed update manager the user is told why, and startup continues
                // without updating.
                if (!mgr.IsInstalled)
                {
                    MessageBox.Show("We could not locate the Update Manager. This can happen when the app is copied from one location to another or a critical file has been moved. To resolve please try reinstalling the app, the most up to date installer can be found at \"https://www.vendor.example/downloads\"", "Update Manager Missing");
                    return StartupUpdateResult.NoUpdate;
                }

                // WaitAsync throws TimeoutException once the timeout passes; the update check
                // itself is not cancelled by it.
                IAppUpdate update = await mgr.CheckForUpdatesAsync().WaitAsync(StartupUpdateTimeout);
                if (update == null)
                {
                    return StartupUpdateResult.NoUpdate;
                }

                await mgr.DownloadUpdatesAsync(update, postPogressToUI).WaitAsync(StartupUpdateTimeout);

                // After the updater is told to apply the update and restart, Updating tells
                // OnStartup not to create any UI.
                mgr.ApplyUpdatesAndRestart(update);
                return StartupUpdateResult.Updating;

            }
            catch (TimeoutException tEx)
            {
                // A timeout is reported but treated as NoUpdate, so the app still launches; a
                // failure to send the report is ignored.
                try { RaygunClient.Send(tEx, new List<string>() { "Startup Update Timeout" }); } catch {}
                // Timed out checking for an update. Launch normally rather than leaving the app
                // wedged; the update will be picked up on a later start.
                return StartupUpdateResult.NoUpdate;
            }
            catch (Exception ex) when (ex.Message.IndexOf("lock", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Any exception whose message contains "lock", in any case, is treated as another
                // instance being mid-update; the process ends here with exit code 1.
                MessageBox.Show("It looks like FendeVio 16 is already running, but is updating. Please wait for the update to finish. Forcefully interrupting during an update may corrupt files, and you would need reinstall the program.\r\n\r\nIf you've checked Task Manager and FendeVio is not running, there may be an issue with a locked file that can usually be solved by restarting your machine. If that doesn't work, try reinstalling FendeVio 16 or you can contact our support team.", "Update in Progress");
                Environment.Exit(1);
                return StartupUpdateResult.Failed;
            }
            catch (Exception ex)
            {
                // Other failures are reported and become Failed, which OnStartup turns into the
                // manual-download prompt.
                try { RaygunClient.Send(ex, new List<string>() { "Startup Failure" }); } catch {}
                return StartupUpdateResult.Failed;
            }
            finally
            {
                // Runs on every path, including after ApplyUpdatesAndRestart, and a failure to
                // close the window is ignored.
                try { progressWindow.Close(); } catch { }
            }
        }

        private void SetupExceptionHandling()
        {
            // Catches exceptions on non-UI threads; these are logged, but the handler cannot keep
            // the process alive.
            AppDomain.CurrentDomain.UnhandledException += delegate (object s, UnhandledExceptionEventArgs e) { LogUnhandledException((Exception)e.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException"); };
            // Dispatcher exceptions carrying forbidden-access details are shown as a permission
            // dialog and marked handled. All others are logged and left unhandled, so WPF's
            // default handling continues.
            DispatcherUnhandledException += delegate (object s, DispatcherUnhandledExceptionEventArgs e) { if (HandlePermissionDenied(e.Exception)) { e.Handled = true; return; } LogUnhandledException(e.Exception, "Application.Current.DispatcherUnhandledException"); };
            // Reports task exceptions that were never observed by the code that started the task.
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += delegate (object s, UnobservedTaskExceptionEventArgs e) { LogUnhandledException(e.Exception, "TaskScheduler.UnobservedTaskException"); };
        }

        /// <summary>
        /// Clears the saved last-job setting, then sends the exception tagged by its source. The
        /// service is built by hand here because the container may not be available when a crash
        /// happens.
        /// </summary>
        private void LogUnhandledException(Exception exception, string source)
        {
            string message = $"Unhandled exception ({source})";

            try
            {
                new LocalUserSettingsService(new FileService(), new ErrorLogger(new MessageDialog(), RaygunClient)).SaveLocalSetting(LocalSettingConstants.LastJobSettingName, null);
            }
            catch { }

            try
            {
                // Compares against the exact label passed from SetupExceptionHandling: task
                // exceptions are tagged "Unobserved" and everything else "Crash Event".
                if (source == "TaskScheduler.UnobservedTaskException")
                {
                    var ex = exception.StackTrace == null && exception.InnerException != null ? exception.InnerException : exception;
                    SendExceptionLog(exception, "Unobserved");
                }
                else
                {
                    SendExceptionLog(exception, "Crash Event");
                }
            }
            catch (Exception e)
            {
                // If reporting itself fails, the details are appended to error.log, a relative
                // path resolved against the current working directory.
                File.AppendAllText("error.log", "Exception in LogUnhandledException\r\n" + e.ToString());
            }
        }

        private void SendExceptionLog(Exception exception, string tag)
        {
            // Send the state as well.
            _customErrorData["ProgramState"] = string.Join(" -> ", ProgramState.Reverse());
            try
            {
                // The container may not exist yet if the crash happens early, in which case an
                // empty snapshot is used; null values become empty strings.
                var snapshot = this.Container?.Resolve<IErrorContext>()?.Snapshot()
                               ?? new Dictionary<string, object>();
                foreach (var kvp in snapshot) _customErrorData[kvp.Key] = kvp.Value?.ToString() ?? string.Empty;
            }
            catch { /* never let breadcrumb collection mask the original error */ }

            // Sends the shared dictionary, so every key collected at startup travels with each
            // crash report.
            RaygunClient.Send(exception, new List<string>() { tag }, _customErrorData);
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
            // Disposes the watcher that was handed to the theme manager in the constructor.
            _systemThemeWatcher.Dispose();
        }

        private readonly FendeVio.UI.Theming.ThemeManager _themeManager;
        /// <summary>
        /// Created as a field initializer, so it already exists when the constructor passes it to
        /// ThemeManager.
        /// </summary>
        private readonly FendeVio.UI.Theming.SystemThemeWatcher _systemThemeWatcher = new FendeVio.UI.Theming.SystemThemeWatcher();

        // Constructor
        public App()
        {
            // Initialize is deferred to OnStartup; here the manager only receives the watcher and
            // the application data folder.
            _themeManager = new FendeVio.UI.Theming.ThemeManager(_systemThemeWatcher, FendeVio.UI.Common.Utils.SystemUtilities.GetApplicationDataFolder());
            // Hooked in the constructor so exceptions during startup, including the update check,
            // are already reported.
            SetupExceptionHandling();
        }
        /// <summary>
        /// async void override: the first await hands control back to WPF, and Prism bootstrapping
        /// through base.OnStartup only happens in the final branch, after the update and WebView2
        /// checks pass.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            _themeManager.Initialize();
            // Runs before any windows are shown, including the update progress window.
            RepairSystemCursorsIfBroken();
            _customErrorData["RenderMode"]    = SoftwareRenderingMode.IsSoftwareOnly ? "SoftwareOnly" : "Default";
            _customErrorData["GpuPreference"] = UserGpuPreference.Read().CrashReportValue;
            // Runs before Prism is initialized, so the container is not yet available to anything
            // called from the update path.
            var updateResult = await UpdateAppIfAvailable();

            if (updateResult == StartupUpdateResult.Updating)

            {
                // The app is being restarted to apply the update. No UI should be created.
                return;
            }
            else if (updateResult == StartupUpdateResult.Failed)
            {
                // The update could not complete. Point the user at a fresh manual install instead.
                // NoUpdate falls through; Updating already returned.
                PromptManualDownloadAndExit();
                return;
            }
            else if (!IsWebView2Installed())
            {
                // True means the user agreed to install now.
                var result = new MessageDialog().Prompt("The Microsoft Windows component WebView2 is not installed. This is required to run FendeVio16. Would you like to install it now?", "WebView2 Missing. Install it?\r\n\r\nNote: To install for all users, click no, download it from Microsoft's website, and run it with admin privileges.");
                if (result)
                {
                    // On success InstallWebView2AndRestart starts a new process and shuts this one
                    // down. On failure it shows an error, and this method returns without starting
                    // the shell.
                    await InstallWebView2AndRestart();
                }
                else
                {
                    Application.Current.Shutdown();
                }
                return;
            }
            else
            {
                // The WebView2 user data folder is the parent of the folder that holds the
                // executing assembly. For example, an assembly in C:\Apps\FendeVio\current gives
                // C:\Apps\FendeVio.
                var assemblyFile = Assembly.GetExecutingAssembly().Location;
                // Directory of the executing assembly; its parent becomes the WebView2 user data
                // folder, as the example above shows.
                var applicationPath = System.IO.Path.GetDirectoryName(assemblyFile);
                var versionPath = System.IO.Path.GetDirectoryName(applicationPath);
                // Stored as application resources so WebView2 controls created later can pick up
                // these creation properties.
                Application.Current.Resources["WebViewCreationProperties"] = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties { UserDataFolder = versionPath };
                Application.Current.Resources["IsDebug"] = false;

                // Must run before SetupDrawingCrashDiagnostics, which reads the video controller
                // keys this adds to _customErrorData.
                TryAndGetVideoControllerInfoForCrashReporting();
                SetupDrawingCrashDiagnostics();

                // Starts Prism's bootstrapping: container setup, RegisterTypes, modules,
                // CreateShell and OnInitialized.
                base.OnStartup(e);
            }
            return;
        }

        #region CheckInstallWebView2

        private bool IsWebView2Installed()
        {
            // Check for WebView2 installation
            bool isInstalled = false;

            // Checks the 32-bit registry view under LocalMachine, then the per-user key; either
            // one holding a valid version counts as installed.
            isInstalled = CheckRegistryKeyForWebView2(@"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", Microsoft.Win32.Registry.LocalMachine)
                            || CheckRegistryKeyForWebView2(@"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", Microsoft.Win32.Registry.CurrentUser);
            return isInstalled;
        }

        private bool CheckRegistryKeyForWebView2(string registryKeyPath, Microsoft.Win32.RegistryKey baseRegistryKey)
        {
            // OpenSubKey returns null when the key is absent, which falls through to false.
            using (var webview2Key = baseRegistryKey.OpenSubKey(registryKeyPath))
            {
                if (webview2Key != null)
                {
                    string version = webview2Key.GetValue("pv") as string;
                    if (!string.IsNullOrEmpty(version) && Version.TryParse(version, out Version installedVersion))
                    {
                        return installedVersion > new Version("0.0.0.0");
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Downloads the WebView2 bootstrapper into a temp subfolder, runs it silently, rechecks
        /// the registry, deletes the installer and restarts the application.
        /// </summary>
        private async Task InstallWebView2AndRestart()
        {
            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FendeVio");
            // CreateDirectory does nothing if the folder already exists; FileMode.Create below
            // overwrites any earlier download.
            Directory.CreateDirectory(tempPath);

            string installerFilePath = System.IO.Path.Combine(tempPath, "MicrosoftEdgeWebview2Setup.exe");
            var updateStatusWindow = new UpdatingView();
            updateStatusWindow.Show();
            updateStatusWindow.SetStatusMessage("Downloading the WebView2 Installer...");
            try
            {
                string webView2InstallerUrl = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";
                using (var client = new HttpClient())
                {
                    using (var installerDataStream = await client.GetStreamAsync(webView2InstallerUrl))
                    using (var fileStream = new FileStream(installerFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await installerDataStream.CopyToAsync(fileStream);
                    }
                }

                updateStatusWindow.SetStatusMessage("Installing WebView2...");
                Process installerProcess = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = installerFilePath,
                        Arguments = "/silent /install",
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };

                installerProcess.Start();
                // The installer's exit code is not read; the registry recheck below is the only
                // success test.
                await installerProcess.WaitForExitAsync();

                if (IsWebView2Installed())
                {
                    MessageBox.Show("WebView2 installation completed. The application will now restart.", "Installation Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("The WebView2 component does not appear to have completed successfully. This is sometimes due to antivirus software preventing the install or extra permissions may be required from an IT administrator. You might try adding exclusions to your antivirus software or downloading and installing WebView2 directly from Microsoft's website.");
                }
                // The restart below happens whether or not the recheck found WebView2.
                try
                {
                    File.Delete(installerFilePath);
                }
                catch (Exception ex)
                {
                    // doesn't matter - just a temp file in a temp location
                }
                updateStatusWindow.SetStatusMessage("Restarting...");
                // Restart the application
                Process.Start(Process.GetCurrentProcess().MainModule.FileName);
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Download or launch failures end up here, and the caller then returns without
                // starting the shell.
                MessageBox.Show($"Failed to install WebView2: {ex.Message}", "Installation Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion CheckInstallWebView2

        private void RepairSystemCursorsIfBroken()
        {
            try
            {
                // The outcome and its detail are always stored for crash reports; only a
                // non-healthy outcome is sent as its own report.
                var outcome = FendeVio.App.Diagnostics.SystemCursorRepair.EnsureSystemCursorsLoadable(out var detail);
                _customErrorData["CursorRepair"] = $"{outcome}: {detail}";

                if (outcome != FendeVio.App.Diagnostics.SystemCursorRepair.Outcome.Healthy)
                {
                    // Sent in the background so startup does not wait on the network.
                    RaygunClient.SendInBackground(new ApplicationException(
                        $"System cursor repair ran at startup — {outcome}: {detail}"),
                        new List<string> { "Cursor Repair" }, _customErrorData);
                }
            }
            catch
            {
                // Never let the safety net itself break startup.
            }
        }

        private void TryAndGetVideoControllerInfoForCrashReporting()
        {
            try
            {
                //list out the video controller installed from the pc
                ManagementObjectSearcher objVideoSearch = new ManagementObjectSearcher("select * from Win32_VideoController");
                // Queries WMI for every video controller on the machine.
                ManagementObjectCollection objVideoCollection = objVideoSearch.Get();
                int counter = 0;
                foreach (ManagementObject objCollection in objVideoCollection)
                {
                    // Only controllers reporting CurrentBitsPerPixel are numbered, from 1. Two
                    // active adapters give DriverVersion_1, VideoProcessor_1, DriverVersion_2 and
                    // VideoProcessor_2.
                    if (objCollection["CurrentBitsPerPixel"] != null)
                    {
                        counter = counter + 1;
                        // Dictionary.Add throws on an existing key; that exception and any WMI
                        // failure are swallowed, leaving whatever entries were already added.
                        _customErrorData.Add("DriverVersion_" + counter,
                            (string)objCollection["DriverVersion"]);
                        _customErrorData.Add("VideoProcessor_" + counter,
                            (string)objCollection["VideoProcessor"]);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void SetupDrawingCrashDiagnostics()
        {
            try
            {
                // Registered first, then the tracer is initialized, then any crash from the
                // previous session is reported with the current crash data and the last signed-in
                // e-mail.
                FendeVio.App.Diagnostics.DrawingCrashReporter.RegisterWerLocalDumps();

                // The context is built from _customErrorData, so this depends on the video
                // controller entries added just before.
                NativeDrawingTracer.Initialize(BuildDrawingTraceGlobalContext());

                FendeVio.App.Diagnostics.DrawingCrashReporter.ReportPreviousSessionCrash(
                    RaygunClient, _customErrorData, ReadLastSignedInEmail());
            }
            catch
            {
                // Diagnostics must never block startup.
            }
        }

        /// <summary>
        /// The e-mail of the last person to sign in on this machine, so a driver crash report can be
        /// matched to a particular user. Reads the local setting stored at sign-in; returns null if
        /// it has never been set.
        /// </summary>
        private static string ReadLastSignedInEmail()
        {
            try
            {
                // Built by hand because this runs before the Prism container exists.
                var settings = new FendeVio.Modules.Main.Services.LocalUserSettingsService(
                    new CalvaVex.MVVM.IO.FileService(),
                    new FendeVio.Core.ErrorLogger(new MessageDialog(), RaygunClient));
                var value = settings.LoadLocalSetting(FendeVio.Modules.Main.Services.LocalSettingConstants.LastSignedInEmail, null)?.ToString();
                // Whitespace-only values are treated as unset, just like a missing one.
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Each entry is gathered in its own try so one failure drops only that key; "gpu" is left
        /// out when no video controller entries exist.
        /// </summary>
        private Dictionary<string, string> BuildDrawingTraceGlobalContext()
        {
            var context = new Dictionary<string, string>();

            // Falls back to "unknown" when the assembly has no version.
            try { context["appVersion"] = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown"; } catch { }
            try { context["renderer"] = RendererSettings.Configured.ToString(); } catch { }

            // Product version of the Eyeshot drawing engine found beside the executable.
            try { context["eyeshot"] = GetEyeshotVersion(); } catch { }

            // GPU info captured at startup (see TryAndGetVideoControllerInfoForCrashReporting).
            try
            {
                // Picks up the video controller keys in the dictionary's enumeration order, e.g.
                // DriverVersion_1=a and VideoProcessor_1=b give "DriverVersion_1:a;
                // VideoProcessor_1:b".
                var gpuParts = _customErrorData
                    .Where(kvp => kvp.Key.StartsWith("VideoProcessor_") || kvp.Key.StartsWith("DriverVersion_"))
                    .Select(kvp => kvp.Key + ":" + kvp.Value);
                var gpu = string.Join("; ", gpuParts);
                if (!string.IsNullOrEmpty(gpu))
                {
                    context["gpu"] = gpu;
                }
            }
            catch { }

            return context;
        }

        private static string GetEyeshotVersion()
        {
            try
            {
                var exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (string.IsNullOrEmpty(exeDir))
                {
                    return "unknown";
                }
                // The first of these files found beside the executable supplies the version; if
                // none exists, or on any error, the result is "unknown".
                foreach (var dllName in new[] { "devDept.Eyeshot.Control.Wpf.dll", "devDept.Eyeshot.x64.dll", "devDept.Eyeshot.dll" })
                {
                    var dllPath = Path.Combine(exeDir, dllName);
                    if (File.Exists(dllPath))
                    {
                        return FileVersionInfo.GetVersionInfo(dllPath).ProductVersion ?? "unknown";
                    }
                }
            }
            catch { }
            return "unknown";
        }

        /// <summary>
        /// Kept so OnExit and WaitForUpdatesOnShutdown can wait on the startup update; it stays
        /// null until UpdateAppIfAvailable runs.
        /// </summary>
        Task<StartupUpdateResult> updateInProgress;

        private async Task<StartupUpdateResult> UpdateAppIfAvailable()
        {
            // NoUpdate/Updating/Failed drives the startup flow back in OnStartup: launch normally, or
            // (Updating) the app was restarted onto the new version and no UI may be created.
            using (var mgr = AppUpdaterFactory.Create(false))
            {
                // Stored before awaiting so the shutdown paths can see an update that is still in
                // progress.
                updateInProgress = UpdateIfOneIsAvailable(mgr);
                var ret = await updateInProgress;
                // Returned inside the using block, so the updater is disposed only after the
                // update attempt finishes.
                return ret;
            }
        }

        // Shown when the startup update could not be completed. We send the user to a fresh installer.
        private const string DownloadPageUrl = "https://www.vendor.example/downloads";

        /// <summary>
        /// Offers to open the download page in the default browser, then ends the process with exit
        /// code 1 whether the user accepts, declines or the dialog fails.
        /// </summary>
        private void PromptManualDownloadAndExit()
        {
            try
            {
                var result = new MessageDialog().Prompt(
                    $"FendeVio 16 couldn't finish updating.\r\n\r\nIf you continue to see this message, try:\r\n" +
                    $"  • Restart your computer, then reopen FendeVio 16.\r\n" +
                    $"  • Temporarily disable antivirus or firewall software, which can block updates.\r\n" +
                    $"  • Download and reinstall the latest version from our website.\r\n\r\nWould you like to open the download page now?",
                    "Update Failed");

                if (result)
                {
                    // Open the download page in the system default browser.
                    Process.Start(new ProcessStartInfo { FileName = DownloadPageUrl, UseShellExecute = true });
                }
            }
            catch { /* best-effort; we exit either way */ }
            Environment.Exit(1);
        }

        public async Task WaitForUpdatesOnShutdown()
        {
            // This isn't perfect. It's possible that a long task is in progress,
            // and while it won't finish then when it is queried, it may finish or cancel
            // prior to program closure. This may leave it in an inconsistent state, but
            // most likely not if implemented properly. However if this does happen, the
            // user is already choosing to close the program themselves when the task
            // is in progress, so any data corruption is not entirely unexpected.
            await updateInProgress.ContinueWith(ex => { });
        }

        /// <summary>
        /// async void override: base.OnExit runs only after the startup update task has completed.
        /// </summary>
        protected override async void OnExit(ExitEventArgs e)
        {
            await updateInProgress;
            base.OnExit(e);
        }

        /// <summary>
        /// MainModule is referenced by type and loads as soon as it is available. HelpModule is
        /// named by assembly-qualified string with a file Ref and loads on demand, so this project
        /// needs no compile-time reference to the help assembly.
        /// </summary>
        protected override IModuleCatalog CreateModuleCatalog()
        {
            ModuleCatalog _catalog = new ModuleCatalog();
            var type = typeof(MainModule);
            _catalog.AddModule(new ModuleInfo
            {
                InitializationMode = InitializationMode.WhenAvailable,
                ModuleName = @"MainModule",
                ModuleType = type.AssemblyQualifiedName
            });

            _catalog.AddModule(new ModuleInfo
            {
                ModuleName = @"HelpModule",
                InitializationMode = InitializationMode.OnDemand,
                ModuleType = @"FendeVio.Help.HelpModule, FendeVio.Help.Docs, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
                Ref = @"FendeVio.Help.Docs.dll"
            });

            return _catalog;
        }

        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();

            // Replaces Prism's default view-to-view-model naming convention with the resolver
            // below.
            ViewModelLocationProvider.SetDefaultViewTypeToViewModelTypeResolver(ResolveViewTypeToViewModelType);
        }


        /// <summary>
        /// Derives the view-model type from the view's full name in the same assembly. Foo.MainView
        /// becomes "Foo.MainViewModel, &lt;assembly&gt;" and Foo.Main also becomes
        /// "Foo.MainViewModel, &lt;assembly&gt;". Type.GetType returns null when no such type
        /// exists.
        /// </summary>
        protected Type ResolveViewTypeToViewModelType(Type viewType)
        {
            String viewName = viewType.FullName;
            String viewModelName;
            String viewAssemblyName = viewType.GetTypeInfo().Assembly.FullName;

            if (viewName.EndsWith(@"View"))
            {
                viewModelName = String.Format(CultureInfo.InvariantCulture, @"{0}Model, {1}", viewName, viewAssemblyName);
            }
            else
            {
                viewModelName = String.Format(CultureInfo.InvariantCulture, @"{0}ViewModel, {1}", viewName, viewAssemblyName);
            }
            Console.WriteLine(Type.GetType(viewModelName));
            return Type.GetType(viewModelName);
        }

        private void ConfigureLoggingIfEnabled()
        {
            bool loggingEnabled = true; // This is handled in the log4net config
            if (!loggingEnabled)
            {
                // See if an override has been set via environment variable
                string value = Environment.GetEnvironmentVariable("FENDEVIO_LOGGING");
                // Only the exact value "1" enables logging through the environment variable.
                loggingEnabled = !string.IsNullOrEmpty(value) && (value == "1");
            }

            if (loggingEnabled)
            {
                try
                {
                    // Reads log4net settings from the application's configuration file;
                    // configuration errors are ignored so logging problems never stop startup.
                    XmlConfigurator.Configure();
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                // disable logging
                try
                {
                    // Turning the repository threshold off silences every log4net logger.
                    LogManager.GetRepository().Threshold = Level.Off;
                }
                catch
                {
                }
            }
        }

        private static IMapper ConfigureMapper()
        {
            // The mapper is built once and registered as a single instance in RegisterTypes.
            var config = new MapperConfiguration(configure =>
            {
                configure.AddProfile(new ModelToRequestMapperProfile());
            });
            return config.CreateMapper();
        }

        private void PrismApplication_Deactivated(object sender, EventArgs e)
        {
            // The container may be null if this runs before Prism has built it, in which case
            // nothing is published.
            var eventAggregator = Container?.Resolve<IEventAggregator>();

            // Publish an event when the user switches to another program to handle the case where,
            // on a multi-monitor display, another program becomes the foreground window.

            // Announce that we are switching away from this program
            eventAggregator?.GetEvent<AppActivationStateChangedEvent>().Publish(new AppActivationStateChangedEventPayload(false));
        }

        private void PrismApplication_Activated(object sender, EventArgs e)
        {
            var eventAggregator = Container?.Resolve<IEventAggregator>();

            // Announce that we are switching back to this program
            eventAggregator?.GetEvent<AppActivationStateChangedEvent>().Publish(new AppActivationStateChangedEventPayload(true));
        }

        /// <summary>
        /// Sets up the SQLite local cache: options, a pooled context factory and database
        /// initialization, followed by the cache service singletons that depend on them.
        /// </summary>
        private static void RegisterLocalCacheServices(IContainerRegistry containerRegistry)
        {
            var options = new LocalCacheOptions
            {
                DatabasePath = SystemUtilities.GetLocalCacheDatabasePath()
            };

            var dbOptions = new DbContextOptionsBuilder<LocalCacheDbContext>()
                .UseSqlite($"Data Source={options.DatabasePath}")
                .Options;

            // Register a pooled factory so each caller gets its own short-lived context.
            var contextFactory = new PooledDbContextFactory<LocalCacheDbContext>(dbOptions, poolSize: 1024);

            // Make sure the database (and its directory) exists before anything
            // starts reading from it.
            LocalCacheInitializer.EnsureReady(contextFactory, options);

            containerRegistry.RegisterInstance(options);
            // Registered under the IDbContextFactory interface so cache services depend only on
            // the factory abstraction.
            containerRegistry.RegisterInstance<IDbContextFactory<LocalCacheDbContext>>(contextFactory);

            // Register ordered cache eviction
            containerRegistry.RegisterSingleton<CacheEvictionService>();

            // Register audit log cache
            containerRegistry.RegisterSingleton<IAuditLogCache, AuditLogCache>();

            // Register local blob cache
            containerRegistry.RegisterSingleton<ILocalBlobCache, EfLocalBlobCache>();

            // Distributed cache registrations
            containerRegistry.RegisterSingleton<IStoredResourceFileCache, StoredResourceFileCache>();
            containerRegistry.RegisterSingleton<IThumbnailRequestCoordinator, ThumbnailRequestCoordinator>();
        }


        /// <summary>
        /// Returns true only when the exception carries forbidden-access details and the permission
        /// dialog was shown; any failure returns false so the exception is logged as usual.
        /// </summary>
        bool HandlePermissionDenied(Exception ex)
        {
            if (!ex.TryGetForbiddenDetails(out var apiEx, out var details))
                return false;

            try
            {
                var errors = Container.Resolve<IErrorListService>();
                errors.ShowPermissionDeniedDialog(apiEx?.Response);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
