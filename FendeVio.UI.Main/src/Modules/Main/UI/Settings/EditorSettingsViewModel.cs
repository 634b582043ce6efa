/*
 * Backs the editor settings page. It loads the roaming user settings from IUserSettingsService and
 * the fraction-or-decimal choice from local settings, saves both, changes the theme, and resets
 * window positions. _initialIsFraction holds the unit choice as last loaded or saved. Save
 * therefore writes the local setting and reapplies the unit format only when IsFraction differs
 * from it. A theme choice takes effect immediately through IThemeManager rather than on Save, and
 * three bool properties map radio buttons onto the single SelectedThemeMode. Every successful Save
 * publishes EditorSettingsUpdatedEvent carrying the Settings instance.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Theming;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Settings;
using FendeVio.UI.Common.UI;
using ThemeMode = FendeVio.Core.Infrastructure.Theming.ThemeMode;

namespace FendeVio.Modules.Main.UI.Settings
{
    public class EditorSettingsViewModel : BindableBase, IWindowManagerAware, INavigationAware, IToasterAware
    {
        private readonly IMessageDialog _messageDialog;
        private readonly IUserSettingsService _userSettingsService;
        private readonly ILocalUserSettingsService _localUserSettingsService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Supplies the current job's vendor and the active elevation used when the unit format
        /// changes.
        /// </summary>
        public readonly IAppService _appService;
        private readonly IErrorLogger _errorLogger;
        private readonly IFormSettingsService _formSettingsService;
        private readonly IThemeManager _themeManager;
        private readonly IUserPermissionsService _userPermissionsService;
        private RoamingUserSettings? _settings;
        private bool _isFraction;
        /// <summary>
        /// Unit choice as last loaded or saved; Save compares IsFraction against it to detect a
        /// change.
        /// </summary>
        private bool _initialIsFraction;
        private DelegateCommand? _cancelCommand;
        private DelegateCommand? _saveCommand;
        private DelegateCommand? _resetWindowPositionsCommand;
        private ThemeMode _selectedThemeMode;

        public EditorSettingsViewModel(
            IUserSettingsService userSettingsService,
            IMessageDialog messageDialog,
            IEventAggregator eventAggregator,
            IAppService appService,
            IErrorLogger errorLogger,
            IFormSettingsService formSettingsService,
            IThemeManager themeManager,
            ILocalUserSettingsService localUserSettingsService,
            IUserPermissionsService userPermissionsService)
        {
            _userPermissionsService = userPermissionsService;
            _userSettingsService = userSettingsService;
            _messageDialog = messageDialog;
            _eventAggregator = eventAggregator;
            _appService = appService;
            _errorLogger = errorLogger;
            _formSettingsService = formSettingsService;
            _themeManager = themeManager;
            _localUserSettingsService = localUserSettingsService;
            Title = "Settings";
           
            // The backing field is seeded directly rather than through the property, so
            // construction reflects the active theme without calling SetMode.
            _selectedThemeMode = themeManager.Mode;
        }

        public string Title { get; set; }

        /// <summary>Whether to show the app's change-log entry point(s) - see
        /// IUserPermissionsService.CanViewChangeLog.</summary>
        public bool CanViewChangeLog => _userPermissionsService.CanViewChangeLog;
        /// <summary>
        /// Bindings edit this instance in place, and Save sends the same object to the service and
        /// the event.
        /// </summary>
        public RoamingUserSettings? Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }

        /// <summary>
        /// Only stages the choice; nothing is persisted or applied until Save.
        /// </summary>
        public bool IsFraction
        {
            get => _isFraction;
            set => SetProperty(ref _isFraction, value);
        }

        public IWindowManager? WindowManager { get; set; }
        /// <summary>
        /// All three notifiers are nullable, and every use is null-conditional, so a missing
        /// notifier just skips the message.
        /// </summary>
        public Notifier? Toaster { get; set; }
        public Notifier? QuickToaster { get; set; }
        public Notifier? ToasterQuickTip { get; set; }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// CanViewChangeLog is recomputed from the permissions service on each read, so raising it
        /// makes bindings pick up the current value whenever the page is shown.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            RaisePropertyChanged(nameof(CanViewChangeLog));
            await LoadSettingsAsync();
        }
        /// <summary>
        /// Failures are logged with a message and leave the previous values in place. If no local
        /// value is stored, the default "Fraction" applies and IsFraction becomes true; any other
        /// stored value, such as "Decimal", gives false.
        /// </summary>
        private async Task LoadSettingsAsync()
        {
            try
            {
                Settings = await _userSettingsService.GetRoamingUserSettings();
                var fraction = _localUserSettingsService.LoadLocalSetting("fractionSetting", "Fraction")?.ToString();
                IsFraction = fraction == "Fraction";
                _initialIsFraction = IsFraction;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
        }
        /// <summary>
        /// Reloads both stores, discarding edits to Settings and IsFraction. The theme is not
        /// reverted, because it was applied when selected.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);

        private async void Cancel()
        {
            await LoadSettingsAsync();
        }

        public DelegateCommand SaveCommand => _saveCommand ??= new DelegateCommand(Save);

        /// <summary>
        /// Returns silently when Settings is null, for example after a failed load. The roaming
        /// settings are saved first, so if that call throws, the local unit choice is not written
        /// and no event is published.
        /// </summary>
        private async void Save()
        {
            if (Settings is null) return;

            try
            {
                await _userSettingsService.SaveRoamingUserSettings(Settings);

                if (IsFraction != _initialIsFraction)
                {
                    var newValue = IsFraction ? "Fraction" : "Decimal";
                    // Only the user's choice is stored; the vendor check below can still make the
                    // displayed format decimal.
                    _localUserSettingsService.SaveLocalSetting("fractionSetting", newValue);
                    ApplyFractionSideEffects();
                    _initialIsFraction = IsFraction;
                }

                // Published on every successful save, even when nothing was edited.
                _eventAggregator.GetEvent<EditorSettingsUpdatedEvent>().Publish(Settings);
                Toaster?.ShowSuccess("Settings Saved");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
        }

        // Writes the unit format to the application resources (fractional only for jobs whose
        // vendor is not metric), announces the change and reprocesses the active elevation so
        // already-open views pick up the new format.
        private void ApplyFractionSideEffects()
        {
            // Example: if Fraction is chosen and the job has no vendor, or the vendor's IsMetric
            // is null or false, the resource becomes "Fractional". If Fraction is chosen for a
            // metric vendor, the resource becomes "Decimal".
            if (IsFraction)
            {
                var vendor = _appService.Job?.Vendor;
                if (vendor?.IsMetric is null or false)
                {
                    Application.Current.Resources["UnitFormat"] = "Fractional";
                }
                else
                {
                    Application.Current.Resources["UnitFormat"] = "Decimal";
                }
            }
            else
            {
                Application.Current.Resources["UnitFormat"] = "Decimal";
            }

            // The event carries the user's choice, not the format string actually written to the
            // resources.
            _eventAggregator.GetEvent<FractionDecimalChangedEvent>().Publish(IsFraction);

            // Reprocessing happens only when an elevation is open.
            if (_appService.ActiveElevation is not null)
            {
                _appService.ProcessActiveElevation();
            }
        }

        public DelegateCommand ResetWindowPositionsCommand => _resetWindowPositionsCommand ??= new DelegateCommand(ResetWindowPositions);

        public ThemeMode SelectedThemeMode
        {
            get => _selectedThemeMode;
            // The equality guard avoids a redundant SetMode and redundant notifications. All three
            // bool properties are raised so every theme radio button re-reads its state.
            set
            {
                if (_selectedThemeMode == value) return;
                _selectedThemeMode = value;
                _themeManager.SetMode(value);
                RaisePropertyChanged(nameof(SelectedThemeMode));
                RaisePropertyChanged(nameof(IsThemeLight));
                RaisePropertyChanged(nameof(IsThemeDark));
                RaisePropertyChanged(nameof(IsThemeSystem));
            }
        }

        public bool IsThemeLight
        {
            get => SelectedThemeMode == ThemeMode.Light;
            // Assigning false is ignored, so unchecking one radio button changes nothing; the
            // newly checked button's setter applies the mode. The same pattern holds for the Dark
            // and System properties.
            set { if (value) SelectedThemeMode = ThemeMode.Light; }
        }

        public bool IsThemeDark
        {
            get => SelectedThemeMode == ThemeMode.Dark;
            set { if (value) SelectedThemeMode = ThemeMode.Dark; }
        }

        public bool IsThemeSystem
        {
            get => SelectedThemeMode == ThemeMode.System;
            set { if (value) SelectedThemeMode = ThemeMode.System; }
        }

        /// <summary>
        /// Nothing happens if the user declines the prompt. Failures in the prompt or in the reset
        /// show an error toast and are logged without a dialog.
        /// </summary>
        private void ResetWindowPositions()
        {
            try
            {
                var response = _messageDialog.Prompt("All windows will be reset to default size and will open " +
                                                        "on the main app window.", "Confirm Reset");
                if (response)
                {
                    _formSettingsService.ResetFormPositions();
                    QuickToaster?.ShowSuccess("Window positions have successfully been reset.");
                }

            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Window positions reset was unsuccesful. An error log was sent to Orbiston.");
                _errorLogger.Catch(ex, showMessage: false);
            }
        }
    }
}
