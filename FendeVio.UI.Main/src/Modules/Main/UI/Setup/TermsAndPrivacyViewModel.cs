/*
 * Runs the terms-and-privacy step. Next is enabled only when the agreement box is ticked and no
 * save is in progress. Next stamps the roaming user settings with the UTC agreement time. On
 * success it clears EditorPopUpRegion and publishes UserAgreedToTermsEvent. Cancel shuts down the
 * application.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Windows;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;

namespace FendeVio.Modules.Main.UI.Setup
{
    public class TermsAndPrivacyViewModel : BindableBase
    {
        private readonly IRegionManager _regionManager;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IErrorLogger _errorLogger;
        private readonly IEventAggregator _eventAggregator;

        public TermsAndPrivacyViewModel(
            IRegionManager regionManager,
            IUserSettingsService userSettingsService,
            IErrorLogger errorLogger,
            IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _userSettingsService = userSettingsService;
            _errorLogger = errorLogger;
            _eventAggregator = eventAggregator;
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Both commands are re-queried on every change, so each button is disabled while
                // the save runs.
                SetProperty(ref _isBusy, value);
                NextCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _iAgreeIsChecked;
        public bool IAgreeIsChecked
        {
            get { return _iAgreeIsChecked; }
            set
            {
                // Ticking or unticking the box updates NextCommand at once, since
                // CanNextCommandExecute reads this flag.
                SetProperty(ref _iAgreeIsChecked, value);
                NextCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        private DelegateCommand _nextCommand;
        public DelegateCommand NextCommand
        {
            get { return _nextCommand ?? (_nextCommand = new DelegateCommand(NextCommandExecute, CanNextCommandExecute)); }
        }
        private bool CanNextCommandExecute()
        {
            return !IsBusy && IAgreeIsChecked;
        }
        private async void NextCommandExecute()
        {
            // Guards direct calls to Execute that bypass CanExecute.
            if (!IAgreeIsChecked)
                return;

            IsBusy = true;

            try
            {
                RoamingUserSettings settings = await _userSettingsService.GetRoamingUserSettings();
                // Replaces any earlier Terms object with one that holds the current UTC time.
                settings.Terms = new Terms
                {
                    DateUserAgreed = DateTime.UtcNow,
                };
                _userSettingsService.UpdateRoamingUserSettings(settings);
                // A null ErrorMessage serves as the success flag checked after the finally block.
                ErrorMessage = null;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, false);
                ErrorMessage = "Failed to save setting.";
            }
            finally
            {
                IsBusy = false;
            }

            // This runs after finally, so IsBusy is already false when the popup is removed and
            // subscribers react to the event.
            if (ErrorMessage == null)
            {
                _regionManager.Regions["EditorPopUpRegion"].RemoveAll();
                _eventAggregator.GetEvent<UserAgreedToTermsEvent>().Publish();
            }
        }

        public DelegateCommand CancelCommand => _cancelCommand ??
            (_cancelCommand = new DelegateCommand(CancelCommandExecute, CanCancelCommandExecute));
        DelegateCommand _cancelCommand;
        bool CanCancelCommandExecute()
        {
            return !IsBusy;
        }
        void CancelCommandExecute()
        {
            if (IsBusy)
                return;

            // Cancelling the terms ends the whole application rather than only closing the popup.
            Application.Current.Shutdown();
        }
    }
}
