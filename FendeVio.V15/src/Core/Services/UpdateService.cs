/*
 * Checks for and applies app updates with Squirrel, and makes shutdown wait for an update that is
 * still running. UpdateIfAvailable stores the running update task in updateInProgress. Shutdown
 * checks that task and, while it is unfinished, shows a dialog given WaitForUpdatesOnShutdown,
 * then raises ReadyToShutdown. The update source is a fixed server address chosen by product,
 * unless an environment variable gives a local folder.
 */
using log4net;
using Squirrel;
using Squirrel.Sources;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;

namespace FendeVio.Core.Services
{
    /// <summary>
    /// ComSourceInterfaces exposes ReadyToShutdown to COM clients as an event through
    /// IUpdateServiceEvents.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("DD36CF55-6830-49D0-8A24-E1C90146C8CA")]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IUpdateServiceEvents))]
    public class UpdateService : IUpdateService
    {
        public delegate void ReadyToShutdownHandler();
        public event ReadyToShutdownHandler? ReadyToShutdown;
        
        /// <summary>
        /// Starts as an already finished task, so Shutdown and WaitForUpdatesOnShutdown work before
        /// any update has been started.
        /// </summary>
        private Task? updateInProgress = Task.FromResult(true);
        
        private readonly ILog logger;
        private readonly IFormNavigationService formNavigationService;
        private readonly IAppService appService;
        private DateTime lastUpdateCheck;
        public UpdateService(IFormNavigationService formNavigationService,
            IAppService appService)
        {
            logger = LogManager.GetLogger("UpdateService");
            this.formNavigationService = formNavigationService;
            this.appService = appService;
        }

        public async Task UpdateIfAvailable()
        {
            // Stored before awaiting, so Shutdown can see an update that is still running.
            updateInProgress = RealUpdateIfAvailable();
            await updateInProgress;
        }

        public async Task WaitForUpdatesOnShutdown()
        {
            // The continuation ends once the update task ends, whatever its outcome, so a faulted
            // update is not rethrown here.
            await updateInProgress.ContinueWith((ex) =>
            {
                //swallow.  we're closing already if we get to this point.
            });
        }

        private async Task RealUpdateIfAvailable()
        {
            lastUpdateCheck = DateTime.Now;

            logger.Info("Checking remote server for update for product: " + appService.Product + ".");
            try
            {
                string updateSource;
                // Product "insiders" selects the insiders channel; any other product value uses
                // stable.
                if (appService.Product == "insiders")
                {
                    updateSource = "https://files.valvotec.com/v15/updates/insiders";                        
                }
                else
                {
                    updateSource = "https://files.valvotec.com/v15/updates/stable";
                }

                const string localEnvKey = "WBP_AUTOUPDATE_LOCAL_PATH";
                const string insidersLocalEnvKey = "WBP_INSIDERS_AUTOUPDATE_LOCAL_PATH";
                // Each channel has its own variable. A value that doesn't start with "http" is
                // taken as a local update folder and replaces the server address, while a value
                // starting with "http" is ignored.
                var localSourcePathEnvValue =
                    Environment.GetEnvironmentVariable(appService.Product == "insiders" ? insidersLocalEnvKey : localEnvKey);
                if (localSourcePathEnvValue != null &&
                    !localSourcePathEnvValue.StartsWith("http"))
                {
                    updateSource = localSourcePathEnvValue;
                }
                
                using (var mgr = new UpdateManager(updateSource))
                {
                    // UpdateApp checks the source and applies any update it finds, reporting
                    // progress that is logged at Debug level.
                    await mgr.UpdateApp((int percentDone) =>
                    {
                        logger.Debug($"Update at {percentDone}%");
                    });
                }

                logger.Info("Finished checking for and applying updates.");
            }
            catch (Exception e)
            {
                // Only the message is logged, so update failures never reach the caller and the
                // stored task completes normally.
                logger.Error(e.Message);
            }
        }

        /// <summary>
        /// If an update is still running, shows the "RunningTaskMessage" dialog with the wait task;
        /// ReadyToShutdown is raised either way.
        /// </summary>
        public void Shutdown()
        {
            // update in progress
            if (updateInProgress is { IsCompleted: false })
            {
                logger.Debug("Waiting for any updates to complete.");
                var parameters = new DialogParameters();
                parameters.Add("asyncTask", WaitForUpdatesOnShutdown());
                parameters.Add("message",
                    "Waiting for FendeVio to finish updating.\r\nThe program will close when this process is complete.");
                formNavigationService.ShowDialog("RunningTaskMessage", parameters, (result) => { });
                logger.Debug("Finished waiting for any updates. Continuing to shutdown.");
            }

            ReadyToShutdown?.Invoke();
        }
    }
}
