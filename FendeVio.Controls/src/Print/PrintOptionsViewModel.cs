/*
 * Dialog for editing print options: the final parts and glass report titles, kept in the user's
 * defaults record, and the elevation glass report format, kept as a per-user setting.
 * OnDialogOpening loads the values for the current user, and SaveCommand writes them back and
 * closes. Cancel closes without writing, because edits only reach userDefaults inside
 * ExecuteSaveCommand.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Print
{
    public class PrintOptionsViewModel : ViewModelBase, IDialogAware
    {
        private readonly IAppService appService;
        private readonly IUserDefaultsService userDefaultsService;
        private readonly IUserSettingsService userSettingsService;
        private readonly IMessageDialog messageDialog;
        /// <summary>
        /// Loaded in OnDialogOpening. SaveCommand needs this to be loaded first.
        /// </summary>
        private UserDefaults userDefaults;

        private string _FinalPartsTitle;
        private string _FinalGlassTitle;
        /// <summary>
        /// The first value in each pair is the key that gets stored, and the second is the text
        /// shown. A format of "detailed" displays as "Detailed (Landscape)".
        /// </summary>
        private List<Common.ComboBoxStringItem> _ElevationGlassReportFormats = new List<Common.ComboBoxStringItem>()
        {
            new Common.ComboBoxStringItem("basic", "Basic (Portrait)"),
            new Common.ComboBoxStringItem("detailed", "Detailed (Landscape)")
        };
        private string _ElevationGlassReportFormat;

        public PrintOptionsViewModel(IAppService appService, IUserDefaultsService userDefaultsService, IUserSettingsService userSettingsService,
            IMessageDialog messageDialog)
        {
            this.appService = appService;
            this.userDefaultsService = userDefaultsService;
            this.userSettingsService = userSettingsService;
            this.messageDialog = messageDialog;
        }

        public string Title { get; set; } = "Print Options";

        public event Action<object> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            this.userDefaults = userDefaultsService.FindOne(appService.User.Id);

            this.FinalPartsTitle = this.userDefaults.FinalPartsReportTitle;
            this.FinalGlassTitle = this.userDefaults.FinalGlassReportTitle;
            // Falls back to "basic" when the user has no saved format.
            this.ElevationGlassReportFormat = this.userSettingsService.FindStringSetting(appService.User.Id, "ElevationGlassReportFormat", "basic");
        }

        public string FinalPartsTitle
        {
            get { return _FinalPartsTitle; }
            set { Set(ref _FinalPartsTitle, value); }
        }

        public string FinalGlassTitle
        {
            get { return _FinalGlassTitle; }
            set { Set(ref _FinalGlassTitle, value); }
        }

        public List<Common.ComboBoxStringItem> ElevationGlassReportFormats
        {
            get { return _ElevationGlassReportFormats; }
            set { Set(ref _ElevationGlassReportFormats, value); }
        }

        public string ElevationGlassReportFormat
        {
            get { return _ElevationGlassReportFormat; }
            set { Set(ref _ElevationGlassReportFormat, value); }
        }

        private RelayCommand _saveCommand;

        public RelayCommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new RelayCommand(ExecuteSaveCommand));
            }
        }

        private void ExecuteSaveCommand()
        {
            try
            {
                // Whitespace-only titles are stored as null and all others are trimmed, so "
                // Glass List " is saved as "Glass List".
                this.userDefaults.FinalPartsReportTitle = string.IsNullOrWhiteSpace(this.FinalPartsTitle) ? null : this.FinalPartsTitle.Trim();
                this.userDefaults.FinalGlassReportTitle = string.IsNullOrWhiteSpace(this.FinalGlassTitle) ? null : this.FinalGlassTitle.Trim();

                // The defaults are written before the format setting. If SaveSetting then throws,
                // the titles stay saved while the error is shown.
                userDefaultsService.Update(this.userDefaults);

                // Save elevation glass report format
                this.userSettingsService.SaveSetting(this.appService.User.Id, "ElevationGlassReportFormat", this.ElevationGlassReportFormat, 0);

                // The dialog closes only after both writes succeed. On an exception it stays open
                // with the edits still in place.
                RequestClose?.Invoke(null);
            }
            catch (Exception e)
            {
                messageDialog.ShowError("Error Saving Report Options", e);
            }
        }

        private RelayCommand _CancelCommand;

        public RelayCommand CancelCommand
        {
            get
            {
                return _CancelCommand ?? (_CancelCommand = new RelayCommand(ExecuteCancelCommand));
            }
        }

        private void ExecuteCancelCommand()
        {
            RequestClose?.Invoke(null);
        }
    }
}
