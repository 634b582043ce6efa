/*
 * Backs the patch notes window. When navigation arrives, it reads the suppress-on-updates flag
 * from roaming settings, loads the update posts through the UpdatesPanelViewModel it owns, and
 * then stores the id of the newest published post as a local setting. Later changes to
 * SuppressOnUpdates are written back to roaming settings, and the close command steps the window
 * manager back. Failures in these paths go to the error logger rather than out to the caller.
 */
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.PatchNotes.Updates;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.PatchNotes
{
    /// <summary>
    /// Dedicated window showing update posts, with an option to suppress the window on updates.
    /// </summary>
    public class PatchNotesViewModel : BindableBase, INavigationAware, IWindowManagerAware
    {
        private readonly IUserSettingsService _userSettingsService;
        private readonly ILocalUserSettingsService _localUserSettingsService;
        private readonly IErrorLogger _errorLogger;

        private bool _suppressOnUpdates;
        private DelegateCommand _closeCommand;

        private string _title = "Patch Notes";

        public PatchNotesViewModel(
            IApiClient apiClient,
            IUserSettingsService userSettingsService,
            ILocalUserSettingsService localUserSettingsService,
            IErrorLogger errorLogger)
        {
            _userSettingsService = userSettingsService;
            _localUserSettingsService = localUserSettingsService;
            _errorLogger = errorLogger;
            WindowManager = null;
            // The API client is used only to build this panel view model, which does the post
            // loading.
            Updates = new UpdatesPanelViewModel(apiClient, errorLogger);
        }

        public IWindowManager WindowManager { get; set; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public UpdatesPanelViewModel Updates { get; }

        public bool SuppressOnUpdates
        {
            get => _suppressOnUpdates;
            set
            {
                // Saves only when the value really changes, so setting the same value twice writes
                // nothing.
                if (SetProperty(ref _suppressOnUpdates, value))
                    SaveSuppressOnUpdatesSetting();
            }
        }

        /// <summary>
        /// Returning true lets Prism reuse an existing instance, so OnNavigatedTo re-reads settings
        /// and reloads posts on each navigation.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // Writes the backing field instead of the property so that loading the stored
                // value does not save it straight back; a null settings object or editor settings
                // reads as false.
                _suppressOnUpdates = _userSettingsService.RoamingUserSettings?.EditorSettings?.SuppressPatchNotesWindowOnUpdates == true;
                RaisePropertyChanged(nameof(SuppressOnUpdates));

                // This method is async void, so exceptions are caught here because nothing else
                // would observe them.
                await LoadUpdatesAndMarkSeenAsync();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        public DelegateCommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(Close));

        private void Close()
        {
            WindowManager?.GoBack();
        }

        private async Task LoadUpdatesAndMarkSeenAsync()
        {
            try
            {
                await Updates.LoadAsync();

                // Runs only after the load finishes without throwing, so a failed load never marks
                // anything seen.
                MarkLatestPostSeen();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, false);
            }
        }

        private void MarkLatestPostSeen()
        {
            // Prefers the current post when it is published; otherwise the first published summary
            // is used, e.g. a draft current post with summaries [draft A, published B] records B.
            string latestId = Updates.CurrentPost?.IsPublished == true
                ? Updates.CurrentPost.Id
                : null;

            if (string.IsNullOrWhiteSpace(latestId))
                latestId = Updates.PostSummaries.FirstOrDefault(s => s.IsPublished)?.Id;

            // With no published post in either place, the stored id is left as it was.
            if (string.IsNullOrWhiteSpace(latestId))
                return;

            _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.LastSeenUpdatePostId, latestId);
        }

        private void SaveSuppressOnUpdatesSetting()
        {
            try
            {
                var settings = _userSettingsService.RoamingUserSettings;
                // Missing settings leave the toggle changed on screen but not persisted.
                if (settings?.EditorSettings == null)
                    return;

                settings.EditorSettings.SuppressPatchNotesWindowOnUpdates = SuppressOnUpdates;
                _userSettingsService.UpdateRoamingUserSettings(settings);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, false);
            }
        }
    }
}
