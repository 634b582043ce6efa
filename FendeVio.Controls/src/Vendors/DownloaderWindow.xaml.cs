using System.ComponentModel;
using System.Windows;

namespace FendeVio.Controls.Vendors
{
    /// <summary>
    /// The catalog downloader in a window of its own (opened by FendeVio.App's WindowNavigationService): the view model
    /// loads the list when the window opens, closes it through RequestClose, and may hold it open while a
    /// download runs.
    /// </summary>
    public partial class DownloaderWindow : Window
    {
        private readonly VendorDownloaderViewModel viewModel;

        public DownloaderWindow(VendorDownloaderViewModel viewModel)
        {
            this.viewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();

            viewModel.RequestClose += result => Close();
            Loaded += (sender, e) => viewModel.OnDialogOpening(null);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !viewModel.CanCloseDialog();
            base.OnClosing(e);
        }
    }
}
