using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.PatchNotes;

namespace FendeVio.Modules.Main.UI.Setup
{
    /// <summary>
    /// The last step of the setup wizard; it checks for a sample job and shows a matching message.
    /// </summary>
    public class SetupCompleteViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager regionManager;
        private readonly IApiClient apiClient;
        private readonly IEventAggregator eventAggregator;

        private bool _hasSampleJob;
        public bool HasSampleJob
        {
            get { return _hasSampleJob; }
            // Either setter rebuilds the message, so the text follows HasSampleJob whichever is
            // set first.
            set { SetProperty(ref _hasSampleJob, value); UpdateMessageText(); }
        }

        private string _sampleJobId;
        public string SampleJobId
        {
            get { return _sampleJobId; }
            set { SetProperty(ref _sampleJobId, value); UpdateMessageText(); }
        }

        private string _messageText = "Everything is ready to go. You can now create new jobs from the 'Jobs' menu.";
        public string MessageText
        {
            get { return _messageText; }
            set { SetProperty(ref _messageText, value); }
        }

        public SetupCompleteViewModel(IRegionManager regionManager, IApiClient apiClient, IEventAggregator eventAggregator)
        {
            this.regionManager = regionManager;
            this.apiClient = apiClient;
            this.eventAggregator = eventAggregator;
        }

        private void UpdateMessageText()
        {
            if (HasSampleJob)
            {
                MessageText = "A sample job has been created for you to explore. Click 'Finish' to open it and get started!";
            }
            else
            {
                MessageText = "Everything is ready to go. You can now create new jobs from the 'Jobs' menu.";
            }
        }

        /// <summary>
        /// This is async void, so any error has to be caught here; any failure simply means no
        /// sample job is shown.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // Delay a moment because the first time this runs we just sent a setup command to install the sample dataset,
                // which takes a bit of time to run on the server, so we'll wait before checking for the sample job.
                await Task.Delay(300);
                var jobs = await apiClient.Jobs.GetByDatasetIdJobMetadataAsync(false);
                // The first job in the dataset is taken as the sample, whatever its name.
                if(jobs.Any())
                {
                    // Use the first job as the sample job
                    SampleJobId = jobs.First().Id;
                    // SampleJobId is set before HasSampleJob, so the job id is already there by
                    // the time the flag is raised.
                    HasSampleJob = true;
                }
                else
                {
                    HasSampleJob = false;
                }
            }
            catch
            {
                HasSampleJob = false;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        private DelegateCommand? _finishCommand;
        public DelegateCommand FinishCommand =>
            _finishCommand ?? (_finishCommand = new DelegateCommand(FinishCommandExecute));

        void FinishCommandExecute()
        {
            // Remove this view from the popup region
            var popupRegion = regionManager.Regions["EditorPopUpRegion"];
            // Clearing the popup region closes this wizard view; the sample job, when there is
            // one, is then opened as the message promised.
            popupRegion.RemoveAll();
            if (HasSampleJob && SampleJobId != null)
                eventAggregator.GetEvent<RequestOpenJobEvent>().Publish(new RequestOpenJobEventArgs("OpenJob", SampleJobId));
        }
    }
}
