/*
 * Runs the application's startup sequence and its Squirrel installer hooks. HandleSquirrelHooks
 * takes the command-line arguments; for install, update, obsolete and uninstall events it manages
 * shortcuts and per-user registry entries and reports that this run should end. Startup applies
 * updates, finds or creates the Master database, opens it and the hardware database into
 * IAppService, and copies title blocks. OpenMasterDB stores a MasterDirectory that the hardware
 * step, the title-block copy and CreateDefaultSampleVendorIfItDoesNotExist all build paths from.
 * InitializeApplicationResources creates the process's WPF Application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using ADODB;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using Squirrel;
using Squirrel.SimpleSplat;
using FendeVio.Core.Services;
using Application = System.Windows.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using CultureInfo = System.Globalization.CultureInfo;
using Path = System.IO.Path;
using Thread = System.Threading.Thread;

namespace FendeVio.Services
{
    [ComVisible(true)]
    [Guid("F902AABA-7F58-4822-AD64-F44D14E2E9AE")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class StartupService : IStartupService
    {
        /// <summary>
        /// Template database names, copied from the default-dbs folder. The hardware file always
        /// sits beside Master under this fixed name.
        /// </summary>
        const string HARDWARE_DB_FILENAME = "Hardware2.mdb";
        const string MASTER_DB_FILENAME = "Master.mdb";
        const string SAMPLE_VENDOR_DB_FILENAME = "SampleVendor.mdb";
        readonly MasterLocatorService masterLocatorService;
        readonly IFileService fileService;
        readonly MasterOpenerService masterOpenerService;
        readonly IAppService appService;
        readonly IUpdateService updateService;
        private readonly string appDir;
        private readonly ILog logger;
        readonly string defaultDbsDirectory;

        /// <summary>
        /// This constructor sets only TLS and the logger. That is enough for HandleSquirrelHooks
        /// and InitializeApplicationResources, but Startup and the database methods need the
        /// services injected by the other constructor. Assigning SecurityProtocol replaces the
        /// process-wide protocol set with TLS 1.2 alone; the other constructor leaves it unchanged.
        /// </summary>
        public StartupService()
        {
            // Enable TLS1.2
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            logger = LogManager.GetLogger("StartupService");
        }

        public StartupService(MasterLocatorService masterLocatorService, IFileService fileService,
            MasterOpenerService masterOpenerService, IAppService appService, IUpdateService updateService)
        {
            logger = LogManager.GetLogger("StartupService");

            this.masterLocatorService = masterLocatorService;
            this.fileService = fileService;
            this.masterOpenerService = masterOpenerService;
            this.appService = appService;
            this.updateService = updateService;
            appDir = appService.GetAppDirectory();
            // default-dbs under the application directory holds the Master, Hardware and Sample
            // Vendor templates.
            defaultDbsDirectory = Path.Combine(appDir, "default-dbs");
        }

        public bool HandleSquirrelHooks(string arguments, string product)
        {
            try
            {
                logger.Debug($"Program opened with arguments: '{arguments}'");
                var args = arguments.Split(' ');
                if (args.Length == 0)
                {
                    return false;
                }
                var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                logger.Debug($"Program directory is '{dir}'");

                var insidersUpdateSource = "https://files.example/v15/updates/insiders";
                var stableUpdateSource = "https://files.example/v15/updates/stable";
                // Only the exact product "insiders" picks the insiders feed; every other value
                // uses the stable feed.
                var updateSource = product == "insiders" ? insidersUpdateSource : stableUpdateSource;
                var localEnv = Environment.GetEnvironmentVariable(product == "insiders" ? "WBP_INSIDERS_AUTOUPDATE_LOCAL_PATH" : "WBP_AUTOUPDATE_LOCAL_PATH");
                // The override comes from a product-specific environment variable. It replaces the
                // feed only when it does not start with "http", such as a folder path, so http
                // values are ignored.
                if (localEnv != null && !localEnv.StartsWith("http"))
                {
                    updateSource = localEnv;
                }
                logger.Debug($"UpdateManager uri is '{updateSource}'");

                var mgr = new UpdateManager(updateSource);
                var shouldClose = false;
                var squirrelLogger = new SetupLogLogger(logger);
                // Registered before HandleEvents, so Squirrel's own log output during the hooks
                // goes through SetupLogLogger into this logger.
                SquirrelLocator.CurrentMutable.Register(() => squirrelLogger, typeof(ILogger));

                // HandleEvents runs the callback that matches a Squirrel hook in args. On an
                // ordinary launch none matches and shouldClose stays false.
                SquirrelAwareApp.HandleEvents(onInitialInstall: (v, tools) =>
                {
                    // Set inside the callback and read after HandleEvents returns, through the
                    // closure.
                    shouldClose = true;
                    logger.Info($"Creating shortcuts for Desktop and Start Menu");
                    // The third argument is Squirrel's update-only flag. On a real install the
                    // arguments contain squirrel-install, so shortcuts are created; otherwise only
                    // existing shortcuts are updated.
                    mgr.CreateShortcutsForExecutable(product == "insiders" ? "FendeVioInsiders.exe" : "FendeVio.exe", ShortcutLocation.Desktop | ShortcutLocation.StartMenu, !arguments.Contains("squirrel-install"));
                    try
                    {
                        // The parent of the executable's folder is recorded. Each registry step
                        // has its own try, so one failure neither skips the other nor aborts the
                        // hook.
                        AddVDConverterPathToRegistry(Path.GetDirectoryName(dir));
                    }
                    catch (Exception e)
                    {
                        logger.Error("Issue setting converter path in registry", e);
                    }
                    try
                    {
                        AddCADProgramToOpenWithList(product);
                    }
                    catch (Exception e)
                    {
                        logger.Error("Issue adding FendeVioCAD to the Open With list", e);
                    }
                }, onAppUpdate: (v, tools) =>
                {
                    // Updates repeat the install steps, so shortcuts and registry entries are
                    // rewritten after every update.
                    shouldClose = true;
                    logger.Info($"Creating shortcuts for Desktop and Start Menu");
                    mgr.CreateShortcutsForExecutable(product == "insiders" ? "FendeVioInsiders.exe" : "FendeVio.exe", ShortcutLocation.Desktop | ShortcutLocation.StartMenu, !arguments.Contains("squirrel-install"));
                    try
                    {
                        AddVDConverterPathToRegistry(Path.GetDirectoryName(dir));
                    }
                    catch (Exception e)
                    {
                        logger.Error("Issue setting converter path in registry", e);
                    }
                    try
                    {
                        AddCADProgramToOpenWithList(product);
                    }
                    catch (Exception e)
                    {
                        logger.Error("Issue adding CAD program to the Open With list", e);
                    }
                }, onAppObsoleted: (v, tools) =>
                {
                    // Obsoleted versions do no cleanup; the flag only ends this run.
                    shouldClose = true;
                }, onAppUninstall: (v, tools) =>
                {
                    // Uninstall steps are not individually guarded, so any exception reaches the
                    // outer catch, where it is logged and rethrown.
                    shouldClose = true;
                    logger.Info($"Removing shortcuts for Desktop and Start Menu");
                    mgr.RemoveShortcutsForExecutable(product == "insiders" ? "FendeVioInsiders.exe" : "FendeVio.exe", ShortcutLocation.Desktop | ShortcutLocation.StartMenu);
                    // Shortcuts for FendeVioCAD.exe are removed as well as those for the main
                    // executable.
                    mgr.RemoveShortcutsForExecutable("FendeVioCAD.exe", ShortcutLocation.Desktop | ShortcutLocation.StartMenu);
                    RemoveCADProgramFromOpenWithList(product);
                }, onFirstRun: (v, tools, firstRun) =>
                {
                    if (firstRun)
                    {
                        // Currently this fires on app install and upgrade.
                        // Therefore, only run the uninstall bootstrapper during the first run, to avoid any unexpected scenarios.
                        LegacyAppUninstallService.RunUninstallBootstrapper(logger, product);
                    }
                }, arguments: args);
                return shouldClose; // This indicates this program run is not the main application launch, so we should bail/exit
            }
            catch (Exception e)
            {
                logger.Error("Error handling Squirrel installer hooks.", e);
                // Rethrown after logging, so the caller sees hook failures and shouldClose is not
                // returned.
                throw;
            }
        }

        private void AddCADProgramToOpenWithList(string product)
        {
            // This tests for "stable", whereas the update feed tests for "insiders". Any product
            // other than "stable" gets the Insiders file name.
            var caddProgramFilename = product == "stable" ? "FendeVioCAD.exe" : "FendeVioCAD-Insiders.exe";

            // CreateSubKey opens the per-user .dxf key or creates it. A value named after the
            // program, with empty data, lists the program under Open With for that extension.
            var fileExtDxfRegKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.dxf");
            var dxfOpenWithProgidsRegKey = fileExtDxfRegKey.CreateSubKey("OpenWithProgids");
            dxfOpenWithProgidsRegKey.SetValue(caddProgramFilename, string.Empty);
            fileExtDxfRegKey.Close();
            dxfOpenWithProgidsRegKey.Close();

            // Same Open With registration for .dwg.
            var fileExtDwgRegKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.dwg");
            var dwgOpenWithProgidsRegKey = fileExtDwgRegKey.CreateSubKey("OpenWithProgids");
            dwgOpenWithProgidsRegKey.SetValue(caddProgramFilename, string.Empty);
            fileExtDwgRegKey.Close();
            dwgOpenWithProgidsRegKey.Close();

            // Builds Software\Classes\<program>\shell\open\command one level at a time. For
            // example, "FendeVioCAD.exe\shell\open\command" splits into four names, each created
            // under the previous key.
            var commandRegKey = CreateSubKeyRecursive(Registry.CurrentUser.OpenSubKey(@"Software\Classes", true), (caddProgramFilename + @"\shell\open\command").Split('\\').ToList());
            // Existing values are removed so the command set below is the key's only value.
            foreach (string valueName in commandRegKey.GetValueNames())
            {
                commandRegKey.DeleteValue(valueName);
            }
            // The default value is the quoted path to FendeVioCAD.exe in the parent of this
            // assembly's folder, followed by "%1", which Windows replaces with the path of the
            // file being opened. The executable name does not vary with product.
            commandRegKey.SetValue(string.Empty, $"\"{Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "FendeVioCAD.exe")}\" \"%1\"");
            commandRegKey.Close();
        }

        private void RemoveCADProgramFromOpenWithList(string product)
        {
            var caddProgramFilename = product == "stable" ? "FendeVioCAD.exe" : "FendeVioCAD-Insiders.exe";

            // OpenSubKey returns null when the key is absent, so missing keys are skipped.
            // DeleteValue without a flag throws if the named value is not present.
            var dxfOpenWithProgids = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.dxf\OpenWithProgids", true);
            if (dxfOpenWithProgids != null)
            {
                dxfOpenWithProgids.DeleteValue(caddProgramFilename);
                dxfOpenWithProgids.Close();
            }
            var dwgOpenWithProgids = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.dwg\OpenWithProgids", true);
            if (dwgOpenWithProgids != null)
            {
                dwgOpenWithProgids.DeleteValue(caddProgramFilename);
                dwgOpenWithProgids.Close();
            }
            // The false argument makes a missing class key a no-op instead of an exception.
            Registry.CurrentUser.DeleteSubKeyTree($@"Software\Classes\{caddProgramFilename}", false);
        }

        /// <summary>
        /// Consumes subKeys from the front, so the caller's list is empty afterwards. Each key is
        /// closed once its child has been created, including the parentKey passed in, and the
        /// deepest key is returned open for the caller to close. An empty list returns parentKey
        /// unchanged and still open.
        /// </summary>
        public RegistryKey CreateSubKeyRecursive(RegistryKey parentKey, List<string> subKeys)
        {
            if (subKeys.Count == 0)
            {
                return parentKey;
            }
            string subKey = subKeys[0];
            subKeys.RemoveAt(0);
            var subRegistryKey = parentKey.CreateSubKey(subKey);
            var finalRegistryKey = CreateSubKeyRecursive(subRegistryKey, subKeys);
            parentKey.Close();
            return finalRegistryKey;
        }
        private void AddVDConverterPathToRegistry(string dir)
        {
            try
            {
                // Errors are caught here and only their stack trace is logged, so the callers'
                // catch blocks around this call never see them.
                var vdKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\VectorDraw");
                var vdUserValueKey = vdKey.CreateSubKey("UserValues");
                vdUserValueKey.SetValue("DrawingConvertAppPath6_4", dir + "\\VectorDrawFileConverter4.exe");
                vdUserValueKey.Close();
                vdKey.Close();
            }
            catch (Exception exception)
            {
                logger.Error(exception.StackTrace);
            }
        }

        /// <summary>
        /// Order matters: OpenMasterDB sets MasterConnection and MasterDirectory, which the
        /// hardware and title-block steps read. A missing master connection, as after the user
        /// chooses Abort, ends startup early.
        /// </summary>
        public void Startup()
        {
            updateService.UpdateIfAvailable();
            OpenMasterDB();
            
            if (appService.MasterConnection == null) return;

            OpenHardwareDB();

            // Title-block copy failures are logged and swallowed so they do not stop startup.
            try
            {
                CopyTitleBlocksIfTheyDoNotExist();
            }
            catch (Exception e)
            {
                logger.Error("Error while copying title blocks", e);
            }
        }

        public void InitializeApplicationResources()
        {
            // Only create if an Application doesn't already exist
            // Since LISP calls can start another instance of FendeVio.exe programmatically, we need to check
            // for this condition. It is inefficient, but better than having multiple Applications in the same
            // process.
            if (Application.Current != null) return;
            // Reached only when no Application exists yet, so the culture log and the JSON
            // defaults below are set together with the single Application. The early return skips
            // them too.
            var currentCulture = Thread.CurrentThread.CurrentUICulture.Name;
            if (Thread.CurrentThread.CurrentUICulture.Name != "en-US")
            {
                logger.Debug($"Program is running in '{currentCulture}' regional mode.");
            }

            // If China is on the culture, it seems to ignore any format specifiers in the strings, leading
            // to bad conversions and major exceptions. This makes any conversions be using the US Culture,
            // which is what we want (and it is how we do GUIDs to strings, etc).
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings()
            {
                Culture = CultureInfo.InvariantCulture,
            };

            var app = new Application();
            // OnExplicitShutdown keeps the Application alive after its windows close, until
            // Shutdown is called.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        void OpenMasterDB()
        {
            ADODB.Connection masterConnection;
            string masterPath = null;
            string masterDirectory = null;

            try
            {

                // - If there is a designated master in the registry at the user level, use that.
                // - If there is a designated master in the registry at the machine level, use that.
                // - If there is a designated master in the registry at the user level (deprecated latin path), migrate it and use that.
                // - Default to UserProfile.
                // - If for some reason it can't be to read in the registry, the master location
                //   will be null.
                masterPath = masterLocatorService.GetMasterLocation();
                if (masterPath == null)
                {
                    masterPath = masterLocatorService.GetMasterLocationForMachine();
                }
                if (masterPath == null)
                {
                    masterPath = masterLocatorService.GetMasterLocationFromDeprecatedPathAndMigrate();
                }
                if (masterPath == null)
                {
                    // For the default location, its folder is created, the Master and Hardware
                    // templates are copied if absent, and the path is saved so later starts find
                    // it.
                    logger.Debug("Using default master location.");
                    masterPath = masterLocatorService.GetDefaultMasterLocation();
                    masterDirectory = Path.GetDirectoryName(masterPath);
                    CreateMasterAndHardwareDatabaseIfTheyDoNotExist(masterPath, masterDirectory);
                    masterLocatorService.SaveMasterLocation(masterPath);
                }
                else if (!fileService.Exists(masterPath))
                {
                    logger.Debug("Master file not found at saved location. Prompting user for action.");
                    // A null answer, as from Abort, returns without a connection and leaves
                    // MasterConnection unset for Startup to check.
                    masterPath = TryToToGetMasterLocationFromUserResponseOrAbort(masterPath);
                    if (masterPath == null) { return; }
                    // The replacement path is saved so the next start uses it. A path that was
                    // found and exists is not re-saved.
                    masterLocatorService.SaveMasterLocation(masterPath);
                    masterDirectory = Path.GetDirectoryName(masterPath);
                }
                if (masterPath == null)
                {
                    // Thrown when no lookup, including the default, produced a path. The catch
                    // below logs it and rethrows.
                    throw new Exception("Error setting the master location. There may be an issue reading the UserProfile environment variable for the user.");
                }
                // Recomputed from the final path in every branch.
                masterDirectory = Path.GetDirectoryName(masterPath);
            }
            catch (Exception e)
            {
                logger.Error($"Error finding and opening master vendor: {e.ToString()}");
                // Lookup failures are logged with the full exception and rethrown, which stops
                // startup.
                throw;
            }

            // Opening runs outside the try, so its exceptions propagate without this method's log
            // entry.
            masterConnection = masterOpenerService.OpenMaster(masterPath, appService.AppVersion);
            appService.MasterConnection = masterConnection;
            // MasterDirectory is the base that the hardware, title-block and sample-vendor steps
            // build their paths from.
            appService.MasterDirectory = masterDirectory;
            logger.Info($"Opened Master Database at '{masterPath}'");
        }

        /// <summary>
        /// Returns null for Abort and, for Ignore, the default location after creating its
        /// databases. Any other result, which is Retry, returns whatever path the file dialog
        /// gives.
        /// </summary>
        string TryToToGetMasterLocationFromUserResponseOrAbort(string missingMasterPath)
        {
            string masterPath = null;
            var result = MessageBox.Show($@"The master database at '{missingMasterPath}' could not be found. Common reasons for this are:
- The file was moved.
- The file resides on an external or network drive but the drive is not connected.
- You do not have the permissions required to read the file (typically when hosted on office servers).

Click 'Abort' to close the program, 'Retry' to browse to a Master.mdb in another location, or 'Ignore' to create a new Master database in the default location (User Profile folder).",
                    "Cannot find Master Database", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning);

            if (result == DialogResult.Abort)
            {
                return null;
            }
            if (result == DialogResult.Ignore)
            {
                masterPath = masterLocatorService.GetDefaultMasterLocation();
                string masterDirectory = Path.GetDirectoryName(masterPath);
                CreateMasterAndHardwareDatabaseIfTheyDoNotExist(masterPath, masterDirectory);
                return masterPath;
            }

            return fileService.OpenFileDialog("Access DB (.mdb)|*.mdb");
        }

        void CreateMasterAndHardwareDatabaseIfTheyDoNotExist(string masterLocation, string masterDirectory)
        {
            fileService.EnsureDirectoryExists(masterDirectory);
            // CopyIfNotExists leaves existing databases untouched. Master goes to the given
            // location under any file name, while the hardware database is always Hardware2.mdb
            // beside it.
            fileService.CopyIfNotExists(Path.Combine(defaultDbsDirectory, MASTER_DB_FILENAME), masterLocation);
            fileService.CopyIfNotExists(Path.Combine(defaultDbsDirectory, HARDWARE_DB_FILENAME), Path.Combine(masterDirectory, HARDWARE_DB_FILENAME));
        }


        void CopyTitleBlocksIfTheyDoNotExist()
        {
            // Templates come from the application's Title Blocks folder. If that folder is
            // missing, nothing is copied and the target folder is not created.
            string sourceTitleBlockDir = Path.Combine(appDir, "Title Blocks");
            string trgTitleBlockDir = Path.Combine(appService.MasterDirectory, "Title Blocks");
            if (!Directory.Exists(sourceTitleBlockDir))
            {
                return;
            }

            fileService.EnsureDirectoryExists(trgTitleBlockDir);
            foreach (var srcTitleBlockPath in fileService.GetFiles(sourceTitleBlockDir))
            {
                var trgTitleBlockPath = Path.Combine(trgTitleBlockDir, Path.GetFileName(srcTitleBlockPath));
                // Each file has its own try, so one failed copy does not stop the rest, and
                // existing target files are kept.
                try
                {
                    fileService.CopyIfNotExists(srcTitleBlockPath, trgTitleBlockPath);
                }
                catch (Exception ex)
                {
                    logger.Error($"Error copying file '{srcTitleBlockPath}' to '{trgTitleBlockPath}'", ex);
                }
            }
        }

        /// <summary>
        /// The hardware database is optional. If the file is missing, HardwareConnection is left as
        /// it was, and open errors are logged without stopping startup.
        /// </summary>
        void OpenHardwareDB()
        {
            try
            {
                string hardwarePath = Path.Combine(appService.MasterDirectory, HARDWARE_DB_FILENAME);
                if (fileService.Exists(hardwarePath))
                {
                    appService.HardwareConnection = masterOpenerService.OpenHardwareDb(hardwarePath);
                }
            }
            catch (Exception e)
            {
                logger.Error($"Error opening the hardware catalog: {e.ToString()}");
            }
        }

        public string CreateDefaultSampleVendorIfItDoesNotExist()
        {
            // MasterDirectory must already be set by Startup, because Path.Combine throws on null.
            var defaultSampleVendorDir = Path.Combine(defaultDbsDirectory, "Sample Vendor");

            var trgSampleVendorDir = Path.Combine(appService.MasterDirectory, "Sample Vendor");
            // This fixed path is returned whether or not the template supplied that file.
            var sampleVendorPath = Path.Combine(trgSampleVendorDir, "Sample Metal Vendor.mdb");

            fileService.EnsureDirectoryExists(trgSampleVendorDir);
            // Vendor Details is created even if the template has no such folder.
            fileService.EnsureDirectoryExists(Path.Combine(trgSampleVendorDir, "Vendor Details"));

            // Every file in the template tree is copied, skipping existing targets. A missing
            // template folder makes Directory.GetFiles throw.
            foreach (string newPath in Directory.GetFiles(defaultSampleVendorDir, "*.*", SearchOption.AllDirectories))
            {
                // The target path swaps the template prefix for the target folder. For example,
                // default-dbs\Sample Vendor\Vendor Details\a.pdf becomes <master dir>\Sample
                // Vendor\Vendor Details\a.pdf.
                fileService.CopyIfNotExists(newPath, newPath.Replace(defaultSampleVendorDir, trgSampleVendorDir));
            }

            return sampleVendorPath;
        }        
    }
}
