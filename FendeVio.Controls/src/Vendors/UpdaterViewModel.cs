/*
 * View model for a dialog telling the user an update is required. It reads the vendor file path
 * from the "vendorPath" parameter. It closes by raising RequestClose with true to run the update
 * or false to cancel, and the host acts on that value. A third command opens a fixed information
 * page.
 */
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using System;
using System.Diagnostics;
using System.Windows;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Vendors
{
    public class UpdaterViewModel : ViewModelBase, IDialogAware
    {
        private ILog logger;

        private string _vendorName;
        private string _vendorFilePath;

        private RelayCommand _cancelCommand;
        private RelayCommand _runUpdateCommand;
        private RelayCommand _learnMoreCommand;

        public event Action<object> RequestClose;

        public string VendorName
        {
            get { return _vendorName; }
            set { Set(ref _vendorName, value); }
        }

        public string VendorFilePath
        {
            get { return _vendorFilePath; }
            set { Set(ref _vendorFilePath, value); }
        }

        public string Title { get; set; } = "Update Required for 15.11";

        public UpdaterViewModel()
        {
            logger = LogManager.GetLogger("UpdaterViewModel");
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            VendorFilePath = parameters.GetValue<String>("vendorPath");
        }

        /// <summary>
        /// Exceptions thrown by RequestClose subscribers are caught, logged and shown in a message
        /// box instead of escaping the command.
        /// </summary>
        public RelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand, false));
        private void ExecuteCancelCommand()
        {
            try { 
                RequestClose?.Invoke(false);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.ToString());
                System.Windows.MessageBox.Show("Unexpected error: " + ex.Message);
            }
        }

        public RelayCommand RunUpdateCommand => _runUpdateCommand ?? (_runUpdateCommand = new RelayCommand(ExecuteRunUpdateCommand, false));
        private void ExecuteRunUpdateCommand()
        {
            try
            {
                // True tells the host to go ahead with the update; the update itself is not run
                // here.
                RequestClose?.Invoke(true);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.ToString());
                System.Windows.MessageBox.Show("Unexpected error: " + ex.Message);
            }

        }

        public RelayCommand LearnMoreCommand => _learnMoreCommand ?? (_learnMoreCommand = new RelayCommand(() => {
            // Opens the fixed information page through Process.Start.
            Process.Start("https://updates.example/fendevio-15-11-update");
        }, false));
    }
}
