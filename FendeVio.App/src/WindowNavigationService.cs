/*
 * Opens the app's modal WPF dialogs and remembers each window's position and size between runs,
 * keyed by the window's type name. Each Open method restores the saved placement, sets up a view
 * model or window, shows the window modally, and then saves its placement after it closes.
 * Exceptions are shown in a message box instead of being thrown. Restoring also hooks the window's
 * Activated event to shift it onto a visible screen area, then unhooks after the first successful
 * shift.
 */
using System.Threading.Tasks;
using System.Windows;
using ADODB;
using Ninject;
using FendeVio.App.Views.ShopDrawings;
using FendeVio.Controls.Vendors;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;

namespace FendeVio.App
{
    public class WindowNavigationService
    {
        private readonly IFormSettingService formSettingsService;
        private readonly IKernel kernel;

        public WindowNavigationService(IKernel kernel, IFormSettingService formSettingService)
        {
            formSettingsService = formSettingService;
            this.kernel = kernel;
        }

        /// <summary>
        /// Activate is awaited before ShowDialog, so the view model is ready when the window
        /// appears; Deactivate runs only after the dialog closes.
        /// </summary>
        public async Task OpenShopDrawingsDialog(User user, Job job, DrawingSettings drawingSettings, string vendorLocation, Connection vendorConnection, Connection masterConnection,
            bool generateOnOpen = false, IntList elevationIds = null)
        {
            try
            {
                var window = new ShopDrawingsWindow();
                LoadWindowStartupPositionAndSize(window);

                var jobService = new JobService {Connection = vendorConnection};
                var companyService = new CompanyService {Connection = masterConnection};

                // The view model is resolved from the Ninject kernel, so its constructor
                // dependencies are supplied by the kernel.
                var vm = kernel.Get<ShopDrawingsViewModel>();
                window.DataContext = vm;
                await vm.Activate(user, job, drawingSettings, vendorLocation, generateOnOpen, elevationIds);

                window.ShowDialog();
                vm.Deactivate();

                SaveWindowPositionAndSize(window);
            }
            catch (System.Exception exc)
            {
                // GetBaseException shows the innermost exception in the message box.
                System.Windows.Forms.MessageBox.Show(exc.GetBaseException().ToString());
            }
        }

        /// <summary>
        /// Returns ShowDialog's result, or null if an exception was caught.
        /// </summary>
        public bool? OpenXAttributesDialog(int jobId, IJobService jobService)
        {
            try
            {
                var window = new XAttributesWindow();
                LoadWindowStartupPositionAndSize(window);

                var vm = new XAttributesViewModel(jobService);
                window.DataContext = vm;

                var navContext = new XAttributesNavigationContext(jobId);
                vm.Activate(navContext);

                var result = window.ShowDialog();

                SaveWindowPositionAndSize(window);

                return result;
            }
            catch (System.Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.GetBaseException().ToString());
                return null;
            }
        }

        public void OpenCatalogDownloader()
        {
            try
            {
                var window = kernel.Get<DownloaderWindow>();
                // These are set before the saved placement is loaded, so a saved width overrides
                // 500, while MinWidth 370 still limits how narrow the window can be.
                window.MinWidth = 370;
                window.Width = 500;
                LoadWindowStartupPositionAndSize(window);
                window.ShowDialog();
                SaveWindowPositionAndSize(window);
            }
            catch (System.Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.GetBaseException().ToString());
            }
        }

        private void LoadWindowStartupPositionAndSize(Window window)
        {
            try
            {
                // If loading or applying the settings fails, the window keeps its defaults and the
                // Activated hook below is skipped too.
                var formPosition = formSettingsService.Load(window.GetType().Name);
                SetStartingWindowPositionAndSize(window, formPosition);
                // Shifting waits for activation, when the window is on screen and has a
                // presentation source for its DPI scale.
                window.Activated += EnsureWindowIsOnScreen;
            }
            catch
            {
                // ignored
            }
        }

        private void EnsureWindowIsOnScreen(System.Object sender, System.EventArgs e)
        {
            try
            {
                var window = (Window) sender;
                ShiftWindowOntoScreenHelper.ShiftWindowOntoScreen(window);
                // Unsubscribing after a successful shift stops later activations from moving the
                // window; if the shift throws, the handler stays attached and retries on the next
                // activation.
                window.Activated -= EnsureWindowIsOnScreen;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Saved under the window's type name, which is the key Load uses; FullScreen records
        /// whether the window was maximised.
        /// </summary>
        private void SaveWindowPositionAndSize(Window window)
        {
            formSettingsService.Save(new FormPosition
            {
                Top = window.Top,
                Left = window.Left,
                Width = window.Width,
                Height = window.Height,
                FullScreen = window.WindowState == WindowState.Maximized
            }, window.GetType().Name);
        }

        /// <summary>
        /// With no saved placement, the window centres on screen; otherwise it is placed manually
        /// at the saved values and maximised if FullScreen was saved.
        /// </summary>
        private void SetStartingWindowPositionAndSize(Window window, FormPosition formPosition)
        {
            if (formPosition != null)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = formPosition.Left;
                window.Top = formPosition.Top;
                window.Width = formPosition.Width;
                window.Height = formPosition.Height;

                if (formPosition.FullScreen)
                {
                    window.WindowState = WindowState.Maximized;
                }
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }
}
