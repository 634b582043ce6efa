/*
 * Drives the welcome document tab. Opening loads the saved show-on-startup setting into
 * HideWelcomeTab, starts the recent-jobs refresh, and fetches news posts and quick tips through
 * the API client, logging any failure instead of throwing it. After that, changing HideWelcomeTab
 * writes the inverse back to the roaming user settings, and a published JobDeletedEvent reloads
 * the recent-jobs list. SelectedQuickTip shows one tip at a time and prepares its media stream and
 * link, while the next and previous commands cycle through the tips with wrap-around.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using FendeVio.Models;
using CalvaVex.MVVM.Dialogs;
using FendeVio.UI.Common.Extensions;
using FendeVio.Modules.Main.UI.Jobs;
using FendeVio.Api.Models;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Core.Infrastructure;

namespace FendeVio.Modules.Main.UI.SplashTab
{
    public class SplashTabViewModel :
        BindableBase,
        INavigationAware,
        IDocumentPaneModel
    {
        private IEventAggregator _eventAggregator;
        private IMessageDialog _messageDialog;
        private IApiClient _apiClient;
        private IUserSettingsService _userSettingsService;
        private IErrorLogger _errorLogger;

        private string _title;

        public SplashTabViewModel(IEventAggregator eventAggregator,
                                    IMessageDialog messageDialog,
                                    IApiClient apiClient,
                                    IUserSettingsService userSettingsService,
                                    IErrorLogger errorLogger)
        {
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;
            _apiClient = apiClient;
            _userSettingsService = userSettingsService;
            _errorLogger = errorLogger;

            // Reloads the recent-jobs list whenever a job is deleted elsewhere.
            _eventAggregator.GetEvent<JobDeletedEvent>().Subscribe(RefreshJobList);
        }

        /// <summary>
        /// True only while Opening copies the saved setting into HideWelcomeTab, so that the load
        /// does not save the same value back.
        /// </summary>
        public bool IsInitilizing { get; private set; }

        public string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
            }

        }

        private List<JobMetadata> _lastModifiedJobs;

        public List<JobMetadata> LastModifiedJobs
        {
            get { return _lastModifiedJobs; }
            set { SetProperty(ref _lastModifiedJobs, value); }
        }

        private bool _aJobExists;

        public bool AJobExists
        {
            get { return _aJobExists; }
            set { SetProperty(ref _aJobExists, value); }
        }

        public void OptionSelected(string buttonClicked, JobMetadata job = null)
        {
            // A null job gives a null JobId, as with the new-job and open-job buttons.
            RequestOpenJobEventArgs args = new RequestOpenJobEventArgs(buttonClicked, job?.Id);
            _eventAggregator.GetEvent<RequestOpenJobEvent>().Publish(args);
        }

        private List<FeedPost> _newsFeedPosts;
        public List<FeedPost> NewsFeedPosts
        {
            get { return _newsFeedPosts; }
            set
            {
                SetProperty(ref _newsFeedPosts, value);
                RaisePropertyChanged(nameof(HasPost));
            }
        }

        public bool HasPost
        {
            // While the list is null the lifted comparison is false, so HasPost stays false until
            // posts load.
            get { return NewsFeedPosts?.Count > 0; }
        }

        private List<QuickTip> _quickTips;
        public List<QuickTip> QuickTips
        {
            get { return _quickTips; }
            set
            {
                SetProperty(ref _quickTips, value);
                RaisePropertyChanged(nameof(HasTip));
            }
        }

        public bool HasTip
        {
            get { return QuickTips?.Count > 0; }
        }

        private bool _tipPaused = false;

        public bool TipPaused
        {
            get { return _tipPaused; }
            set
            {
                SetProperty(ref _tipPaused, value);
            }
        }

        private bool _hideWelcomeTab;
        public bool HideWelcomeTab
        {
            get
            {
                return _hideWelcomeTab;
            }
            set
            {
                // The value is stored before the initialization check so the binding always
                // reflects it; only later changes reach ToggleStartupSetting.
                SetProperty(ref _hideWelcomeTab, value);

                if (IsInitilizing)
                {
                    return;
                }

                ToggleStartupSetting();
            }
        }

        private void ToggleStartupSetting()
        {
            try
            {
                // Edits a copy of RoamingUserSettings and passes that copy to
                // SaveRoamingUserSettings; the saved flag is the inverse of HideWelcomeTab. Errors
                // are logged, not rethrown, so a failed save leaves the checkbox as toggled.
                if (HideWelcomeTab)
                {
                    var settings = _userSettingsService.RoamingUserSettings.DeepCopy();

                    settings.EditorSettings.ShowSplashTabOnStartup = false;

                    _userSettingsService.SaveRoamingUserSettings(settings);
                }
                else
                {
                    var settings = _userSettingsService.RoamingUserSettings.DeepCopy();

                    settings.EditorSettings.ShowSplashTabOnStartup = true;

                    _userSettingsService.SaveRoamingUserSettings(settings);
                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e);
            }
        }

        private QuickTip _selectedQuickTip;
        public QuickTip SelectedQuickTip
        {
            get { return _selectedQuickTip; }
            set
            {
                try
                {
                    // Stored before the null check, so a null selection clears the tip and leaves
                    // MediaStream and MediaLink as they were.
                    SetProperty(ref _selectedQuickTip, value);

                    if (SelectedQuickTip == null)
                    {
                        return;
                    }

                    if (SelectedQuickTip.Media != null)
                    {
                        // Each selection wraps the tip's media bytes in a new MemoryStream.
                        MediaStream = new MemoryStream(SelectedQuickTip.Media);
                    }

                    if (SelectedQuickTip.MediaLink != null)
                    {
                        // A link that is not a valid absolute URI makes the Uri constructor throw;
                        // the catch below logs it, and MediaLink keeps its previous value.
                        MediaLink = new Uri(SelectedQuickTip.MediaLink);
                    }
                    else
                    {
                        // Tips without a link fall back to a fixed documentation address.
                        MediaLink = new Uri("https://docs.example/");
                    }
                    return;
                }
                catch (Exception e)
                {
                    _errorLogger.Catch(e);
                }
            }
        }

        private Stream _mediaStream;
        public Stream MediaStream
        {
            get { return _mediaStream; }
            set { SetProperty(ref _mediaStream, value); }
        }

        private Uri _mediaLink;
        public Uri MediaLink
        {
            get { return _mediaLink; }
            set { SetProperty(ref _mediaLink, value); }
        }

        private bool _feedPostsExist;
        public bool FeedPostsExist
        {
            get { return _feedPostsExist; }
            set { SetProperty(ref _feedPostsExist, value); }
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public void Closed()
        {
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it; any failure from the setting load
        /// through the tip selection goes to the error logger.
        /// </summary>
        public async void Opening()
        {
            try
            {
                // IsInitilizing is held only while the saved setting is loaded, so a failed news or
                // tips request below still leaves the setting shown and later checkbox changes saved.
                IsInitilizing = true;

                // Pull startup setting and set for binding
                HideWelcomeTab = !_userSettingsService.RoamingUserSettings.EditorSettings.ShowSplashTabOnStartup;

                IsInitilizing = false;

                Title = "Welcome";

                // Not awaited: RefreshJobList is async void, so the job list loads alongside the
                // news and tips requests and logs its own errors.
                RefreshJobList();

                NewsFeedPosts = await _apiClient.NewsFeed.GetAllAsync();
                // Reverses the fetched order in place, so the last post returned is listed first.
                NewsFeedPosts.Reverse();
                // Set from the same count that HasPost reads.
                FeedPostsExist = (NewsFeedPosts.Count() > 0);

                QuickTips = await _apiClient.QuickTips.GetAllAsync();
                QuickTips.Reverse();
                // The tips are reversed and then shuffled with a new Random, and the shuffled
                // result replaces the list, which raises HasTip again.
                Random rnd = new Random();
                QuickTips = rnd.Shuffle(QuickTips);
                // An empty tip list gives null here; SelectedQuickTip accepts null and returns
                // early.
                SelectedQuickTip = QuickTips.FirstOrDefault();
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }

        private async void RefreshJobList()
        {
            try
            {
                var jobList = await _apiClient.Jobs.GetByDatasetIdJobMetadataAsync(false);

                AJobExists = (jobList.Count() > 0);

                // Example: with 12 jobs, AJobExists becomes true and the list holds the 8 with the
                // latest LastModified, newest first. With no jobs, the list is empty and
                // AJobExists is false.
                LastModifiedJobs = jobList.OrderByDescending((job) => job.LastModified).Take(8).ToList();
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e);
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Advances by one tip and wraps from the last to the first. A selection not found in
            // the list has index -1, so the second tip is chosen.
            if (QuickTips.IndexOf(SelectedQuickTip) < QuickTips.Count() - 1)
            {
                SelectedQuickTip = QuickTips[QuickTips.IndexOf(SelectedQuickTip) + 1];
                return;
            }
            else
            {
                SelectedQuickTip = QuickTips.FirstOrDefault();
                return;
            }
        }

        private DelegateCommand _nextQuickTipCommand;
        /// <summary>
        /// Created on first read. It can run only while HasTip is true, and ObservesProperty
        /// re-evaluates that whenever HasTip is raised, which the QuickTips setter does.
        /// </summary>
        public DelegateCommand NextQuickTipCommand => _nextQuickTipCommand ?? (_nextQuickTipCommand = new DelegateCommand(nextQuickTip, () => HasTip).ObservesProperty(() => HasTip));

        private void nextQuickTip()
        {
            // Example with 3 tips: from index 1 the next tip is index 2; from index 2, 3 is not
            // below 3, so it wraps to the first. A selection missing from the list gives -1 + 1 =
            // 0 and also lands on the first tip.
            if (QuickTips.IndexOf(SelectedQuickTip) + 1 < QuickTips.Count())
            {
                SelectedQuickTip = QuickTips[QuickTips.IndexOf(SelectedQuickTip) + 1];
                return;
            }
            else
            {
                SelectedQuickTip = QuickTips.FirstOrDefault();
                return;
            }
        }

        private DelegateCommand _prevQuickTipCommand;
        public DelegateCommand PrevQuickTipCommand => _prevQuickTipCommand ?? (_prevQuickTipCommand = new DelegateCommand(prevQuickTip, () => HasTip).ObservesProperty(() => HasTip));

        private void prevQuickTip()
        {
            // Example: from index 0, -1 fails the test, so the last tip is chosen. A selection
            // missing from the list gives -2 and also lands on the last tip. Last throws on an
            // empty list, and the command's HasTip guard keeps that case from running.
            if (QuickTips.IndexOf(SelectedQuickTip) - 1 >= 0)
            {
                SelectedQuickTip = QuickTips[QuickTips.IndexOf(SelectedQuickTip) - 1];
                return;
            }
            else
            {
                SelectedQuickTip = QuickTips.Last();
                return;
            }
        }
    }
}
