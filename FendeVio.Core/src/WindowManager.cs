/*
 * Exposes two window-opening calls to COM callers and passes each one to the
 * WindowNavigationService given at construction.
 */
using ADODB;
using System;
using System.Runtime.InteropServices;
using FendeVio.App;
using FendeVio.Entities;

namespace FendeVio.Core
{
    [ComVisible(true)]
    [Guid("069EC30F-81CE-4ECD-A0ED-6EF624E46FE5")]
    public class WindowManager
    {
        private readonly WindowNavigationService navigationService;

        public WindowManager(WindowNavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        /// <summary>
        /// Being async void, this returns to the caller as soon as the awaited dialog task is
        /// pending, and callers cannot await it. Exceptions from the dialog are written to the
        /// trace error log instead of reaching the caller.
        /// </summary>
        public async void OpenShopDrawingsDialog(User user, Job job, DrawingSettings drawingSettings, string vendorLocation, Connection vendorConnection, Connection masterConnection,
            bool generateOnOpen = false, IntList elevationIds = null)
        {
            try
            {
                await navigationService.OpenShopDrawingsDialog(user, job, drawingSettings, vendorLocation, vendorConnection, masterConnection, generateOnOpen, elevationIds);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
        }

        public void OpenCatalogDownloaderWindow()
        {
            // Unlike the method above, this is neither awaited nor wrapped in try/catch, so
            // exceptions propagate to the caller.
            navigationService.OpenCatalogDownloader();
        }
    }
}
