using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using FendeVio.Services;
using ValvoTec.FendeVio.Licensing;
using ValvoTec.FendeVio.Licensing.Services;
using ValvoTec.FendeVio.Licensing.Web;

namespace Estimating.Tests.V15Root
{
    /// <summary>
    /// ValvoTec.FendeVio.Licensing's LicenseManager needs WindowsBase's DispatcherTimer, which Mono has and .NET on Linux lacks.
    /// </summary>
    internal static class LicenseManagerChecks
    {
        public static IEnumerable<KeyValuePair<string, Action>> All(string licenceServerUrl)
        {
            yield return new KeyValuePair<string, Action>(
                "The licence manager's refresh keeps an unverified licence refused, and it stops",
                () => RefreshKeepsItRefused(licenceServerUrl));
        }

        /// <summary>
        /// A saved token whose signature does not verify (none can: the tree holds no public key): the
        /// manager's first refresh (on start) finds no licence, clears the user's activity and reports
        /// the refresh; nothing is saved. Stopping reports the stop.
        /// </summary>
        private static void RefreshKeepsItRefused(string licenceServerUrl)
        {
            var service = new LicenseService(new FileService(), new RegistryService(), new ApiService());
            service.ApiBaseUrl = licenceServerUrl;
            var token = "{\"content\":\"{\\\"email\\\":\\\"estimator@example.com\\\",\\\"machineId\\\":\\\"" + service.GetMachineId() +
                        "\\\",\\\"daysLeft\\\":30}\",\"signature\":\"" + Convert.ToBase64String(new byte[256]) + "\"}";
            service.SaveToken(Convert.ToBase64String(Encoding.UTF8.GetBytes(token)));
            try
            {
                // The host's thread context; events are posted to it.
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                var manager = new LicenseManager(service);
                var refreshed = new ManualResetEventSlim();
                var stopped = new ManualResetEventSlim();
                manager.LicenseRefreshed += () => refreshed.Set();
                manager.LicenseManagerStopped += () => stopped.Set();

                manager.Start();
                Require(refreshed.Wait(TimeSpan.FromSeconds(60)), "LicenseRefreshed was not raised");
                Require(manager.IsRunning, "the manager is not running");
                Require(!manager.UserIsActive, "the user is still active");
                Require(!manager.IsRefreshing, "a refresh is still in progress");
                Require(service.GetSavedToken() == null, "the unverified token was accepted");

                manager.Stop();
                Require(stopped.Wait(TimeSpan.FromSeconds(60)), "LicenseManagerStopped was not raised");
                Require(!manager.IsRunning, "the manager still runs");
            }
            finally
            {
                service.SignOut();
            }
        }

        private static void Require(bool condition, string what)
        {
            if (!condition)
                throw new Exception(what);
        }
    }
}
