/*
 * Loads the team WBP settings from IUserSettingsService when the page is navigated to, wraps them
 * in a TeamWbpSettingsViewModel for binding, and writes them back on Save. The handing convention
 * seen at load time is kept as a snapshot. Save asks for confirmation only when the edited
 * convention differs from that snapshot, and refreshes the snapshot only after a successful
 * update. A successful save shows a toast on the notifier passed in through navigation and
 * publishes TeamSettingsUpdatedEvent. Close reloads from the service, which replaces the wrapper
 * and discards unsaved edits.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using CalvaVex.MVVM.Dialogs;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Settings
{
    public class EditTeamWbpSettingsViewModel : BindableBase, INavigationAware, IWindowManagerAware
    {
        private readonly IErrorLogger _errorLogger;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialog _messageDialog;
        /// <summary>
        /// Convention as last loaded or successfully saved; Save compares the edited value against
        /// it to decide whether to prompt.
        /// </summary>
        private HandingConvention _originalHandingConvention;
        private TeamWbpSettingsViewModel? _teamSettings;
        private DelegateCommand? _saveCommand;
        private DelegateCommand? _closeCommand;

        public EditTeamWbpSettingsViewModel(
            IErrorLogger errorLogger,
            IUserSettingsService userSettingsService,
            IEventAggregator eventAggregator,
            IMessageDialog messageDialog)
        {
            _errorLogger = errorLogger;
            _userSettingsService = userSettingsService;
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;
        }

        public string Title => "Team Settings";

        public IWindowManager? WindowManager { get; set; }
        /// <summary>
        /// Comes from the "ParentToaster" navigation parameter and may stay null, so every use goes
        /// through a null-conditional call.
        /// </summary>
        public Notifier? ParentToaster { get; set; }

        public TeamWbpSettingsViewModel? TeamSettings
        {
            get => _teamSettings;
            set => SetProperty(ref _teamSettings, value);
        }

        #region INavigationAware

        /// <summary>
        /// An async void handler, so every failure is caught here and logged with a message;
        /// otherwise the exception would escape the awaiting code.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // The parameter is optional; if it is missing or is not a Notifier, ParentToaster
                // keeps whatever value it already had.
                if (navigationContext is not null && navigationContext.Parameters["ParentToaster"] is Notifier notifier)
                {
                    ParentToaster = notifier;
                }

                await LoadTeamSettingsAsync();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, showMessage: true);
            }
        }

        /// <summary>
        /// The snapshot is taken before the new wrapper is assigned. Assigning TeamSettings raises
        /// a property change, and SaveCommand re-evaluates CanSave because it observes that
        /// property. If the service throws, both the snapshot and TeamSettings keep their previous
        /// values.
        /// </summary>
        private async Task LoadTeamSettingsAsync()
        {
            var settings = await _userSettingsService.GetTeamWbpSettingsAsync();
            _originalHandingConvention = settings.HandingConvention;
            TeamSettings = new TeamWbpSettingsViewModel(settings);
        }

        /// <summary>
        /// Always true, so navigating here again reuses this instance and reloads through
        /// OnNavigatedTo.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // No-op
        }
        #endregion
        #region Commands

        /// <summary>
        /// ObservesProperty re-evaluates CanSave when TeamSettings is replaced and when its
        /// thickness changes.
        /// </summary>
        public DelegateCommand SaveCommand =>
            _saveCommand ??= new DelegateCommand(Save, CanSave).ObservesProperty(() => TeamSettings)
                .ObservesProperty(() => TeamSettings!.SawBladeThickness);

        /// <summary>
        /// Thickness must lie in the range (0, 4]: 4 enables Save, while 0, a negative value or 4.5
        /// disables it. A null TeamSettings also disables it.
        /// </summary>
        private bool CanSave()
        {
            if (TeamSettings is null) return false;
            return TeamSettings.SawBladeThickness > 0 && TeamSettings.SawBladeThickness <= 4;
        }

        private async void Save()
        {
            try
            {
                // The null-forgiving access relies on CanSave having already rejected a null
                // TeamSettings. If the user declines the prompt, the method returns before
                // anything is sent.
                if (TeamSettings!.HandingConvention != _originalHandingConvention)
                {
                    var newConventionName = TeamSettings.HandingConvention.GetDescription();
                    if (!_messageDialog.Prompt(
                        $"This changes how door handing is entered and displayed for everyone on the team to the \"{newConventionName}\" convention. Existing doors keep their hand and swing; only the way handing is shown and selected changes.\r\n\r\nApply this for the whole team?",
                        "Change Door Handing Convention?"))
                    {
                        return;
                    }
                }

                // The snapshot is updated only after the update succeeds, so a failed save still
                // prompts about the same change next time.
                await _userSettingsService.UpdateTeamWbpSettingsAsync(TeamSettings.ToModel());
                _originalHandingConvention = TeamSettings.HandingConvention;
                ParentToaster?.ShowSuccess("Team Settings Saved");
                _eventAggregator.GetEvent<TeamSettingsUpdatedEvent>().Publish();
            }
            catch (Exception ex) when (FendeVio.Data.Services.ApiExceptionExtensions.TryGetForbiddenDetails(
                ex, out _, out _))
            {
                // The filter routes forbidden-response failures here, where they are logged with a
                // user-facing message. All other failures fall through to the next handler, which
                // shows the error as a toast and logs it without a dialog.
                _errorLogger.Catch(ex, showMessage: true);
            }
            catch (Exception ex)
            {
                ParentToaster?.ShowError(ex.Message);
                _errorLogger.Catch(ex, showMessage: false);
            }
        }

        public DelegateCommand CloseCommand =>
            _closeCommand ??= new DelegateCommand(Close);

        /// <summary>
        /// Discards edits by reloading from the service. That replaces TeamSettings and resets the
        /// convention snapshot.
        /// </summary>
        private async void Close()
        {
            try
            {
                await LoadTeamSettingsAsync();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, showMessage: true);
            }
        }

        #endregion
    }

}
